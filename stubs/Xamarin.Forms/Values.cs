// Stand-in for Xamarin.Forms (the cross-platform UI toolkit): Color, Thickness, Rectangle, LayoutOptions, GridLength, layout / text enums, Easing and the type converters.
using System;
using System.Globalization;
using System.Linq;

namespace Xamarin.Forms
{
    public readonly record struct Color
    {
        public Color(double r, double g, double b) : this(r, g, b, 1) { }

        public Color(double r, double g, double b, double a)
        {
            R = Math.Clamp(r, 0, 1); G = Math.Clamp(g, 0, 1); B = Math.Clamp(b, 0, 1); A = Math.Clamp(a, 0, 1);
        }

        public double R { get; }
        public double G { get; }
        public double B { get; }
        public double A { get; }

        public static readonly Color Black = new Color(0, 0, 0);
        public static readonly Color White = new Color(1, 1, 1);
        public static readonly Color Gray = FromHex("#808080");
        public static readonly Color Transparent = new Color(1, 1, 1, 0);

        // "#RGB", "#ARGB", "#RRGGBB" or "#AARRGGBB".
        public static Color FromHex(string hex)
        {
            var h = hex.Trim().TrimStart('#');
            if (h.Length == 3 || h.Length == 4) h = string.Concat(h.Select(c => new string(c, 2)));
            if (h.Length != 6 && h.Length != 8) throw new FormatException($"\"{hex}\" is not a hex colour.");
            var v = uint.Parse(h, NumberStyles.HexNumber, CultureInfo.InvariantCulture);
            if (h.Length == 6) v |= 0xFF000000;
            return new Color((v >> 16 & 255) / 255.0, (v >> 8 & 255) / 255.0, (v & 255) / 255.0, (v >> 24) / 255.0);
        }
    }

    public readonly record struct Thickness
    {
        public Thickness(double uniformSize) : this(uniformSize, uniformSize, uniformSize, uniformSize) { }
        public Thickness(double horizontalSize, double verticalSize) : this(horizontalSize, verticalSize, horizontalSize, verticalSize) { }
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }

        public double Left { get; }
        public double Top { get; }
        public double Right { get; }
        public double Bottom { get; }

        public static implicit operator Thickness(double uniformSize) => new Thickness(uniformSize);
    }

    public readonly record struct Rectangle
    {
        public Rectangle(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }

        public double X { get; }
        public double Y { get; }
        public double Width { get; }
        public double Height { get; }
    }

    public enum LayoutAlignment { Start, Center, End, Fill }

    public readonly record struct LayoutOptions
    {
        public LayoutOptions(LayoutAlignment alignment, bool expands) { Alignment = alignment; Expands = expands; }

        public LayoutAlignment Alignment { get; }
        public bool Expands { get; }

        public static readonly LayoutOptions Start = new LayoutOptions(LayoutAlignment.Start, false);
        public static readonly LayoutOptions Center = new LayoutOptions(LayoutAlignment.Center, false);
        public static readonly LayoutOptions End = new LayoutOptions(LayoutAlignment.End, false);
        public static readonly LayoutOptions Fill = new LayoutOptions(LayoutAlignment.Fill, false);
        public static readonly LayoutOptions StartAndExpand = new LayoutOptions(LayoutAlignment.Start, true);
        public static readonly LayoutOptions CenterAndExpand = new LayoutOptions(LayoutAlignment.Center, true);
        public static readonly LayoutOptions EndAndExpand = new LayoutOptions(LayoutAlignment.End, true);
        public static readonly LayoutOptions FillAndExpand = new LayoutOptions(LayoutAlignment.Fill, true);
    }

    public enum GridUnitType { Absolute, Star, Auto }

    public readonly record struct GridLength
    {
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }

        public double Value { get; }
        public GridUnitType GridUnitType { get; }

        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);

        public static implicit operator GridLength(double absoluteValue) => new GridLength(absoluteValue);
    }

    public enum StackOrientation { Vertical, Horizontal }

    public enum TextAlignment { Start, Center, End }

    [Flags]
    public enum FontAttributes { None = 0, Bold = 1 << 0, Italic = 1 << 1 }

    [Flags]
    public enum AbsoluteLayoutFlags
    {
        None = 0,
        XProportional = 1 << 0,
        YProportional = 1 << 1,
        WidthProportional = 1 << 2,
        HeightProportional = 1 << 3,
        PositionProportional = XProportional | YProportional,
        SizeProportional = WidthProportional | HeightProportional,
        All = ~None
    }

    /// <summary>
    /// Easing here carries no curve function and only Linear exists, whereas the Xamarin.Forms
    /// class wraps a Func&lt;double, double&gt;, offers Ease and provides many more predefined
    /// curves.
    /// </summary>
    public class Easing
    {
        Easing() { }
        public static readonly Easing Linear = new Easing();
    }

    public abstract class TypeConverter
    {
        public abstract object ConvertFromInvariantString(string value);
    }

    public class TextAlignmentConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            var v = value?.Trim();
            if (Enum.TryParse(v, true, out TextAlignment alignment)) return alignment;
            if (string.Equals(v, "left", StringComparison.OrdinalIgnoreCase)) return TextAlignment.Start;
            if (string.Equals(v, "right", StringComparison.OrdinalIgnoreCase)) return TextAlignment.End;
            throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(TextAlignment)}");
        }
    }
}
