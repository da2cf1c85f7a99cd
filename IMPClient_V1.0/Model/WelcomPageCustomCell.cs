/*
 * Builds a white row for left-to-right lists: a 30 by 30 icon bound to imageIcon, followed by a
 * label bound to LabelNameEN. Both bindings resolve against the row's BindingContext. The
 * "labelStyle" resource must exist.
 */
using Xamarin.Forms;


namespace IMPClient.Model
{
    public class WelcomeCustomCell : ViewCell
    {
        public WelcomeCustomCell()
        {
            var grid = new StackLayout();
            var main2 = new StackLayout();

            var _titleLabel = new Label();
            Image img = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30

            };
            _titleLabel.SetBinding(Label.TextProperty, "LabelNameEN");
            img.SetBinding(Image.SourceProperty, "imageIcon");
            grid.BackgroundColor = Color.FromHex("#ffffff");
            main2.Orientation = StackOrientation.Horizontal;
            _titleLabel.TextColor = Color.FromHex("#000000");
            // The font size and alignments set afterward are local values, so they win over this
            // style's setters.
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            _titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            _titleLabel.HorizontalTextAlignment = TextAlignment.Start;
            main2.Padding = new Thickness(0,12,0,12);
            _titleLabel.HorizontalOptions = LayoutOptions.Start;
            _titleLabel.VerticalTextAlignment = TextAlignment.Center;
            _titleLabel.VerticalOptions = LayoutOptions.Center;
            // The icon is added before the label, so it sits at the start of the row.
            main2.Children.Add(img);
            main2.Children.Add(_titleLabel);

            grid.Children.Add(main2);
            View = grid;
        }
    }


}
