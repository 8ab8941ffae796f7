// Stand-in for Xamarin.Forms (the cross-platform UI toolkit): bindable objects, elements and name scopes, the Application, styles, Device, DependencyService and the assembly attributes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        internal Action<BindableObject> Changed;

        BindableProperty(string propertyName, Type returnType, Type declaringType, object defaultValue)
        {
            PropertyName = propertyName; ReturnType = returnType; DeclaringType = declaringType;
            DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
        }

        public string PropertyName { get; }
        public Type ReturnType { get; }
        public Type DeclaringType { get; }
        public object DefaultValue { get; }

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null)
            => new BindableProperty(propertyName, returnType, declaringType, defaultValue);

        internal static BindableProperty Create(string name, Type returnType, Type declaringType, object defaultValue, Action<BindableObject> changed)
            => new BindableProperty(name, returnType, declaringType, defaultValue) { Changed = changed };
    }

    public abstract class BindableObject
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();

        /// <summary>
        /// Unlike Xamarin.Forms, setting the context here does not flow down to child elements, and
        /// nothing else reads it.
        /// </summary>
        public object BindingContext { get; set; }

        public object GetValue(BindableProperty property) => values.TryGetValue(property, out var v) ? v : property.DefaultValue;

        /// <summary>
        /// Unlike Xamarin.Forms, nothing checks the value against ReturnType, and no
        /// PropertyChanged event is raised. Only the property's internal Changed callback runs, and
        /// only when the value differs from the current or default value.
        /// </summary>
        public void SetValue(BindableProperty property, object value)
        {
            if (Equals(GetValue(property), value)) return;
            values[property] = value;
            property.Changed?.Invoke(this);
        }
    }

    public class Element : BindableObject
    {
        internal NameScope NameScope;

        public Element Parent { get; set; }
        public string AutomationId { get; set; }

        internal virtual IEnumerable<Element> ChildElements => Enumerable.Empty<Element>();

        // host: every element below this one, depth-first, through Content / Children.
        public IEnumerable<Element> Descendants()
            => ChildElements.Where(c => c != null).SelectMany(c => c.Descendants().Prepend(c));
    }

    public static class NameScopeExtensions
    {
        public static T FindByName<T>(this Element element, string name)
        {
            for (var e = element; e != null; e = e.Parent)
                if (e.NameScope != null) return (T)e.NameScope.FindByName(name);
            return default;
        }
    }

    public class Application : Element
    {
        Page mainPage;
        ResourceDictionary resources;

        public Application()
        {
            Current = this;
            NavigationProxy.Modals.Clear();
        }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                mainPage = value;
                if (value == null) return;
                value.Parent = this;
                value.ApplyImplicitStyles();
            }
        }

        // The device's storage of saved properties: an app starts with what was saved last.
        static readonly Dictionary<string, object> savedProperties = new Dictionary<string, object>();

        /// <summary>
        /// Unlike Xamarin.Forms, which reads these from a file on the device, these come from a
        /// static dictionary. They survive a new Application in the same process but not a new
        /// process. Keys removed here stay removed only after SavePropertiesAsync replaces the
        /// whole saved set.
        /// </summary>
        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>(savedProperties);

        public Task SavePropertiesAsync()
        {
            lock (savedProperties)
            {
                savedProperties.Clear();
                foreach (var property in Properties) savedProperties[property.Key] = property.Value;
            }
            return Task.CompletedTask;
        }

        public ResourceDictionary Resources { get => resources ??= new ResourceDictionary(); set => resources = value; }

        internal override IEnumerable<Element> ChildElements => new Element[] { mainPage };

        protected virtual void OnAppLinkRequestReceived(Uri uri) { }

        // host: the OS hands the running app an app-link (deep link) URI.
        public void SendOnAppLinkRequestReceived(Uri uri) => OnAppLinkRequestReceived(uri);
    }

    public class ResourceDictionary : Dictionary<string, object>
    {
        public void Add(Style implicitStyle) => this[implicitStyle.TargetType.FullName] = implicitStyle;
    }

    public sealed class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; }
        public IList<Setter> Setters { get; } = new List<Setter>();
    }

    public sealed class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        // host: the platform's Forms.Init sets it (Device.Android).
        public static string RuntimePlatform { get; set; }

        /// <summary>
        /// Unlike Xamarin.Forms, which queues the action on the UI thread and returns, the action
        /// runs here at once on the calling thread, before this call returns.
        /// </summary>
        public static void BeginInvokeOnMainThread(Action action) => action();
    }

    public static class DependencyService
    {
        static readonly List<Type> implementors = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                var type = implementors.FirstOrDefault(typeof(T).IsAssignableFrom);
                if (type == null) return null;
                if (!instances.TryGetValue(type, out var instance)) instances[type] = instance = Activator.CreateInstance(type, true);
                return (T)instance;
            }
        }

        // host: the platform's Forms.Init registers every [assembly: Dependency(typeof(X))] of these assemblies.
        public static void Initialize(params Assembly[] assemblies)
        {
            lock (instances)
                foreach (var attribute in assemblies.SelectMany(a => a.GetCustomAttributes<DependencyAttribute>()))
                    if (!implementors.Contains(attribute.Implementor)) implementors.Add(attribute.Implementor);
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementorType) { Implementor = implementorType; }
        internal Type Implementor { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : Attribute
    {
        public ExportRendererAttribute(Type handler, Type target) { HandlerType = handler; TargetType = target; }
        public Type HandlerType { get; }
        public Type TargetType { get; }
    }
}

namespace Xamarin.Forms.Internals
{
    public class NameScope
    {
        readonly Dictionary<string, object> names = new Dictionary<string, object>();
        public object FindByName(string name) => names.TryGetValue(name, out var o) ? o : null;
        public void RegisterName(string name, object scopedElement) => names.Add(name, scopedElement);
    }
}

namespace Xamarin.Forms.PlatformConfiguration.iOSSpecific
{
    public static class Page
    {
        public static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page), false);
        public static void SetUseSafeArea(BindableObject element, bool value) => element.SetValue(UseSafeAreaProperty, value);
    }
}

