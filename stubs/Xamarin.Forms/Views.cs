// Stand-in for Xamarin.Forms (views): visual elements, layouts, controls, gestures, toolbar items, ListView and cells, WebView.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class VisualElement : Element
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create("IsVisible", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty IsEnabledProperty = BindableProperty.Create("IsEnabled", typeof(bool), typeof(VisualElement), true);
        public static readonly BindableProperty BackgroundColorProperty = BindableProperty.Create("BackgroundColor", typeof(Color), typeof(VisualElement), Color.Default);
        public static readonly BindableProperty WidthRequestProperty = BindableProperty.Create("WidthRequest", typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty HeightRequestProperty = BindableProperty.Create("HeightRequest", typeof(double), typeof(VisualElement), -1.0);
        public static readonly BindableProperty ScaleProperty = BindableProperty.Create("Scale", typeof(double), typeof(VisualElement), 1.0);

        public bool IsVisible { get => (bool)GetValue(IsVisibleProperty); set => SetValue(IsVisibleProperty, value); }
        public bool IsEnabled { get => (bool)GetValue(IsEnabledProperty); set => SetValue(IsEnabledProperty, value); }
        public Color BackgroundColor { get => (Color)GetValue(BackgroundColorProperty); set => SetValue(BackgroundColorProperty, value); }
        public double WidthRequest { get => (double)GetValue(WidthRequestProperty); set => SetValue(WidthRequestProperty, value); }
        public double HeightRequest { get => (double)GetValue(HeightRequestProperty); set => SetValue(HeightRequestProperty, value); }
        public double MinimumHeightRequest { get; set; } = -1.0;
        public double Scale { get => (double)GetValue(ScaleProperty); set => SetValue(ScaleProperty, value); }

        Style style;
        public Style Style { get { return style; } set { style = value; if (value != null) value.Apply(this); } }

        public INavigation Navigation => new NavigationProxy(this);

        /// <summary>
        /// Always returns true without moving focus; in Xamarin.Forms the result tells whether
        /// focus was actually taken.
        /// </summary>
        public bool Focus() { return true; }

        // No animation: the final value is set at once
        public Task<bool> ScaleTo(double scale, uint length = 250, Easing easing = null)
        {
            Scale = scale;
            return Task.FromResult(true);
        }
    }

    public class View : VisualElement
    {
        public static readonly BindableProperty HorizontalOptionsProperty = BindableProperty.Create("HorizontalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty VerticalOptionsProperty = BindableProperty.Create("VerticalOptions", typeof(LayoutOptions), typeof(View), LayoutOptions.Fill);
        public static readonly BindableProperty MarginProperty = BindableProperty.Create("Margin", typeof(Thickness), typeof(View));

        public LayoutOptions HorizontalOptions { get => (LayoutOptions)GetValue(HorizontalOptionsProperty); set => SetValue(HorizontalOptionsProperty, value); }
        public LayoutOptions VerticalOptions { get => (LayoutOptions)GetValue(VerticalOptionsProperty); set => SetValue(VerticalOptionsProperty, value); }
        public Thickness Margin { get => (Thickness)GetValue(MarginProperty); set => SetValue(MarginProperty, value); }
        public IList<IGestureRecognizer> GestureRecognizers { get; } = new List<IGestureRecognizer>();
    }

    public interface IGestureRecognizer { }

    public class GestureRecognizer : Element, IGestureRecognizer { }

    public class TapGestureRecognizer : GestureRecognizer
    {
        public event EventHandler Tapped;

        // The handlers get the view the recognizer is attached to as sender
        public void SendTapped(View sender) { if (Tapped != null) Tapped(sender, EventArgs.Empty); }
    }

    public class MenuItem : Element
    {
        public string Text { get; set; }
        public event EventHandler Clicked;
        public void Activate() { if (Clicked != null) Clicked(this, EventArgs.Empty); }
    }

    /// <summary>
    /// No Secondary member here, unlike Xamarin.Forms.
    /// </summary>
    public enum ToolbarItemOrder { Default, Primary }

    public class ToolbarItem : MenuItem
    {
        public ToolbarItemOrder Order { get; set; }
        public ImageSource Icon { get; set; }
    }

    public abstract class Layout : View
    {
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create("Padding", typeof(Thickness), typeof(Layout));
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
    }

    [ContentProperty("Children")]
    public abstract class Layout<T> : Layout where T : View
    {
        protected Layout() { Children = new ElementCollection<T>(this); }
        public IList<T> Children { get; protected set; }
        public override IReadOnlyList<Element> LogicalChildren => Children.ToList<Element>();
    }

    public enum StackOrientation { Vertical, Horizontal }

    public class StackLayout : Layout<View>
    {
        public StackOrientation Orientation { get; set; }
        public double Spacing { get; set; } = 6;
    }

    public class AbsoluteLayout : Layout<View> { }

    public class RelativeLayout : Layout<View> { }

    public enum GridUnitType { Absolute, Star, Auto }

    public struct GridLength
    {
        public static readonly GridLength Auto = new GridLength(1, GridUnitType.Auto);
        public static readonly GridLength Star = new GridLength(1, GridUnitType.Star);
        public GridLength(double value) : this(value, GridUnitType.Absolute) { }
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value { get; private set; }
        public GridUnitType GridUnitType { get; private set; }
        public static implicit operator GridLength(double value) { return new GridLength(value); }
    }

    public class RowDefinition { public GridLength Height { get; set; } = GridLength.Star; }
    public class ColumnDefinition { public GridLength Width { get; set; } = GridLength.Star; }
    public class RowDefinitionCollection : List<RowDefinition> { }
    public class ColumnDefinitionCollection : List<ColumnDefinition> { }

    public class Grid : Layout<View>
    {
        public static readonly BindableProperty RowProperty = BindableProperty.CreateAttached("Row", typeof(int), typeof(Grid));
        public static readonly BindableProperty ColumnProperty = BindableProperty.CreateAttached("Column", typeof(int), typeof(Grid));

        public static void SetRow(BindableObject view, int value) { view.SetValue(RowProperty, value); }
        public static void SetColumn(BindableObject view, int value) { view.SetValue(ColumnProperty, value); }

        public class GridChildren : ElementCollection<View>
        {
            public GridChildren(Element owner) : base(owner) { }
            public void Add(View view, int left, int top) { SetColumn(view, left); SetRow(view, top); Add(view); }
        }

        public Grid() { base.Children = new GridChildren(this); }
        public new GridChildren Children => (GridChildren)base.Children;
        public RowDefinitionCollection RowDefinitions { get; set; } = new RowDefinitionCollection();
        public ColumnDefinitionCollection ColumnDefinitions { get; set; } = new ColumnDefinitionCollection();
        public double RowSpacing { get; set; } = 6;
        public double ColumnSpacing { get; set; } = 6;
    }

    [ContentProperty("Content")]
    public class ScrollView : Layout
    {
        View content;
        public View Content { get { return content; } set { Adopt(content, value); content = value; } }
        public override IReadOnlyList<Element> LogicalChildren => One(content);
    }

    public enum TextAlignment { Start, Center, End }

    [Flags]
    public enum FontAttributes { None = 0, Italic = 2 }

    public class Label : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Label));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Label), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Label), 14.0);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create("FontAttributes", typeof(FontAttributes), typeof(Label));
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create("FontFamily", typeof(string), typeof(Label));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Label));
        public static readonly BindableProperty VerticalTextAlignmentProperty = BindableProperty.Create("VerticalTextAlignment", typeof(TextAlignment), typeof(Label));

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public FontAttributes FontAttributes { get => (FontAttributes)GetValue(FontAttributesProperty); set => SetValue(FontAttributesProperty, value); }
        public string FontFamily { get => (string)GetValue(FontFamilyProperty); set => SetValue(FontFamilyProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
        public TextAlignment VerticalTextAlignment { get => (TextAlignment)GetValue(VerticalTextAlignmentProperty); set => SetValue(VerticalTextAlignmentProperty, value); }
    }

    public class Button : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(Button));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(Button), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(Button), 14.0);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }

        public event EventHandler Clicked;
        public void SendClicked() { if (Clicked != null) Clicked(this, EventArgs.Empty); }
    }

    /// <summary>
    /// Only Default and Numeric exist here, out of the keyboards Xamarin.Forms offers.
    /// </summary>
    public class Keyboard
    {
        Keyboard() { }
        public static Keyboard Default { get; } = new Keyboard();
        public static Keyboard Numeric { get; } = new Keyboard();
    }

    public class InputView : View
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create("Text", typeof(string), typeof(InputView));
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create("Placeholder", typeof(string), typeof(InputView));
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create("TextColor", typeof(Color), typeof(InputView), Color.Default);
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create("FontSize", typeof(double), typeof(InputView), 14.0);
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create("Keyboard", typeof(Keyboard), typeof(InputView), Keyboard.Default);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
        public string Placeholder { get => (string)GetValue(PlaceholderProperty); set => SetValue(PlaceholderProperty, value); }
        public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
        public double FontSize { get => (double)GetValue(FontSizeProperty); set => SetValue(FontSizeProperty, value); }
        public Keyboard Keyboard { get => (Keyboard)GetValue(KeyboardProperty); set => SetValue(KeyboardProperty, value); }
    }

    public class Entry : InputView
    {
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create("IsPassword", typeof(bool), typeof(Entry));
        public static readonly BindableProperty HorizontalTextAlignmentProperty = BindableProperty.Create("HorizontalTextAlignment", typeof(TextAlignment), typeof(Entry));

        public bool IsPassword { get => (bool)GetValue(IsPasswordProperty); set => SetValue(IsPasswordProperty, value); }
        public TextAlignment HorizontalTextAlignment { get => (TextAlignment)GetValue(HorizontalTextAlignmentProperty); set => SetValue(HorizontalTextAlignmentProperty, value); }
    }

    public class Picker : View
    {
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(Picker), -1);

        public IList<string> Items { get; } = new List<string>();
        public int SelectedIndex { get => (int)GetValue(SelectedIndexProperty); set => SetValue(SelectedIndexProperty, value); }
    }

    /// <summary>
    /// Carries only the new date, where Xamarin.Forms also gives the old one.
    /// </summary>
    public class DateChangedEventArgs : EventArgs
    {
        public DateChangedEventArgs(DateTime newDate) { NewDate = newDate; }
        public DateTime NewDate { get; private set; }
    }

    public class DatePicker : View
    {
        public static readonly BindableProperty DateProperty = BindableProperty.Create("Date", typeof(DateTime), typeof(DatePicker), DateTime.Today,
            (b, o, n) => { var p = (DatePicker)b; if (p.DateSelected != null) p.DateSelected(p, new DateChangedEventArgs((DateTime)n)); });

        public DateTime Date { get => (DateTime)GetValue(DateProperty); set => SetValue(DateProperty, value); }
        public event EventHandler<DateChangedEventArgs> DateSelected;
    }

    /// <summary>
    /// Carries no Value, unlike Xamarin.Forms, so handlers read IsToggled from the sender.
    /// </summary>
    public class ToggledEventArgs : EventArgs { }

    public class Switch : View
    {
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create("IsToggled", typeof(bool), typeof(Switch), false,
            (b, o, n) => { var s = (Switch)b; if (s.Toggled != null) s.Toggled(s, new ToggledEventArgs()); });

        public bool IsToggled { get => (bool)GetValue(IsToggledProperty); set => SetValue(IsToggledProperty, value); }
        public Color OnColor { get; set; } = Color.Default;
        public event EventHandler<ToggledEventArgs> Toggled;
    }

    public class ActivityIndicator : View
    {
        public bool IsRunning { get; set; }
    }

    public class BoxView : View { }

    /// <summary>
    /// No Fill member here, unlike Xamarin.Forms.
    /// </summary>
    public enum Aspect { AspectFit, AspectFill }

    public class Image : View
    {
        public static readonly BindableProperty SourceProperty = BindableProperty.Create("Source", typeof(ImageSource), typeof(Image));

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get; set; }
    }

    public class DataTemplate
    {
        readonly Func<object> create;
        public DataTemplate(Type type) { create = () => Activator.CreateInstance(type); }
        public DataTemplate(Func<object> loadTemplate) { create = loadTemplate; }
        public object CreateContent() { return create(); }
    }

    public class Cell : Element
    {
        public bool IsGroupHeader { get; internal set; }
    }

    public class ViewCell : Cell
    {
        View view;
        public View View { get { return view; } set { Adopt(view, value); view = value; } }
        public override IReadOnlyList<Element> LogicalChildren => One(view);
    }

    public enum SeparatorVisibility { Default, None }

    public class SelectedItemChangedEventArgs : EventArgs
    {
        public SelectedItemChangedEventArgs(object selectedItem) { SelectedItem = selectedItem; }
        public object SelectedItem { get; private set; }
    }

    /// <summary>
    /// Empty here, where Xamarin.Forms gives the tapped item and its group.
    /// </summary>
    public class ItemTappedEventArgs : EventArgs { }

    public class ListView : View
    {
        IEnumerable itemsSource;
        DataTemplate itemTemplate, groupHeaderTemplate;
        bool grouping;
        object selectedItem;
        List<Cell> cells = new List<Cell>();

        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)itemsSource).CollectionChanged -= OnCollectionChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged)
                    ((INotifyCollectionChanged)value).CollectionChanged += OnCollectionChanged;
                MakeCells();
            }
        }

        public DataTemplate ItemTemplate { get { return itemTemplate; } set { itemTemplate = value; MakeCells(); } }
        public DataTemplate GroupHeaderTemplate { get { return groupHeaderTemplate; } set { groupHeaderTemplate = value; MakeCells(); } }
        public bool IsGroupingEnabled { get { return grouping; } set { grouping = value; MakeCells(); } }
        public bool HasUnevenRows { get; set; }
        public bool IsPullToRefreshEnabled { get; set; }
        public SeparatorVisibility SeparatorVisibility { get; set; }

        public IReadOnlyList<Cell> TemplatedItems => cells;
        public override IReadOnlyList<Element> LogicalChildren => cells.ToList<Element>();

        public event EventHandler<SelectedItemChangedEventArgs> ItemSelected;
        public event EventHandler<ItemTappedEventArgs> ItemTapped;

        public object SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (Equals(selectedItem, value))
                    return;
                selectedItem = value;
                if (ItemSelected != null)
                    ItemSelected(this, new SelectedItemChangedEventArgs(value));
                // A tap is imitated only by setting a different, non-null item. In Xamarin.Forms
                // ItemTapped comes from the user's tap, also on the item already selected, and
                // setting SelectedItem in code does not raise it.
                if (value != null && ItemTapped != null)
                    ItemTapped(this, new ItemTappedEventArgs());
            }
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) { MakeCells(); }

        Cell MakeCell(DataTemplate template, object context, bool header)
        {
            // With no template each item shows as a Label holding its ToString(), where
            // Xamarin.Forms makes a TextCell.
            var cell = template == null ? new ViewCell { View = new Label { Text = context == null ? null : context.ToString() } } : (Cell)template.CreateContent();
            cell.IsGroupHeader = header;
            cell.Parent = this;
            cell.BindingContext = context;
            return cell;
        }

        /// <summary>
        /// Any change rebuilds every cell, so cells taken earlier from TemplatedItems are no longer
        /// the ones listed.
        /// </summary>
        void MakeCells()
        {
            var made = new List<Cell>();
            if (itemsSource != null)
                foreach (var entry in itemsSource)
                {
                    if (!grouping)
                    {
                        made.Add(MakeCell(itemTemplate, entry, false));
                        continue;
                    }
                    made.Add(MakeCell(groupHeaderTemplate, entry, true));
                    if (entry is IEnumerable)
                        foreach (var item in (IEnumerable)entry)
                            made.Add(MakeCell(itemTemplate, item, false));
                }
            cells = made;
        }
    }

    public abstract class WebViewSource { public static implicit operator WebViewSource(string url) { return new UrlWebViewSource { Url = url }; } }
    public class UrlWebViewSource : WebViewSource { public string Url { get; set; } }

    /// <summary>
    /// Neither carries the URL or a result, and Navigating cannot be cancelled, unlike
    /// Xamarin.Forms.
    /// </summary>
    public class WebNavigatingEventArgs : EventArgs { }
    public class WebNavigatedEventArgs : EventArgs { }

    public class WebView : View
    {
        static readonly HttpClient http = new HttpClient();
        WebViewSource source;

        public string PageText { get; private set; }
        public event EventHandler<WebNavigatingEventArgs> Navigating;
        public event EventHandler<WebNavigatedEventArgs> Navigated;

        public void SendNavigating(WebNavigatingEventArgs args) { if (Navigating != null) Navigating(this, args); }
        public void SendNavigated(WebNavigatedEventArgs args) { if (Navigated != null) Navigated(this, args); }

        public WebViewSource Source
        {
            get { return source; }
            set
            {
                source = value;
                if (value is UrlWebViewSource)
                {
                    // the load is the main thread's outstanding work until its page is shown, as an async handler's is
                    var main = SynchronizationContext.Current;
                    main?.OperationStarted();
                    Task.Run(() => Load((UrlWebViewSource)value)).ContinueWith(_ => main?.OperationCompleted());
                }
            }
        }

        // Fetches the page in the background; the events are raised on the main thread
        async Task Load(UrlWebViewSource page)
        {
            var go = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(() => { SendNavigating(new WebNavigatingEventArgs()); go.TrySetResult(true); });
            await go.Task;
            string text;
            try { text = await http.GetStringAsync(page.Url); }
            catch (Exception ex) { text = ex.Message; }
            Device.BeginInvokeOnMainThread(() =>
            {
                if (source != page)
                    return;
                PageText = text;
                SendNavigated(new WebNavigatedEventArgs());
            });
        }
    }
}
