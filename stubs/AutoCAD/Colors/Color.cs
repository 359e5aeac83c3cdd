// Stand-in for AutoCAD (not Autodesk code): an entity or layer colour.
namespace Autodesk.AutoCAD.Colors
{
    public sealed class Color
    {
        private Color(System.Drawing.Color value) { ColorValue = value; }
        internal System.Drawing.Color ColorValue { get; }
        public static Color FromColor(System.Drawing.Color value) => new Color(value);
        public override string ToString() => $"{ColorValue.R},{ColorValue.G},{ColorValue.B}";
    }
}
