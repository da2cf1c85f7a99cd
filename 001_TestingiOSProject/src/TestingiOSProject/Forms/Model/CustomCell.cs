using Xamarin.Forms;

namespace IMPClient.Model
{
    public class CustomCell : ViewCell
    {
        public CustomCell()
        {
            var grid = new StackLayout();
            var _titleLabel = new Label();

            _titleLabel.SetBinding(Label.TextProperty, "Responce");
            _titleLabel.TextColor = Color.FromHex("#000000");
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            _titleLabel.HorizontalTextAlignment = TextAlignment.Start;
            _titleLabel.HorizontalOptions = LayoutOptions.Start;
            grid.Padding = new Thickness(10, 5, 10, 5);
            grid.Children.Add(_titleLabel);
            View = grid;
        }
    }

    public class CustomCellAR : ViewCell
    {
        public CustomCellAR()
        {
            var grid = new StackLayout();
            var _titleLabel = new Label();

            _titleLabel.SetBinding(Label.TextProperty, "Responce");
            _titleLabel.TextColor = Color.FromHex("#000000");
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            _titleLabel.HorizontalTextAlignment = TextAlignment.End;
            _titleLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            grid.Padding = new Thickness(10, 5, 10, 5);
            grid.Children.Add(_titleLabel);
            View = grid;
        }
    }
}
