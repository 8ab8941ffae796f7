// Stand-in for Xamarin.Forms.Xaml (Xamarin.Forms' XAML support): the XamlCompilation attribute and LoadFromXaml, which builds a class's embedded .xaml into it at run time.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Xaml
{
    [Flags]
    public enum XamlCompilationOptions { Skip = 1 << 0, Compile = 1 << 1 }

    /// <summary>
    /// Nothing reads this attribute in this stub, so LoadFromXaml always parses the XAML at run
    /// time; in Xamarin.Forms, Compile makes the build step compile the page's XAML.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    public static class Extensions
    {
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            new XamlBuilder(view, callingType).Build();
            return view;
        }
    }

    internal sealed class XamlBuilder
    {
        static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        /// <summary>
        /// These named font sizes are fixed numbers in this stub and apply to every double-typed
        /// value, whereas Xamarin.Forms asks the platform through Device.GetNamedSize and converts
        /// names only for font sizes.
        /// </summary>
        static readonly Dictionary<string, double> NamedSizes = new Dictionary<string, double>
            { ["Default"] = 14, ["Micro"] = 10, ["Small"] = 14, ["Medium"] = 17, ["Large"] = 22 };
        static readonly Assembly FormsAssembly = typeof(Element).Assembly;

        readonly object root;
        readonly Type callingType;
        readonly List<ResourceDictionary> dictionaries = new List<ResourceDictionary>();

        public XamlBuilder(object root, Type callingType) { this.root = root; this.callingType = callingType; }

        public void Build()
        {
            var assembly = callingType.Assembly;
            // The document is found by loading every embedded .xaml and matching its x:Class to
            // the calling type's full name, whereas Xamarin.Forms locates it through the
            // assembly's XamlResourceId attributes.
            var doc = assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase))
                .Select(n => { using var s = assembly.GetManifestResourceStream(n); return XDocument.Load(s); })
                .FirstOrDefault(d => (string)d.Root.Attribute(X + "Class") == callingType.FullName)
                ?? throw new InvalidOperationException($"No embedded .xaml has x:Class=\"{callingType.FullName}\".");
            if (root is Element element) element.NameScope ??= new NameScope();
            Fill(doc.Root, root);
        }

        object Create(XElement e)
        {
            if (e.Name.LocalName == "OnPlatform") return OnPlatform(e);
            var type = TypeOf(e.Name.Namespace, e.Name.LocalName);
            if (type == typeof(Style)) return BuildStyle(e);
            if (!e.HasElements && !string.IsNullOrWhiteSpace(e.Value)) return Convert(e.Value, type);
            var o = Activator.CreateInstance(type);
            Fill(e, o);
            return o;
        }

        void Fill(XElement e, object o)
        {
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                if (a.Name == X + "Name") (root as Element)?.NameScope.RegisterName(a.Value, o);
                else if (a.Name.Namespace != X) SetAttribute(e, o, a);
            }
            var dictionary = o as ResourceDictionary;
            if (dictionary != null) dictionaries.Insert(0, dictionary);
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName.Contains('.')) SetPropertyElement(o, c);
                else AddContent(o, Create(c), (string)c.Attribute(X + "Key"));
            }
            if (dictionary != null) dictionaries.Remove(dictionary);
        }

        // Plain property, event (handler: a method of the root object), or attached property "Owner.Property".
        void SetAttribute(XElement e, object o, XAttribute a)
        {
            var name = a.Name.LocalName;
            var dot = name.IndexOf('.');
            if (dot > 0)
            {
                var ns = a.Name.Namespace == XNamespace.None ? e.GetDefaultNamespace() : a.Name.Namespace;
                var setter = TypeOf(ns, name[..dot]).GetMethod("Set" + name[(dot + 1)..], BindingFlags.Public | BindingFlags.Static);
                if (setter != null)
                {
                    setter.Invoke(null, new[] { o, Value(a.Value, setter.GetParameters()[1].ParameterType) });
                    return;
                }
                name = name[(dot + 1)..];
            }
            var ev = o.GetType().GetEvent(name);
            if (ev != null)
            {
                var handler = root.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                    .FirstOrDefault(m => m.Name == a.Value && m.GetParameters().Length == 2)
                    ?? throw new InvalidOperationException($"No method {a.Value} on {root.GetType()} for event {name}.");
                ev.AddEventHandler(o, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
                return;
            }
            var p = PropertyOf(o, name);
            p.SetValue(o, Value(a.Value, p.PropertyType));
        }

        void SetPropertyElement(object o, XElement c)
        {
            var p = PropertyOf(o, c.Name.LocalName[(c.Name.LocalName.IndexOf('.') + 1)..]);
            if (!c.HasElements)
            {
                p.SetValue(o, Value(c.Value, p.PropertyType));
                return;
            }
            var items = c.Elements().Select(Create).ToList();
            if (items.Count == 1 && p.CanWrite && (items[0] == null || p.PropertyType.IsInstanceOfType(items[0]))) p.SetValue(o, items[0]);
            else foreach (var item in items) ((IList)p.GetValue(o)).Add(item);
        }

        // Content of an element: resource entries, Content, or Children.
        static void AddContent(object o, object value, string key)
        {
            if (o is ResourceDictionary dictionary)
            {
                if (key != null) dictionary[key] = value;
                else dictionary.Add((Style)value);
                return;
            }
            var properties = o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            var p = properties.FirstOrDefault(q => q.Name == "Content" && q.CanWrite) ?? properties.FirstOrDefault(q => q.Name == "Children")
                ?? throw new InvalidOperationException($"{o.GetType()} takes no content.");
            if (p.Name == "Content") p.SetValue(o, value);
            else ((IList)p.GetValue(o)).Add(value);
        }

        Style BuildStyle(XElement e)
        {
            var target = TypeOf(e, (string)e.Attribute("TargetType"));
            var style = new Style(target);
            foreach (var s in e.Elements())
            {
                var name = (string)s.Attribute("Property");
                var property = target.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null) as BindableProperty
                    ?? throw new InvalidOperationException($"{target} has no bindable property {name}.");
                style.Setters.Add(new Setter { Property = property, Value = Value((string)s.Attribute("Value"), property.ReturnType) });
            }
            return style;
        }

        object OnPlatform(XElement e)
        {
            var type = TypeOf(e, (string)e.Attribute(X + "TypeArguments"));
            var on = e.Elements().FirstOrDefault(c => ((string)c.Attribute("Platform") ?? "").Split(',').Select(p => p.Trim()).Contains(Device.RuntimePlatform));
            return on != null ? Value((string)on.Attribute("Value"), type) : type.IsValueType ? Activator.CreateInstance(type) : null;
        }

        object Value(string s, Type type)
        {
            var text = s.Trim();
            // Only {StaticResource key} is recognised; any other markup extension, such as
            // {Binding} or {DynamicResource}, reaches Convert as plain text, whereas Xamarin.Forms
            // evaluates those extensions.
            if (!text.StartsWith("{StaticResource ")) return Convert(s, type);
            var key = text[16..^1].Trim();
            foreach (var d in dictionaries.Append((root as Application)?.Resources).Append(Application.Current?.Resources))
                if (d != null && d.TryGetValue(key, out var v)) return v is string str ? Convert(str, type) : v;
            throw new InvalidOperationException($"StaticResource not found for key {key}.");
        }

        static PropertyInfo PropertyOf(object o, string name)
            => o.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(p => p.Name == name)
               ?? throw new InvalidOperationException($"{o.GetType()} has no property {name}.");

        Type TypeOf(XElement context, string qualifiedName)
        {
            var colon = qualifiedName.IndexOf(':');
            var ns = colon < 0 ? context.GetDefaultNamespace() : context.GetNamespaceOfPrefix(qualifiedName[..colon]);
            return TypeOf(ns, qualifiedName[(colon + 1)..]);
        }

        // Forms xmlns: Xamarin.Forms types; clr-namespace: the named assembly if loaded (else the stand-in's), or the calling one.
        Type TypeOf(XNamespace ns, string name)
        {
            var uri = ns.NamespaceName;
            Type type = null;
            if (uri == Forms) type = FormsAssembly.GetType("Xamarin.Forms." + name);
            else if (uri.StartsWith("clr-namespace:"))
            {
                var parts = uri["clr-namespace:".Length..].Split(';').Select(p => p.Trim()).ToArray();
                var assemblyName = parts.Skip(1).FirstOrDefault(p => p.StartsWith("assembly="))?["assembly=".Length..];
                var assembly = assemblyName == null ? callingType.Assembly
                    : AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == assemblyName);
                type = assembly?.GetType(parts[0] + "." + name) ?? FormsAssembly.GetType(parts[0] + "." + name);
            }
            return type ?? throw new InvalidOperationException($"Type {name} not found in xmlns {uri}.");
        }

        static object Convert(string s, Type type)
        {
            if (type == typeof(string) || type == typeof(object)) return s;
            type = Nullable.GetUnderlyingType(type) ?? type;
            var v = s.Trim();
            double[] Numbers() => v.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            if (type == typeof(TextAlignment)) return new TextAlignmentConverter().ConvertFromInvariantString(v);
            if (type.IsEnum) return Enum.Parse(type, v, true);
            if (type == typeof(double)) return NamedSizes.TryGetValue(v, out var size) ? size : double.Parse(v, CultureInfo.InvariantCulture);
            if (type == typeof(Color) && v.StartsWith("#")) return Color.FromHex(v);
            if (type == typeof(Color) || type == typeof(LayoutOptions))
                return type.GetField(v, BindingFlags.Public | BindingFlags.Static)?.GetValue(null)
                       ?? throw new InvalidOperationException($"Cannot convert \"{v}\" into {type}.");
            if (type == typeof(Thickness))
            {
                var n = Numbers();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(Rectangle))
            {
                var n = Numbers();
                return new Rectangle(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
                return v.Equals("Auto", StringComparison.OrdinalIgnoreCase) ? GridLength.Auto
                    : v.EndsWith("*") ? new GridLength(v.Length == 1 ? 1 : double.Parse(v[..^1], CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(double.Parse(v, CultureInfo.InvariantCulture));
            return System.Convert.ChangeType(v, type, CultureInfo.InvariantCulture);
        }
    }
}
