// Stand-in for Xamarin.Forms.Xaml: XamlCompilation/XamlFilePath attributes and a reflection loader of the embedded .xaml files.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;

namespace Xamarin.Forms.Xaml
{
    /// <summary>
    /// Only Compile is declared here. The public Xamarin.Forms enum also has Skip.
    /// </summary>
    public enum XamlCompilationOptions { Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        /// <summary>
        /// The option is dropped in this stub. The public attribute keeps it in its
        /// XamlCompilationOptions property.
        /// </summary>
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message, XObject at = null)
            : base(at is IXmlLineInfo && ((IXmlLineInfo)at).HasLineInfo() ? message + " (line " + ((IXmlLineInfo)at).LineNumber + ")" : message) { }
    }

    public static class Extensions
    {
        static readonly Dictionary<Type, string> found = new Dictionary<Type, string>();

        // Builds the tree of the .xaml whose x:Class is callingType into view
        public static TXaml LoadFromXaml<TXaml>(this TXaml view, Type callingType)
        {
            string xaml;
            lock (found)
                if (!found.TryGetValue(callingType, out xaml))
                    found[callingType] = xaml = Find(callingType);
            if (xaml == null)
                throw new XamlParseException("No embedded .xaml has x:Class " + callingType.FullName);
            var root = XDocument.Parse(xaml, LoadOptions.SetLineInfo).Root;
            var scope = new Dictionary<string, object>();
            var element = view as Element;
            if (element != null)
                element.NameScope = scope;
            new Loader(view, callingType, scope).Fill(view, root, null);
            return view;
        }

        static string Find(Type type)
        {
            var assembly = type.Assembly;
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".xaml", StringComparison.OrdinalIgnoreCase)))
                using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
                {
                    var text = reader.ReadToEnd();
                    var cls = XDocument.Parse(text).Root.Attribute(XName.Get("Class", Loader.X));
                    if (cls != null && cls.Value == type.FullName)
                        return text;
                }
            return null;
        }
    }

    class Loader
    {
        public const string X = "http://schemas.microsoft.com/winfx/2009/xaml";
        public const string Forms = "http://xamarin.com/schemas/2014/forms";

        readonly object root;
        readonly Type page;
        readonly Dictionary<string, object> scope;

        public Loader(object root, Type page, Dictionary<string, object> scope) { this.root = root; this.page = page; this.scope = scope; }

        // The project's XAML uses the Forms types only
        public static Type ResolveType(XName name, XObject at)
        {
            // Only names in the Forms namespace resolve here. Xamarin.Forms also maps
            // clr-namespace prefixes to an app's own types, and those throw in this stub.
            var type = name.NamespaceName == Forms ? typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName) : null;
            if (type == null)
                throw new XamlParseException("Unknown type " + name, at);
            return type;
        }

        // The most derived property of that name (a `new` property hides the base one)
        static PropertyInfo Property(Type type, string name)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                var info = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (info != null)
                    return info;
            }
            return null;
        }

        static string ContentProperty(Type type)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            return attribute == null ? null : attribute.Name;
        }

        object Create(XElement el, object parent)
        {
            var type = ResolveType(el.Name, el);
            var ctor = type.GetConstructor(Type.EmptyTypes);
            object obj;
            var used = new List<string>();
            if (ctor != null)
                obj = ctor.Invoke(null);
            else
            {
                // constructor arguments from the attributes of the same name (Style TargetType)
                ctor = type.GetConstructors().First();
                var args = ctor.GetParameters().Select(p =>
                {
                    var attr = el.Attributes().FirstOrDefault(a => string.Equals(a.Name.LocalName, p.Name, StringComparison.OrdinalIgnoreCase));
                    if (attr == null)
                        throw new XamlParseException("No value for constructor parameter " + p.Name + " of " + type.Name, el);
                    used.Add(attr.Name.LocalName);
                    return Converter.FromString(attr.Value, p.ParameterType, attr);
                }).ToArray();
                obj = ctor.Invoke(args);
            }
            Fill(obj, el, parent, used);
            return obj;
        }

        public void Fill(object obj, XElement el, object parent, List<string> used = null)
        {
            foreach (var attr in el.Attributes().OrderBy(a => a.Name.LocalName == "Property" ? 0 : 1))
            {
                var ns = attr.Name.NamespaceName;
                if (attr.IsNamespaceDeclaration || (used != null && used.Contains(attr.Name.LocalName)))
                    continue;
                if (ns == X)
                    SetDirective(obj, attr);
                else
                    SetMember(obj, attr, parent);
            }
            var children = el.Elements().ToList();
            if (children.Count == 0 && el.Value.Trim().Length > 0)
                throw new XamlParseException("Text not allowed in " + el.Name.LocalName, el);
            foreach (var child in children)
            {
                var local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var owner = ResolveType(XName.Get(local.Substring(0, dot), child.Name.NamespaceName), child);
                    var info = owner.IsInstanceOfType(obj) ? Property(obj.GetType(), local.Substring(dot + 1)) : null;
                    if (info == null)
                        throw new XamlParseException("Unknown property element " + local, child);
                    AddOrSet(obj, info, child.Elements(), child);
                }
                else if (obj is ResourceDictionary)
                    AddOrSet(obj, null, new[] { child }, child);
                else
                {
                    var content = ContentProperty(obj.GetType());
                    if (content == null)
                        throw new XamlParseException(el.Name.LocalName + " takes no child element " + local, child);
                    AddOrSet(obj, Property(obj.GetType(), content), new[] { child }, child);
                }
            }
        }

        void AddOrSet(object obj, PropertyInfo info, IEnumerable<XElement> elements, XElement at)
        {
            var current = info == null ? obj : info.GetValue(obj);
            foreach (var child in elements)
            {
                var value = Create(child, obj);
                if (info != null && info.CanWrite && info.PropertyType.IsInstanceOfType(value))
                    info.SetValue(obj, value);
                else if (current is ResourceDictionary)
                    ((ResourceDictionary)current).Add((string)child.Attribute(XName.Get("Key", X)), value);
                else if (current is IList)
                    ((IList)current).Add(value);
                else
                    throw new XamlParseException("Cannot put " + child.Name.LocalName + " into " + (info == null ? obj.GetType().Name : info.Name), child);
            }
        }

        void SetDirective(object obj, XAttribute attr)
        {
            switch (attr.Name.LocalName)
            {
                case "Name":
                    if (obj is Element)
                        ((Element)obj).StyleId = attr.Value;
                    scope[attr.Value] = obj;
                    break;
                case "Class":
                case "Key":
                    break;
                default:
                    throw new XamlParseException("Unknown directive x:" + attr.Name.LocalName, attr);
            }
        }

        void SetMember(object obj, XAttribute attr, object parent)
        {
            var name = attr.Name.LocalName;
            var value = attr.Value;
            var type = obj.GetType();
            int dot = name.IndexOf('.');
            if (dot > 0)
            {
                // attached property: Owner.SetX if there is one, otherwise ignored (the layouts' own constraints and bounds)
                var owner = ResolveType(XName.Get(name.Substring(0, dot), attr.Name.NamespaceName == "" ? Forms : attr.Name.NamespaceName), attr);
                var setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter != null)
                    setter.Invoke(null, new[] { obj, Converter.FromString(value, setter.GetParameters()[1].ParameterType, attr) });
                return;
            }
            var evt = type.GetEvent(name);
            if (evt != null)
            {
                MethodInfo handler = null;
                for (var t = page; t != null && handler == null; t = t.BaseType)
                    handler = t.GetMethod(value, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (handler == null)
                    throw new XamlParseException("No handler " + value + " in " + page.Name, attr);
                evt.AddEventHandler(obj, Delegate.CreateDelegate(evt.EventHandlerType, root, handler));
                return;
            }
            var info = Property(type, name);
            if (info == null)
                throw new XamlParseException("Unknown attribute " + name + " on " + type.Name, attr);
            if (obj is Setter && name == "Property")
            {
                var target = ((Style)parent).TargetType;
                var field = target.GetField(value + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field == null)
                    throw new XamlParseException("No bindable property " + value + " on " + target.Name, attr);
                ((Setter)obj).Property = (BindableProperty)field.GetValue(null);
                return;
            }
            var propertyType = obj is Setter && name == "Value" && ((Setter)obj).Property != null ? ((Setter)obj).Property.ReturnType : info.PropertyType;
            // A value in braces is converted as plain text in this stub. Xamarin.Forms parses it
            // as a markup extension such as Binding or StaticResource.
            info.SetValue(obj, Converter.FromString(value, propertyType, attr));
        }
    }

    // Conversions of XAML strings and of bound values to a property's type
    static class Converter
    {
        public static object To(object value, Type type)
        {
            if (value == null || type.IsInstanceOfType(value))
                return value;
            if (value is string)
                return FromString((string)value, type, null);
            var cast = type.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type && m.GetParameters()[0].ParameterType.IsInstanceOfType(value));
            if (cast != null)
                return cast.Invoke(null, new[] { value });
            return System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
        }

        static double Number(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }

        static object Named(Type type, string name, XObject at)
        {
            var member = type.GetMember(name.Trim(), BindingFlags.Public | BindingFlags.Static).FirstOrDefault();
            if (member is FieldInfo)
                return ((FieldInfo)member).GetValue(null);
            if (member is PropertyInfo)
                return ((PropertyInfo)member).GetValue(null);
            throw new XamlParseException("No " + type.Name + " named " + name, at);
        }

        public static object FromString(string s, Type type, XObject at)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            if (type == typeof(string) || type == typeof(object))
                return s;
            if (type.IsEnum)
                return Enum.Parse(type, s, true);
            if (type == typeof(bool))
                return bool.Parse(s);
            if (type == typeof(double) || type == typeof(int))
                return System.Convert.ChangeType(Number(s), type, CultureInfo.InvariantCulture);
            if (type == typeof(Color))
                return s.StartsWith("#") ? Color.FromHex(s) : Named(type, s, at);
            if (type == typeof(LayoutOptions))
                return Named(type, s, at);
            if (type == typeof(Thickness))
            {
                var n = s.Split(',').Select(Number).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength) && (s == "Auto" || s == "*"))
                return s == "Auto" ? GridLength.Auto : GridLength.Star;
            if (type == typeof(Type))
                return Loader.ResolveType(XName.Get(s, Loader.Forms), at);
            var cast = type.GetMethod("op_Implicit", new[] { typeof(string) });
            if (cast != null)
                return cast.Invoke(null, new object[] { s });
            throw new XamlParseException("Cannot convert \"" + s + "\" to " + type.Name, at);
        }
    }
}
