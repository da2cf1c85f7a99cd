using Xamarin.Forms;


namespace IMPClient.Model
{
    public class HomeCustomCell : ViewCell
    {
        public HomeCustomCell()
        {
            var grid = new StackLayout();
            var main = new StackLayout();
            var main2 = new StackLayout();
            var main3 = new StackLayout();
            var _titleLabel = new Label();

            Image img = new Image();

            _titleLabel.SetBinding(Label.TextProperty, "LabelNameEN");
            img.SetBinding(Image.SourceProperty, "imageIcon");
            var im = new Image();
            im.Style = (Style)Application.Current.Resources["listMenuButton"];
            img.Style = (Style)Application.Current.Resources["listMenuButton"];
            if (new IMPClient.Config.ConfigClass().GetKey("IconFlag").Equals("1"))
            {
                im.Source = "forwardmenu.png";
            }
            else
            {
                im.Source = "forw.png";
            }
            im.HorizontalOptions = LayoutOptions.End;
            grid.BackgroundColor = Color.FromHex("#ffffff");
            main.Orientation = StackOrientation.Horizontal;
            main2.Orientation = StackOrientation.Horizontal;
            main3.Orientation = StackOrientation.Horizontal;
            _titleLabel.TextColor = Color.FromHex("#000000");

            _titleLabel.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
            _titleLabel.FontAttributes = FontAttributes.Italic;
            _titleLabel.VerticalTextAlignment = TextAlignment.Center;
            _titleLabel.VerticalOptions = LayoutOptions.Center;
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];

            main2.HorizontalOptions = LayoutOptions.EndAndExpand;


            main2.Children.Add(im);

            main.Children.Add(img);
            main.Children.Add(_titleLabel);
            main3.Children.Add(main);
            main3.Children.Add(main2);
            grid.Padding = new Thickness(5, 15, 5, 15);
            grid.Children.Add(main3);
            View = grid;
        }
    }

}
