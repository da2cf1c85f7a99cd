/*
 * Mirrors WelcomeCustomCell for right-to-left text. The label binds to LabelNameAR and comes
 * before a 30 by 30 icon bound to imageIcon. The whole row is pushed to the far end with
 * EndAndExpand. The "labelStyle" resource must exist.
 */
using Xamarin.Forms;


namespace IMPClient.Model
{
    public class WelcomeCustomCellAr : ViewCell
    {
        public WelcomeCustomCellAr()
        {
            var grid = new StackLayout();
            var main2 = new StackLayout();


            var _titleLabel = new Label();
            Image img = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30
            };
            _titleLabel.SetBinding(Label.TextProperty, "LabelNameAR");
            img.SetBinding(Image.SourceProperty, "imageIcon");
            grid.BackgroundColor = Color.FromHex("#ffffff");
            main2.Orientation = StackOrientation.Horizontal;
            _titleLabel.TextColor = Color.FromHex("#000000");

            _titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            // Differs from the English cell, which centers the text vertically.
            _titleLabel.VerticalTextAlignment = TextAlignment.End;
            main2.Padding = new Thickness(0, 12, 0, 12);
            _titleLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            _titleLabel.VerticalOptions = LayoutOptions.Center;
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            main2.HorizontalOptions = LayoutOptions.EndAndExpand;


            // The label goes before the icon, so the icon ends up at the far end of the row.
            main2.Children.Add(_titleLabel);
            main2.Children.Add(img);
            grid.Children.Add(main2);
            View = grid;
        }
    }


}
