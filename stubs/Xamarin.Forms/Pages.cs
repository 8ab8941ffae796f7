// Stand-in for Xamarin.Forms (the cross-platform UI toolkit): Page, ContentPage, NavigationPage and INavigation over one app-wide modal stack.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    /// <summary>
    /// Only the modal calls and one PushAsync are declared here; the Xamarin.Forms interface also
    /// has NavigationStack, PopAsync, PopToRootAsync, InsertPageBefore, RemovePage and animated
    /// PushAsync overloads.
    /// </summary>
    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushModalAsync(Page page);
        Task PushModalAsync(Page page, bool animated);
        Task<Page> PopModalAsync();
        Task<Page> PopModalAsync(bool animated);
        Task PushAsync(Page page);
    }

    public class Page : VisualElement
    {
        public Page() { Navigation = new NavigationProxy(this); }

        public INavigation Navigation { get; }

        // The page comes into view: at the app's start, and when the modal page above it closes.
        protected virtual void OnAppearing() { }
        internal void SendAppearing() => OnAppearing();

        // The main page's size is the window's: modal pages follow it.
        internal override void LayoutChildren()
        {
            if (Application.Current?.MainPage == this)
                foreach (var modal in NavigationProxy.Modals.ToList()) modal.Layout(new Rectangle(0, 0, Width, Height));
        }

        // Implicit styles (no x:Key) of Application.Current.Resources, for this page and everything below it of exactly that type.
        internal void ApplyImplicitStyles()
        {
            var resources = Application.Current?.Resources;
            if (resources == null) return;
            foreach (var e in Descendants().Prepend(this))
                if (resources.TryGetValue(e.GetType().FullName, out var s) && s is Style style)
                    foreach (var setter in style.Setters) e.SetValue(setter.Property, setter.Value);
        }
    }

    public class ContentPage : Page
    {
        View content;
        public View Content { get => content; set => SetContent(ref content, value); }
        internal override IEnumerable<Element> ChildElements => new Element[] { content };

        internal override void LayoutChildren()
        {
            if (content != null) Place(content, new Rectangle(0, 0, Width, Height));
            base.LayoutChildren();
        }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage));
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage));

        internal readonly List<Page> Stack = new List<Page>();

        public NavigationPage(Page root) { Push(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }

        internal override IEnumerable<Element> ChildElements => Stack;

        internal void Push(Page page)
        {
            page.Parent = this;
            Stack.Add(page);
            page.ApplyImplicitStyles();
            InvalidateLayout();
        }

        internal override void LayoutChildren()
        {
            if (Stack.Count > 0) Stack[^1].Layout(new Rectangle(0, 0, Width, Height));
            base.LayoutChildren();
        }
    }

    internal sealed class NavigationProxy : INavigation
    {
        internal static readonly List<Page> Modals = new List<Page>();
        readonly Page owner;

        public NavigationProxy(Page owner) { this.owner = owner; }

        public IReadOnlyList<Page> ModalStack => Modals.AsReadOnly();

        public Task PushModalAsync(Page page) => PushModalAsync(page, true);

        /// <summary>
        /// The animated flag is ignored and the returned task is already complete, whereas
        /// Xamarin.Forms can animate the transition and completes the task only after it.
        /// </summary>
        public Task PushModalAsync(Page page, bool animated)
        {
            page.Parent = Application.Current;
            Modals.Add(page);
            page.ApplyImplicitStyles();
            var main = Application.Current?.MainPage;
            if (main != null && main.Width >= 0 && main.Height >= 0) page.Layout(new Rectangle(0, 0, main.Width, main.Height));
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);

        /// <summary>
        /// The animated flag is ignored here too, and Page in this stub has no OnDisappearing,
        /// which Xamarin.Forms calls on the modal page that closes.
        /// </summary>
        public Task<Page> PopModalAsync(bool animated)
        {
            if (Modals.Count == 0) return Task.FromException<Page>(new InvalidOperationException("PopModalAsync failed because modal stack is currently empty."));
            var page = Modals[^1];
            Modals.RemoveAt(Modals.Count - 1);
            page.Parent = null;
            (Modals.Count > 0 ? Modals[^1] : Application.Current?.MainPage)?.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page)
        {
            for (Element e = owner; e != null; e = e.Parent)
                if (e is NavigationPage navigationPage)
                {
                    navigationPage.Push(page);
                    return Task.CompletedTask;
                }
            throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
        }
    }
}
