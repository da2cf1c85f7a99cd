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
    public enum XamlCompilationOptions { Skip = 1, Compile = 2 }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
    public sealed class XamlCompilationAttribute : Attribute
    {
        public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) { XamlCompilationOptions = xamlCompilationOptions; }
        public XamlCompilationOptions XamlCompilationOptions { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class XamlFilePathAttribute : Attribute
    {
        public XamlFilePathAttribute(string filePath = "") { FilePath = filePath; }
        public string FilePath { get; private set; }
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
            var element = (object)view as Element;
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
        const string Forms = "http://xamarin.com/schemas/2014/forms";
        static readonly string[] ignored = { "http://schemas.openxmlformats.org/markup-compatibility/2006", "http://xamarin.com/schemas/2014/forms/design" };
        static readonly Dictionary<string, Type> xTypes = new Dictionary<string, Type> { { "String", typeof(string) }, { "Double", typeof(double) }, { "Int32", typeof(int) }, { "Boolean", typeof(bool) }, { "Object", typeof(object) } };

        readonly object root;
        readonly Type page;
        readonly Dictionary<string, object> scope;

        public Loader(object root, Type page, Dictionary<string, object> scope) { this.root = root; this.page = page; this.scope = scope; }

        public static Type ResolveType(XName name, XObject at, Assembly local)
        {
            Type type = null;
            var ns = name.NamespaceName;
            if (ns == Forms)
                type = typeof(Element).Assembly.GetType("Xamarin.Forms." + name.LocalName);
            else if (ns == X)
                xTypes.TryGetValue(name.LocalName, out type);
            else if (ns.StartsWith("clr-namespace:") || ns.StartsWith("using:"))
            {
                var parts = ns.Substring(ns.IndexOf(':') + 1).Split(';');
                var full = parts[0] + "." + name.LocalName;
                var asm = parts.Where(p => p.StartsWith("assembly=")).Select(p => p.Substring(9)).FirstOrDefault();
                type = asm != null ? Assembly.Load(new AssemblyName(asm)).GetType(full) : local.GetType(full);
                if (type == null)
                    type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(full)).FirstOrDefault(t => t != null);
            }
            if (type == null)
                throw new XamlParseException("Unknown type " + name, at);
            return type;
        }

        Type TypeOf(XName name, XObject at) { return ResolveType(name, at, page.Assembly); }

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
            var type = TypeOf(el.Name, el);
            if (type == typeof(DataTemplate))
            {
                var inner = el.Elements().Single();
                return new DataTemplate(() => new Loader(root, page, null).Create(inner, null));
            }
            if (!el.HasElements && el.Value.Trim().Length > 0 && ContentProperty(type) == null)
                return Converter.FromString(el.Value.Trim(), type, el);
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
                if (attr.IsNamespaceDeclaration || ignored.Contains(ns) || (used != null && used.Contains(attr.Name.LocalName)))
                    continue;
                if (ns == X)
                    SetDirective(obj, attr);
                else
                    SetMember(obj, attr, parent);
            }
            var children = el.Elements().ToList();
            if (children.Count == 0 && el.Value.Trim().Length > 0)
            {
                var content = ContentProperty(obj.GetType());
                if (content == null)
                    throw new XamlParseException("Text not allowed in " + el.Name.LocalName, el);
                var info = Property(obj.GetType(), content);
                info.SetValue(obj, Converter.FromString(el.Value.Trim(), info.PropertyType, el));
            }
            foreach (var child in children)
            {
                var local = child.Name.LocalName;
                int dot = local.IndexOf('.');
                if (dot > 0)
                {
                    var owner = TypeOf(XName.Get(local.Substring(0, dot), child.Name.NamespaceName), child);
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
                {
                    var key = child.Attribute(XName.Get("Key", X));
                    var style = value as Style;
                    ((ResourceDictionary)current).Add(key != null ? key.Value : style != null ? style.TargetType.FullName : null, value);
                }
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
                    if (scope != null)
                        scope[attr.Value] = obj;
                    break;
                case "Class":
                case "Key":
                case "FieldModifier":
                case "TypeArguments":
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
                // attached property: Owner.SetX if there is one, otherwise kept as given
                var owner = TypeOf(XName.Get(name.Substring(0, dot), attr.Name.NamespaceName == "" ? Forms : attr.Name.NamespaceName), attr);
                var setter = owner.GetMethod("Set" + name.Substring(dot + 1), BindingFlags.Public | BindingFlags.Static);
                if (setter != null && !value.StartsWith("{"))
                    setter.Invoke(null, new[] { obj, Converter.FromString(value, setter.GetParameters()[1].ParameterType, attr) });
                else
                    Keep(obj, name, value, attr);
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
                var target = parent is Style ? ((Style)parent).TargetType : typeof(VisualElement);
                var field = target.GetField(value + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field == null)
                    throw new XamlParseException("No bindable property " + value + " on " + target.Name, attr);
                ((Setter)obj).Property = (BindableProperty)field.GetValue(null);
                return;
            }
            var propertyType = obj is Setter && name == "Value" && ((Setter)obj).Property != null ? ((Setter)obj).Property.ReturnType : info.PropertyType;
            if (value.StartsWith("{}"))
                value = value.Substring(2);
            else if (value.StartsWith("{"))
            {
                SetMarkup(obj, info, value, attr);
                return;
            }
            info.SetValue(obj, Converter.FromString(value, propertyType, attr));
        }

        // Markup extensions: {Binding Path} binds, {StaticResource key} is looked up, the rest are kept as given
        void SetMarkup(object obj, PropertyInfo info, string value, XAttribute attr)
        {
            var words = value.Trim('{', '}', ' ').Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            var word = words.Length > 1 ? words[1].Replace("Path=", "") : ".";
            if (words[0] == "Binding" && obj is BindableObject)
            {
                var field = obj.GetType().GetField(info.Name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
                if (field != null)
                {
                    ((BindableObject)obj).SetBinding((BindableProperty)field.GetValue(null), word);
                    return;
                }
            }
            object found;
            if ((words[0] == "StaticResource" || words[0] == "DynamicResource") && Application.Current != null
                && Application.Current.Resources.TryGetValue(word, out found) && info.PropertyType.IsInstanceOfType(found))
                info.SetValue(obj, found);
            else if (info.PropertyType == typeof(string) || info.PropertyType == typeof(object))
                info.SetValue(obj, value);
            else
                Keep(obj, info.Name, value, attr);
        }

        static void Keep(object obj, string name, string value, XAttribute attr)
        {
            if (!(obj is BindableObject))
                throw new XamlParseException("Cannot keep " + name + " on " + obj.GetType().Name, attr);
            ((BindableObject)obj).KeptValues[name] = value;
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
            if (type == typeof(double) || type == typeof(float) || type == typeof(int))
            {
                double number;
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                    number = Device.GetNamedSize((NamedSize)Enum.Parse(typeof(NamedSize), s), (Type)null);
                return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (type == typeof(Color))
                return s.StartsWith("#") ? Color.FromHex(s) : Named(type, s, at);
            if (type == typeof(LayoutOptions) || type == typeof(Keyboard) || type == typeof(Easing))
                return Named(type, s, at);
            if (type == typeof(Thickness))
            {
                var n = s.Split(',').Select(Number).ToArray();
                return n.Length == 1 ? new Thickness(n[0]) : n.Length == 2 ? new Thickness(n[0], n[1]) : new Thickness(n[0], n[1], n[2], n[3]);
            }
            if (type == typeof(GridLength))
            {
                if (s == "Auto")
                    return GridLength.Auto;
                if (s.EndsWith("*"))
                    return new GridLength(s.Length == 1 ? 1 : Number(s.TrimEnd('*')), GridUnitType.Star);
                return new GridLength(Number(s));
            }
            if (type == typeof(DateTime))
                return DateTime.Parse(s, CultureInfo.InvariantCulture);
            if (type == typeof(Uri))
                return new Uri(s, UriKind.RelativeOrAbsolute);
            if (type == typeof(Type))
            {
                var el = at is XAttribute ? ((XAttribute)at).Parent : at as XElement;
                int colon = s.IndexOf(':');
                var ns = colon < 0 ? el.GetDefaultNamespace() : el.GetNamespaceOfPrefix(s.Substring(0, colon));
                return Loader.ResolveType(ns + s.Substring(colon + 1), at, Assembly.GetEntryAssembly() ?? typeof(Element).Assembly);
            }
            var cast = type.GetMethod("op_Implicit", new[] { typeof(string) });
            if (cast != null)
                return cast.Invoke(null, new object[] { s });
            throw new XamlParseException("Cannot convert \"" + s + "\" to " + type.Name, at);
        }
    }
}
