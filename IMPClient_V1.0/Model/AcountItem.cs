namespace IMPClient.Model
{
    public class AcountItem
    {
        public string acountId { get; set; }
        public string LabelNameEN { get; set; }
        public string LabelNameAR { get; set; }
        public string imageIcon { get; set; }
    }
}
