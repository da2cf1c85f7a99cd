using Xamarin.Forms;

namespace IMPClient.Model
{
    public class ReceponseCustomCell : ViewCell
    {
        public ReceponseCustomCell() : this(false)
        {
        }

        // Arabic: the text on the right, before its icon
        protected ReceponseCustomCell(bool rightToLeft)
        {
            var grid = new StackLayout();
            var main2 = new StackLayout();
            var _titleLabel = new Label();
            Image img = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30
            };
            _titleLabel.SetBinding(Label.TextProperty, "Responce");
            img.SetBinding(Image.SourceProperty, "IconIamge");
            grid.BackgroundColor = Color.FromHex("#ffffff");
            main2.Orientation = StackOrientation.Horizontal;
            _titleLabel.TextColor = Color.FromHex("#000000");
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            _titleLabel.HorizontalTextAlignment = rightToLeft ? TextAlignment.End : TextAlignment.Start;
            _titleLabel.VerticalOptions = LayoutOptions.Center;
            main2.Padding = new Thickness(0, 12, 0, 12);
            if (rightToLeft)
            {
                main2.HorizontalOptions = LayoutOptions.EndAndExpand;
                main2.Children.Add(_titleLabel);
                main2.Children.Add(img);
            }
            else
            {
                main2.Children.Add(img);
                main2.Children.Add(_titleLabel);
            }
            grid.Children.Add(main2);
            View = grid;
        }
    }

    public class ReceponseCustomCellAR : ReceponseCustomCell
    {
        public ReceponseCustomCellAR() : base(true)
        {
        }
    }
}
