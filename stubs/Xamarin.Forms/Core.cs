// Stand-in for Xamarin.Forms (core): bindable objects, element tree, styles, application, pages, navigation, alerts, MessagingCenter, DependencyService, Device.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public sealed class BindableProperty
    {
        public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object oldValue, object newValue);

        public Type ReturnType { get; private set; }
        public object DefaultValue { get; private set; }
        internal BindingPropertyChangedDelegate Changed;

        public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingPropertyChangedDelegate propertyChanged = null)
        {
            if (defaultValue == null && returnType.IsValueType)
                defaultValue = Activator.CreateInstance(returnType);
            return new BindableProperty { ReturnType = returnType, DefaultValue = defaultValue, Changed = propertyChanged };
        }

        public static BindableProperty CreateAttached(string propertyName, Type returnType, Type declaringType, object defaultValue = null, BindingPropertyChangedDelegate propertyChanged = null)
        {
            return Create(propertyName, returnType, declaringType, defaultValue, propertyChanged);
        }
    }

    public class Binding
    {
        public Binding(string path) { Path = path; }
        public string Path { get; set; }
    }

    public abstract class BindableObject
    {
        readonly Dictionary<BindableProperty, object> values = new Dictionary<BindableProperty, object>();
        readonly Dictionary<BindableProperty, Binding> bindings = new Dictionary<BindableProperty, Binding>();
        object bindingContext;
        internal bool ownContext;

        public object GetValue(BindableProperty property)
        {
            object value;
            return values.TryGetValue(property, out value) ? value : property.DefaultValue;
        }

        public void SetValue(BindableProperty property, object value)
        {
            value = Xaml.Converter.To(value, property.ReturnType);
            var old = GetValue(property);
            values[property] = value;
            if (Equals(old, value))
                return;
            if (property.Changed != null)
                property.Changed(this, old, value);
        }

        public object BindingContext
        {
            get { return bindingContext; }
            set { ownContext = value != null; ApplyContext(value); }
        }

        internal void ApplyContext(object context)
        {
            bindingContext = context;
            foreach (var pair in bindings.ToList())
                ApplyBinding(pair.Key, pair.Value);
            OnBindingContextChanged();
        }

        protected virtual void OnBindingContextChanged() { }

        public void SetBinding(BindableProperty targetProperty, string path)
        {
            var binding = new Binding(path);
            bindings[targetProperty] = binding;
            ApplyBinding(targetProperty, binding);
        }

        void ApplyBinding(BindableProperty property, Binding binding)
        {
            object value = bindingContext;
            if (value == null)
                return;
            foreach (var part in (binding.Path ?? ".").Split('.'))
            {
                if (part.Length == 0 || value == null)
                    continue;
                var info = value.GetType().GetProperty(part);
                value = info == null ? null : info.GetValue(value);
            }
            SetValue(property, value);
        }
    }

    public class Element : BindableObject
    {
        static readonly Element[] none = new Element[0];
        internal Dictionary<string, object> NameScope;
        Element parent;

        public string StyleId { get; set; }
        public string AutomationId { get; set; }

        public Element Parent
        {
            get { return parent; }
            set
            {
                parent = value;
                if (value != null && !ownContext && (value.BindingContext != null || BindingContext != null))
                    ApplyContext(value.BindingContext);
            }
        }

        public virtual IReadOnlyList<Element> LogicalChildren => none;

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            foreach (var child in LogicalChildren)
                if (!child.ownContext)
                    child.ApplyContext(BindingContext);
        }

        public object FindByName(string name)
        {
            for (var e = this; e != null; e = e.Parent)
                if (e.NameScope != null)
                {
                    object found;
                    return e.NameScope.TryGetValue(name, out found) ? found : null;
                }
            return null;
        }

        public T FindByName<T>(string name) where T : class
        {
            return FindByName(name) as T;
        }

        internal static IReadOnlyList<Element> One(Element e) { return e == null ? none : new[] { e }; }

        internal void Adopt(Element old, Element child)
        {
            if (old != null && old.Parent == this)
                old.Parent = null;
            if (child != null)
                child.Parent = this;
        }
    }

    // A list whose items become children of the owner
    public class ElementCollection<T> : Collection<T> where T : Element
    {
        readonly Element owner;
        public ElementCollection(Element owner) { this.owner = owner; }
        protected override void InsertItem(int index, T item) { base.InsertItem(index, item); item.Parent = owner; }
        protected override void SetItem(int index, T item) { this[index].Parent = null; base.SetItem(index, item); item.Parent = owner; }
        protected override void RemoveItem(int index) { this[index].Parent = null; base.RemoveItem(index); }
        protected override void ClearItems() { foreach (var item in this) item.Parent = null; base.ClearItems(); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class Setter
    {
        public BindableProperty Property { get; set; }
        public object Value { get; set; }
    }

    [ContentProperty("Setters")]
    public class Style
    {
        public Style(Type targetType) { TargetType = targetType; }
        public Type TargetType { get; private set; }
        public IList<Setter> Setters { get; } = new List<Setter>();

        internal void Apply(BindableObject target)
        {
            foreach (var setter in Setters)
                target.SetValue(setter.Property, setter.Value);
        }
    }

    public class ResourceDictionary
    {
        readonly Dictionary<string, object> items = new Dictionary<string, object>();
        public object this[string key] { get => items[key]; set => items[key] = value; }
        public void Add(string key, object value) { items.Add(key, value); }
    }

    public class Application : Element
    {
        Page mainPage;
        internal readonly List<Page> ModalPages = new List<Page>();

        public Application() { Current = this; }

        public static Application Current { get; set; }
        public ResourceDictionary Resources { get; set; } = new ResourceDictionary();

        // Setting the main page starts afresh, as Android does: the modal stack is dropped
        public Page MainPage
        {
            get { return mainPage; }
            set
            {
                ModalPages.Clear();
                mainPage = value;
                if (value == null)
                    return;
                value.Parent = this;
                value.SendAppearing();
            }
        }

        protected virtual void OnStart() { }

        // Called by the platform once the application is loaded
        public void SendStart() { OnStart(); }
    }

    public interface INavigation
    {
        IReadOnlyList<Page> ModalStack { get; }
        Task PushModalAsync(Page page);
        Task<Page> PopModalAsync();
        Task PushAsync(Page page);
    }

    class NavigationProxy : INavigation
    {
        readonly Element owner;
        public NavigationProxy(Element owner) { this.owner = owner; }

        static List<Page> Modals
        {
            get
            {
                if (Application.Current == null)
                    throw new InvalidOperationException("No Application.Current for modal navigation.");
                return Application.Current.ModalPages;
            }
        }

        NavigationPage Enclosing()
        {
            for (var e = owner; e != null; e = e.Parent)
                if (e is NavigationPage)
                    return (NavigationPage)e;
            return null;
        }

        public IReadOnlyList<Page> ModalStack => Modals.ToList();

        public Task PushModalAsync(Page page)
        {
            Modals.Add(page);
            page.Parent = Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync()
        {
            var modals = Modals;
            if (modals.Count == 0)
                throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
            var page = modals[modals.Count - 1];
            modals.RemoveAt(modals.Count - 1);
            page.SendDisappearing();
            var top = modals.Count > 0 ? modals[modals.Count - 1] : Application.Current.MainPage;
            if (top != null)
                top.SendAppearing();
            return Task.FromResult(page);
        }

        public Task PushAsync(Page page)
        {
            var nav = Enclosing();
            if (nav == null)
                throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");
            nav.Push(page);
            return Task.CompletedTask;
        }
    }

    public class AlertArguments
    {
        public AlertArguments(string title, string message, string accept, string cancel)
        {
            Title = title; Message = message; Accept = accept; Cancel = cancel;
            Result = new TaskCompletionSource<bool>();
        }
        public string Title { get; private set; }
        public string Message { get; private set; }
        public string Accept { get; private set; }
        public string Cancel { get; private set; }
        public TaskCompletionSource<bool> Result { get; private set; }
        public void SetResult(bool result) { Result.TrySetResult(result); }
    }

    public class Page : VisualElement
    {
        public const string AlertSignalName = "Xamarin.SendAlert";


        public string Title { get; set; }
        public Thickness Padding { get; set; }
        public string BackgroundImage { get; set; }
        public ImageSource IconImageSource { get; set; }
        public IList<ToolbarItem> ToolbarItems { get; private set; }

        public Page() { ToolbarItems = new ElementCollection<ToolbarItem>(this); }

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() { return false; }

        public void SendAppearing() { OnAppearing(); }
        public void SendDisappearing() { OnDisappearing(); }
        public bool SendBackButtonPressed() { return OnBackButtonPressed(); }

        public Task DisplayAlert(string title, string message, string cancel)
        {
            return DisplayAlert(title, message, null, cancel);
        }

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
        {
            var args = new AlertArguments(title, message, accept, cancel);
            MessagingCenter.Send<Page, AlertArguments>(this, AlertSignalName, args);
            return args.Result.Task;
        }
    }

    [ContentProperty("Content")]
    public class ContentPage : Page
    {
        View content;
        public View Content { get { return content; } set { Adopt(content, value); content = value; } }
        public override IReadOnlyList<Element> LogicalChildren => One(content);
    }

    public class NavigationPage : Page
    {
        internal readonly List<Page> Stack = new List<Page>();

        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static void SetHasNavigationBar(BindableObject page, bool value) { page.SetValue(HasNavigationBarProperty, value); }

        public NavigationPage() { }
        public NavigationPage(Page root) { Stack.Add(root); root.Parent = this; }

        public Page CurrentPage => Stack.LastOrDefault();

        internal void Push(Page page)
        {
            if (CurrentPage != null)
                CurrentPage.SendDisappearing();
            Stack.Add(page);
            page.Parent = this;
            page.SendAppearing();
        }

        internal Page Pop()
        {
            if (Stack.Count < 2)
                return null;
            var page = CurrentPage;
            Stack.Remove(page);
            page.SendDisappearing();
            CurrentPage.SendAppearing();
            return page;
        }

        protected override void OnAppearing() { if (CurrentPage != null) CurrentPage.SendAppearing(); }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed())
                return true;
            return Pop() != null;
        }
    }

    public class MasterDetailPage : Page
    {
        Page master, detail;
        public Page Master { get { return master; } set { Adopt(master, value); master = value; } }
        public Page Detail { get { return detail; } set { Adopt(detail, value); detail = value; } }
        public bool IsPresented { get; set; }

        protected override void OnAppearing() { if (detail != null) detail.SendAppearing(); }

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            return detail != null && detail.SendBackButtonPressed();
        }
    }

    public static class MessagingCenter
    {
        class Subscription
        {
            public object Subscriber, Source;
            public string Message;
            public Type SenderType, ArgsType;
            public Action<object, object> Callback;
        }

        static readonly List<Subscription> subscriptions = new List<Subscription>();

        static void Add(object subscriber, string message, Type sender, Type args, object source, Action<object, object> callback)
        {
            lock (subscriptions)
                subscriptions.Add(new Subscription { Subscriber = subscriber, Message = message, SenderType = sender, ArgsType = args, Source = source, Callback = callback });
        }

        static void Remove(object subscriber, string message, Type sender, Type args)
        {
            lock (subscriptions)
                subscriptions.RemoveAll(s => s.Subscriber == subscriber && s.Message == message && s.SenderType == sender && s.ArgsType == args);
        }

        static void Raise(object sender, string message, Type senderType, Type argsType, object args)
        {
            List<Subscription> found;
            lock (subscriptions)
                found = subscriptions.Where(s => s.Message == message && s.SenderType == senderType && s.ArgsType == argsType && (s.Source == null || s.Source == sender)).ToList();
            foreach (var s in found)
                s.Callback(sender, args);
        }

        public static void Subscribe<TSender>(object subscriber, string message, Action<TSender> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), null, source, (s, a) => callback((TSender)s));
        }

        public static void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null) where TSender : class
        {
            Add(subscriber, message, typeof(TSender), typeof(TArgs), source, (s, a) => callback((TSender)s, (TArgs)a));
        }

        public static void Send<TSender>(TSender sender, string message) where TSender : class
        {
            Raise(sender, message, typeof(TSender), null, null);
        }

        public static void Send<TSender, TArgs>(TSender sender, string message, TArgs args) where TSender : class
        {
            Raise(sender, message, typeof(TSender), typeof(TArgs), args);
        }

        public static void Unsubscribe<TSender, TArgs>(object subscriber, string message) where TSender : class
        {
            Remove(subscriber, message, typeof(TSender), typeof(TArgs));
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class DependencyAttribute : Attribute
    {
        public DependencyAttribute(Type implementor) { Implementor = implementor; }
        public Type Implementor { get; private set; }
    }

    public static class DependencyService
    {
        static readonly List<Type> registered = new List<Type>();
        static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T { lock (registered) registered.Add(typeof(TImpl)); }

        public static T Get<T>() where T : class
        {
            lock (registered)
            {
                var type = registered.LastOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null)
                    type = AppDomain.CurrentDomain.GetAssemblies()
                        .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>())
                        .Select(d => d.Implementor)
                        .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (type == null)
                    return null;
                object instance;
                if (!instances.TryGetValue(type, out instance))
                    instances[type] = instance = Activator.CreateInstance(type, true);
                return (T)instance;
            }
        }
    }

    public interface IPlatformServices
    {
        string RuntimePlatform { get; }
        void BeginInvokeOnMainThread(Action action);
        void StartTimer(TimeSpan interval, Func<bool> callback);
        void OpenUriAction(Uri uri);
    }

    public enum NamedSize { Medium }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";

        public static IPlatformServices PlatformServices { get; set; }

        public static string RuntimePlatform => PlatformServices == null ? Android : PlatformServices.RuntimePlatform;

        public static void BeginInvokeOnMainThread(Action action)
        {
            if (PlatformServices == null)
                action();
            else
                PlatformServices.BeginInvokeOnMainThread(action);
        }

        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            if (PlatformServices != null)
                PlatformServices.StartTimer(interval, callback);
        }

        public static void OpenUri(Uri uri)
        {
            if (PlatformServices != null)
                PlatformServices.OpenUriAction(uri);
        }

        // Android's Medium, the only named size the app asks for
        public static double GetNamedSize(NamedSize size, Type targetElementType) { return 17; }
    }
}
