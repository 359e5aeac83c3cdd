using System.Collections.Generic;
using System.Linq;

namespace RALRITIA.UI.Entity
{
    /// <summary>
    /// Text helpers for the frame's title and number areas.
    /// </summary>
    public static class TextDataHelper
    {
        /// <summary>
        /// Joins the texts with no separator, top to bottom as the frame reads: Y descending at 0
        /// degrees, X ascending at 90, Y ascending at 180 and X descending at 270.
        /// </summary>
        public static string ConvertToOneString(IEnumerable<TextData> texts, Rotation rotation)
        {
            switch (rotation)
            {
                case Rotation.Rotation90:
                    texts = texts.OrderBy(t => t.Position.X);
                    break;
                case Rotation.Rotation180:
                    texts = texts.OrderBy(t => t.Position.Y);
                    break;
                case Rotation.Rotation270:
                    texts = texts.OrderByDescending(t => t.Position.X);
                    break;
                default:
                    texts = texts.OrderByDescending(t => t.Position.Y);
                    break;
            }
            return string.Concat(texts.Select(t => t.Text));
        }
    }
}
