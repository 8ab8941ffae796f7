// Stand-in for Xamarin.Forms.Platform.Android (Xamarin.Forms' Android platform): Forms.Init, the Forms activity
// that loads the Application onto the Android activity, and the renderers that draw Forms elements with Android views.
using System;
using System.Linq;
using System.Reflection;
using Android.Content;
using Android.OS;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static string[] Flags { get; private set; } = new string[0];

        public static void SetFlags(params string[] flags)
        {
            Flags = flags;
        }

        // The platform is Android, and the activity's assembly registers its [assembly: Dependency] services.
        public static void Init(Context activity, Bundle bundle)
        {
            Device.RuntimePlatform = Device.Android;
            DependencyService.Initialize(activity.GetType().Assembly);
        }
    }
}

namespace Xamarin.Forms.Platform.Android
{
    public delegate bool BackButtonPressedEventHandler(object sender, EventArgs e);

    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application application;

        public static int ToolbarResource { get; set; }

        public static event BackButtonPressedEventHandler BackPressed;

        // Lays the app's main page out on the screen, renders its elements, then hands an app-link intent to the app.
        protected void LoadApplication(Application app)
        {
            application = app;
            app.MainPage.SendAppearing();
            var metrics = Resources.DisplayMetrics;
            app.MainPage.Layout(new Rectangle(0, 0, metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density));
            // Unlike Xamarin.Forms, which has built-in renderers for every stock element, only the
            // [assembly: ExportRenderer] attributes of the activity's own assembly are used here.
            // An element whose type chain has no export gets no Android view at all.
            var exports = GetType().Assembly.GetCustomAttributes<ExportRendererAttribute>().ToList();
            foreach (var element in new Element[] { app.MainPage }.Concat(app.MainPage.Descendants()))
            {
                for (var type = element.GetType(); type != null; type = type.BaseType)
                {
                    // As in Xamarin.Forms, HandlerType is the element type and TargetType its renderer.
                    var export = exports.FirstOrDefault(e => e.HandlerType == type);
                    if (export == null)
                        continue;
                    var renderer = (IVisualElementRenderer)Activator.CreateInstance(export.TargetType, this);
                    renderer.SetElement((VisualElement)element);
                    ((global::Android.Views.ViewGroup)FindViewById(global::Android.Resource.Id.Content)).AddView((global::Android.Views.View)renderer);
                    break;
                }
            }
            CheckForAppLink(Intent);
        }

        public override void OnBackPressed()
        {
            if (BackPressed != null && BackPressed(this, EventArgs.Empty))
                return;
            base.OnBackPressed();
        }

        protected override void OnNewIntent(Intent intent)
        {
            base.OnNewIntent(intent);
            CheckForAppLink(intent);
        }

        private void CheckForAppLink(Intent intent)
        {
            if (intent?.Action == Intent.ActionView && intent.Data != null)
                application?.SendOnAppLinkRequestReceived(new Uri(intent.Data.ToString()));
        }
    }

    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public interface IVisualElementRenderer
    {
        void SetElement(VisualElement element);
    }

    public abstract class ViewRenderer<TView, TNativeView> : global::Android.Views.ViewGroup, IVisualElementRenderer
        where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer() : base(global::Android.App.Application.Context)
        {
        }

        protected ViewRenderer(Context context) : base(context)
        {
        }

        public TView Element { get; private set; }

        public TNativeView Control { get; private set; }

        public void SetElement(VisualElement element)
        {
            var oldElement = Element;
            Element = (TView)element;
            OnElementChanged(new ElementChangedEventArgs<TView>(oldElement, Element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control);
        }
    }

    public class ScrollViewRenderer : ViewRenderer<ScrollView, global::Android.Views.View>
    {
        public ScrollViewRenderer()
        {
        }

        public ScrollViewRenderer(Context context) : base(context)
        {
        }
    }

    // Draws a Forms Switch with an Android Switch, each following the other.
    public class SwitchRenderer : ViewRenderer<Switch, global::Android.Widget.Switch>
    {
        public SwitchRenderer()
        {
        }

        public SwitchRenderer(Context context) : base(context)
        {
        }

        /// <summary>
        /// Unlike Xamarin.Forms, a second element given to this renderer keeps the first native
        /// switch, and that element's Toggled is never wired to it.
        /// </summary>
        protected override void OnElementChanged(ElementChangedEventArgs<Switch> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || Control != null)
                return;
            SetNativeControl(new global::Android.Widget.Switch(Context) { Checked = e.NewElement.IsToggled });
            Control.CheckedChange += (sender, args) => Element.IsToggled = args.IsChecked;
            e.NewElement.Toggled += (sender, args) => Control.Checked = args.Value;
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppLinks
{
    public static class AndroidAppLinks
    {
        public static global::Android.App.Activity Activity { get; private set; }

        public static void Init(global::Android.App.Activity activity)
        {
            Activity = activity;
        }
    }
}
