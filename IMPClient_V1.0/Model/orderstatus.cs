/*
 * Holds order details as strings, along with two list cells that display one order each. Both
 * cells stack three labels vertically: order number, date and status. The two cells differ only in
 * text alignment, which is Start in the first and End in the Arabic one. The remaining order
 * fields are not shown by either cell. Binding paths are plain strings, so renaming an orderstatus
 * property leaves the matching label blank instead of raising an error.
 */
using Xamarin.Forms;
namespace IMPClient.Model
{
    public class  orderstatus
    {
        public string OrderNo { get; set; }
        public string OrderDis { get; set; }
        public string Date { get; set; }
        public string Ordertype { get; set; }
        public string address { get; set; }
        public string Fromdate { get; set; }
        public string Todate { get; set; }
        public string OrderStatus { get; set; }

    }

    public class orderstatusCustomCell : ViewCell
    {
        public orderstatusCustomCell()
        {



            var grid = new StackLayout();
            var main = new StackLayout();
            var _titleLabel = new Label();
            var _dateLabel = new Label();
          var status = new Label();

            // These paths must match orderstatus property names exactly.
            _titleLabel.SetBinding(Label.TextProperty, "OrderNo");
            _dateLabel.SetBinding(Label.TextProperty, "Date");
         
            status.SetBinding(Label.TextProperty, "OrderStatus");


            main.Orientation = StackOrientation.Horizontal;
            _titleLabel.HorizontalTextAlignment = TextAlignment.Start;
            _dateLabel.HorizontalTextAlignment = TextAlignment.Start;
            status.HorizontalTextAlignment = TextAlignment.Start;

            // The StackLayout is vertical by default, so the labels stack in the order added:
            // number, date, status.
            grid.Children.Add(_titleLabel);
            grid.Children.Add(_dateLabel);
            grid.Children.Add(status);

            
            View = grid;
          
        }
    }
    public class orderstatusCustomCellAr : ViewCell
    {
        public orderstatusCustomCellAr()
        {



            var grid = new StackLayout();
            var main = new StackLayout();
            var _titleLabel = new Label();
            var _dateLabel = new Label();
            var status = new Label();

            _titleLabel.SetBinding(Label.TextProperty, "OrderNo");

      
            _dateLabel.SetBinding(Label.TextProperty, "Date");
          
            status.SetBinding(Label.TextProperty, "OrderStatus");


            main.Orientation = StackOrientation.Horizontal;
            // End alignment places each line's text at the far edge within the label.
            _titleLabel.HorizontalTextAlignment = TextAlignment.End;
            _dateLabel.HorizontalTextAlignment = TextAlignment.End;
            status.HorizontalTextAlignment = TextAlignment.End;
            grid.Children.Add(_titleLabel);
            grid.Children.Add(_dateLabel);
            grid.Children.Add(status);
            View = grid;

        }
    }

}
