using Xamarin.Forms;

namespace IMPClient.Model
{
    public class CustomCell : ViewCell
    {
        public CustomCell() : this(TextAlignment.Start, LayoutOptions.Start)
        {
        }

        protected CustomCell(TextAlignment alignment, LayoutOptions options)
        {
            var grid = new StackLayout();
            var _titleLabel = new Label();

            _titleLabel.SetBinding(Label.TextProperty, "Responce");
            _titleLabel.TextColor = Color.FromHex("#000000");
            _titleLabel.Style = (Style)Application.Current.Resources["labelStyle"];
            _titleLabel.HorizontalTextAlignment = alignment;
            _titleLabel.HorizontalOptions = options;
            grid.Padding = new Thickness(10, 5, 10, 5);
            grid.Children.Add(_titleLabel);
            View = grid;
        }
    }

    public class CustomCellAR : CustomCell
    {
        public CustomCellAR() : base(TextAlignment.End, LayoutOptions.EndAndExpand)
        {
        }
    }
}
