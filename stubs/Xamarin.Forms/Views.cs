// Stand-in for Xamarin.Forms (the cross-platform UI toolkit): VisualElement, View, the layouts with a plain layout pass, the controls, gestures and instant animations.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public interface IAnimatable { }

    public class VisualElement : Element, IAnimatable
    {
        bool isVisible = true;
        double widthRequest = -1, heightRequest = -1;

        public bool IsVisible { get => isVisible; set => Set(ref isVisible, value); }
        public double Opacity { get; set; } = 1;
        public double TranslationX { get; set; }
        public double TranslationY { get; set; }
        public double Rotation { get; set; }
        public Rectangle Bounds { get; private set; } = new Rectangle(0, 0, -1, -1);
        public double X => Bounds.X;
        public double Y => Bounds.Y;
        public double Width => Bounds.Width;
        public double Height => Bounds.Height;
        public double WidthRequest { get => widthRequest; set => Set(ref widthRequest, value); }
        public double HeightRequest { get => heightRequest; set => Set(ref heightRequest, value); }
        public double MinimumHeightRequest { get; set; } = -1;
        public Color BackgroundColor { get; set; }
        public bool IsEnabled { get; set; } = true;

        public event EventHandler SizeChanged;

        // host (and parent layouts): sets the bounds (relative to the parent), lays the children out, then raises SizeChanged if the size changed.
        public void Layout(Rectangle bounds)
        {
            var resized = bounds.Width != Width || bounds.Height != Height;
            Bounds = bounds;
            LayoutChildren();
            if (resized) SizeChanged?.Invoke(this, EventArgs.Empty);
        }

        internal virtual void LayoutChildren() { }

        internal void InvalidateLayout()
        {
            if (Width >= 0 && Height >= 0) LayoutChildren();
        }

        internal static readonly Action<BindableObject> RelayoutParent = b => ((b as Element)?.Parent as VisualElement)?.InvalidateLayout();

        internal void Set<T>(ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            RelayoutParent(this);
        }

        internal void SetContent(ref View field, View value)
        {
            if (field != null) field.Parent = null;
            field = value;
            if (value != null) value.Parent = this;
            InvalidateLayout();
        }

        internal static void Place(View child, Rectangle region)
        {
            var m = child.Margin;
            child.Layout(new Rectangle(region.X + m.Left, region.Y + m.Top,
                Math.Max(0, region.Width - m.Left - m.Right), Math.Max(0, region.Height - m.Top - m.Bottom)));
        }

        public class VisibilityConverter : TypeConverter
        {
            public override object ConvertFromInvariantString(string value)
            {
                switch (value?.Trim().ToLowerInvariant())
                {
                    case "true": case "visible": return true;
                    case "false": case "hidden": case "collapse": return false;
                }
                throw new InvalidOperationException($"Cannot convert \"{value}\" into {typeof(bool)}.");
            }
        }
    }

    public class View : VisualElement
    {
        Thickness margin;

        /// <summary>
        /// These layouts store the options but never read them, so a child always fills the region
        /// it is given. Xamarin.Forms aligns and sizes views by these options.
        /// </summary>
        public LayoutOptions HorizontalOptions { get; set; } = LayoutOptions.Fill;
        public LayoutOptions VerticalOptions { get; set; } = LayoutOptions.Fill;
        public Thickness Margin { get => margin; set => Set(ref margin, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public abstract class Layout : View
    {
        Thickness padding;

        public Thickness Padding { get => padding; set { padding = value; InvalidateLayout(); } }

        internal Rectangle Inner => new Rectangle(padding.Left, padding.Top,
            Math.Max(0, Width - padding.Left - padding.Right), Math.Max(0, Height - padding.Top - padding.Bottom));
    }

    internal sealed class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly VisualElement owner;
        public ElementCollection(VisualElement owner) { this.owner = owner; }

        protected override void InsertItem(int index, T item) { item.Parent = owner; base.InsertItem(index, item); owner.InvalidateLayout(); }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); owner.InvalidateLayout(); }
        protected override void ClearItems() { foreach (var c in this) c.Parent = null; base.ClearItems(); owner.InvalidateLayout(); }
    }

    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementCollection<T>(this); }
        public IList<T> Children { get; }
        internal override IEnumerable<Element> ChildElements => Children;
    }

    // Vertical: each visible child gets its HeightRequest (or 40) at full width; horizontal: its WidthRequest or an equal share of the rest.
    public class StackLayout : Layout<View>
    {
        StackOrientation orientation;
        double spacing = 6;

        public StackOrientation Orientation { get => orientation; set { orientation = value; InvalidateLayout(); } }
        public double Spacing { get => spacing; set { spacing = value; InvalidateLayout(); } }

        internal override void LayoutChildren()
        {
            var r = Inner;
            var kids = Children.Where(c => c.IsVisible).ToList();
            if (orientation == StackOrientation.Vertical)
            {
                var y = r.Y;
                foreach (var c in kids)
                {
                    var h = (c.HeightRequest >= 0 ? c.HeightRequest : 40) + c.Margin.Top + c.Margin.Bottom;
                    Place(c, new Rectangle(r.X, y, r.Width, h));
                    y += h + spacing;
                }
                return;
            }
            var used = kids.Sum(c => Math.Max(0, c.WidthRequest) + c.Margin.Left + c.Margin.Right) + spacing * Math.Max(0, kids.Count - 1);
            var free = kids.Count(c => c.WidthRequest < 0);
            var share = free == 0 ? 0 : Math.Max(0, r.Width - used) / free;
            var x = r.X;
            foreach (var c in kids)
            {
                var w = (c.WidthRequest >= 0 ? c.WidthRequest : share) + c.Margin.Left + c.Margin.Right;
                Place(c, new Rectangle(x, r.Y, w, r.Height));
                x += w + spacing;
            }
        }
    }

    public class AbsoluteLayout : Layout<View>
    {
        public static readonly BindableProperty LayoutBoundsProperty = BindableProperty.Create("LayoutBounds", typeof(Rectangle), typeof(AbsoluteLayout), new Rectangle(0, 0, -1, -1), RelayoutParent);
        public static readonly BindableProperty LayoutFlagsProperty = BindableProperty.Create("LayoutFlags", typeof(AbsoluteLayoutFlags), typeof(AbsoluteLayout), AbsoluteLayoutFlags.None, RelayoutParent);

        public static Rectangle GetLayoutBounds(BindableObject bindable) => (Rectangle)bindable.GetValue(LayoutBoundsProperty);
        public static void SetLayoutBounds(BindableObject bindable, Rectangle bounds) => bindable.SetValue(LayoutBoundsProperty, bounds);
        public static AbsoluteLayoutFlags GetLayoutFlags(BindableObject bindable) => (AbsoluteLayoutFlags)bindable.GetValue(LayoutFlagsProperty);
        public static void SetLayoutFlags(BindableObject bindable, AbsoluteLayoutFlags flags) => bindable.SetValue(LayoutFlagsProperty, flags);

        internal override void LayoutChildren()
        {
            var r = Inner;
            foreach (var c in Children)
            {
                var b = GetLayoutBounds(c);
                var f = GetLayoutFlags(c);
                // A width or height below zero (auto size) takes the child's request, or 0 without
                // one. Xamarin.Forms measures the child instead.
                var w = f.HasFlag(AbsoluteLayoutFlags.WidthProportional) ? b.Width * r.Width : b.Width < 0 ? Math.Max(0, c.WidthRequest) : b.Width;
                var h = f.HasFlag(AbsoluteLayoutFlags.HeightProportional) ? b.Height * r.Height : b.Height < 0 ? Math.Max(0, c.HeightRequest) : b.Height;
                var x = f.HasFlag(AbsoluteLayoutFlags.XProportional) ? (r.Width - w) * b.X : b.X;
                var y = f.HasFlag(AbsoluteLayoutFlags.YProportional) ? (r.Height - h) * b.Y : b.Y;
                Place(c, new Rectangle(r.X + x, r.Y + y, w, h));
            }
        }
    }

    public sealed class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public sealed class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public sealed class RowDefinitionCollection : List<RowDefinition> { }
    public sealed class ColumnDefinitionCollection : List<ColumnDefinition> { }

    // Absolute, Auto (largest child request, else 40) and Star (share of the rest) rows and columns.
    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.Create("Row", typeof(int), typeof(Grid), 0, RelayoutParent);
        public static readonly BindableProperty ColumnProperty = BindableProperty.Create("Column", typeof(int), typeof(Grid), 0, RelayoutParent);

        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        /// <summary>
        /// Setting either spacing does not lay the grid out again here. Xamarin.Forms relays it
        /// out.
        /// </summary>
        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;

        public static int GetRow(BindableObject bindable) => (int)bindable.GetValue(RowProperty);
        public static void SetRow(BindableObject bindable, int value) => bindable.SetValue(RowProperty, value);
        public static int GetColumn(BindableObject bindable) => (int)bindable.GetValue(ColumnProperty);
        public static void SetColumn(BindableObject bindable, int value) => bindable.SetValue(ColumnProperty, value);

        internal override void LayoutChildren()
        {
            var r = Inner;
            var rows = Tracks(RowDefinitions.Select(d => d.Height).ToList(), r.Height, RowSpacing,
                i => Children.Where(c => c.IsVisible && GetRow(c) == i).Select(c => (c.HeightRequest >= 0 ? c.HeightRequest : 40) + c.Margin.Top + c.Margin.Bottom));
            var cols = Tracks(ColumnDefinitions.Select(d => d.Width).ToList(), r.Width, ColumnSpacing,
                i => Children.Where(c => c.IsVisible && GetColumn(c) == i).Select(c => (c.WidthRequest >= 0 ? c.WidthRequest : 40) + c.Margin.Left + c.Margin.Right));
            foreach (var c in Children)
            {
                var (y, h) = rows[Math.Clamp(GetRow(c), 0, rows.Length - 1)];
                var (x, w) = cols[Math.Clamp(GetColumn(c), 0, cols.Length - 1)];
                Place(c, new Rectangle(r.X + x, r.Y + y, w, h));
            }
        }

        static (double start, double size)[] Tracks(List<GridLength> defs, double total, double spacing, Func<int, IEnumerable<double>> autoSizes)
        {
            if (defs.Count == 0) defs.Add(GridLength.Star);
            var sizes = defs.Select((d, i) => d.GridUnitType == GridUnitType.Absolute ? d.Value
                : d.GridUnitType == GridUnitType.Auto ? autoSizes(i).DefaultIfEmpty(0).Max() : 0).ToArray();
            var stars = defs.Where(d => d.GridUnitType == GridUnitType.Star).Sum(d => d.Value);
            var rest = Math.Max(0, total - sizes.Sum() - spacing * (defs.Count - 1));
            var tracks = new (double, double)[defs.Count];
            double pos = 0;
            for (var i = 0; i < defs.Count; i++)
            {
                if (defs[i].GridUnitType == GridUnitType.Star) sizes[i] = rest * defs[i].Value / stars;
                tracks[i] = (pos, sizes[i]);
                pos += sizes[i] + spacing;
            }
            return tracks;
        }
    }

    public class ContentView : Layout
    {
        View content;
        public View Content { get => content; set => SetContent(ref content, value); }
        internal override IEnumerable<Element> ChildElements => new Element[] { content };
        internal override void LayoutChildren() { if (content != null) Place(content, Inner); }
    }

    public class ScrollView : Layout
    {
        View content;
        public View Content { get => content; set => SetContent(ref content, value); }
        public double ScrollX { get; private set; }
        public double ScrollY { get; private set; }
        internal override IEnumerable<Element> ChildElements => new Element[] { content };

        public Task ScrollToAsync(double x, double y, bool animated)
        {
            ScrollX = Math.Max(0, x);
            ScrollY = Math.Max(0, y);
            return Task.CompletedTask;
        }

        internal override void LayoutChildren()
        {
            var r = Inner;
            // Content without a HeightRequest gets the viewport height. Xamarin.Forms measures the
            // content instead.
            if (content != null) Place(content, new Rectangle(r.X, r.Y, r.Width, content.HeightRequest >= 0 ? content.HeightRequest : r.Height));
        }
    }

    public abstract class ImageSource : Element
    {
        // The stream is opened only when something asks the source for it, as on a device.
        public static ImageSource FromStream(Func<Stream> stream) => new StreamImageSource { Stream = _ => Task.FromResult(stream()) };
    }

    public class StreamImageSource : ImageSource
    {
        public virtual Func<CancellationToken, Task<Stream>> Stream { get; set; }
    }

    public class Image : View { public ImageSource Source { get; set; } }

    public class BoxView : View { public Color Color { get; set; } }

    public class Label : View
    {
        public string Text { get; set; }
        public Color TextColor { get; set; }
        public double FontSize { get; set; } = 14;
        public FontAttributes FontAttributes { get; set; }
        public TextAlignment HorizontalTextAlignment { get; set; }
        public TextAlignment VerticalTextAlignment { get; set; }
    }

    public class Entry : View
    {
        string text;

        public string Text
        {
            get => text;
            set
            {
                if (text == value) return;
                var old = text;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs(old, value));
            }
        }

        public Color TextColor { get; set; }
        public string Placeholder { get; set; }
        public double FontSize { get; set; } = 14;
        public TextAlignment HorizontalTextAlignment { get; set; }

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler Completed;

        // host: the person presses the return key on the keyboard.
        public void SendCompleted() => Completed?.Invoke(this, EventArgs.Empty);
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string oldTextValue, string newTextValue) { OldTextValue = oldTextValue; NewTextValue = newTextValue; }
        public string NewTextValue { get; }
        public string OldTextValue { get; }
    }

    public class Switch : View
    {
        bool isToggled;

        public bool IsToggled
        {
            get => isToggled;
            set
            {
                if (isToggled == value) return;
                isToggled = value;
                Toggled?.Invoke(this, new ToggledEventArgs(value));
            }
        }

        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ToggledEventArgs : EventArgs
    {
        public ToggledEventArgs(bool value) { Value = value; }
        public bool Value { get; }
    }

    public abstract class WebViewSource : BindableObject { }

    public class HtmlWebViewSource : WebViewSource
    {
        public string Html { get; set; }
        public string BaseUrl { get; set; }
    }

    public class WebView : View { public WebViewSource Source { get; set; } }

    public interface IGestureRecognizer { }

    public class TapGestureRecognizer : Element, IGestureRecognizer
    {
        public event EventHandler Tapped;

        // host: a person taps `sender`, a view this recognizer is attached to.
        public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
    }

    // Animations finish at once with their final values.
    public class Animation
    {
        readonly Action<double> callback;
        readonly double end;

        public Animation(Action<double> callback, double start = 0, double end = 1, Easing easing = null) { this.callback = callback; this.end = end; }

        /// <summary>
        /// Runs the callback once with the end value. Name, rate, length and easing are ignored,
        /// and no finished callback can be passed, unlike Xamarin.Forms.
        /// </summary>
        public void Commit(IAnimatable owner, string name, uint rate = 16, uint length = 250, Easing easing = null) => callback?.Invoke(end);
    }

    public static class ViewExtensions
    {
        /// <summary>
        /// Sets the value at once and returns a completed false. In Xamarin.Forms, false means the
        /// animation ran to its end rather than being cancelled.
        /// </summary>
        public static Task<bool> FadeTo(this VisualElement view, double opacity, uint length = 250, Easing easing = null)
        {
            view.Opacity = opacity;
            return Task.FromResult(false);
        }

        public static Task<bool> TranslateTo(this VisualElement view, double x, double y, uint length = 250, Easing easing = null)
        {
            view.TranslationX = x;
            view.TranslationY = y;
            return Task.FromResult(false);
        }

        public static Task<bool> RotateTo(this VisualElement view, double rotation, uint length = 250, Easing easing = null)
        {
            view.Rotation = rotation;
            return Task.FromResult(false);
        }
    }

    public static class AnimationExtensions
    {
        // Animations here finish at once, so none is ever still running.
        public static bool AnimationIsRunning(this IAnimatable self, string handle) => false;
    }
}
