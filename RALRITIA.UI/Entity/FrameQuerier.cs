/*
 * Finds a frame's drawn size from its sheet size and extent. The static constructor fills a table
 * with ISO 216 base dimensions in millimetres, in landscape order.
 */
using System;
using System.Collections.Generic;

using RALRITIA.UI.Interface;

namespace RALRITIA.UI.Entity
{
    class FrameQuerier
    {
		private static Dictionary<FrameSize, Size> _frameSizes;

        /// <summary>
        /// Only the width grows, by extent eighths, and it is rounded up: A1 with Three gives 841 ×
        /// 1.375 = 1156.375, so 1157, with height 594. A size missing from the table throws
        /// KeyNotFoundException.
        /// </summary>
        public static void GetSize(FrameSize size, FrameExtent extent, out int width, out int height)
        {
			// Set width, height
			Size frameSize = _frameSizes[size];
			width = Convert.ToInt32(Math.Ceiling(frameSize.Width * (1 + ((float)extent / 8.0f))));
			height = frameSize.Height;
        }

		static FrameQuerier()
		{
			_frameSizes = new Dictionary<FrameSize, Size>();
			_frameSizes.Add(FrameSize.A0, new Size { Width = 1189, Height = 841 });
            _frameSizes.Add(FrameSize.A1, new Size { Width = 841, Height = 594 });
            _frameSizes.Add(FrameSize.A2, new Size { Width = 594, Height = 420 });
            _frameSizes.Add(FrameSize.A3, new Size { Width = 420, Height = 297 });
            _frameSizes.Add(FrameSize.A4, new Size { Width = 297, Height = 210 });
		}

        private class Size
        {
            public int Width { get; set; }

            public int Height { get; set; }
        }
    }
}
