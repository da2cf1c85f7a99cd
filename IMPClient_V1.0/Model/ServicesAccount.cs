/*
 * LabelNameAR and imageIcon match the binding paths HomeCustomCellAr uses.
 */
namespace IMPClient.Model
{
    public class ServicesAccountItems
    {
        public string LabelNameEN { set; get; }
        public string MetarNo { set; get; }
        public string LabelNameAR { set; get; }
        public string imageIcon { set; get; }
    }
}
