namespace IMPClient.Model
{
    public class ExchangeRateModel
    {
        public string CurrencyEN { get; set; }
        public string CurrencyValue1 { get; set; }
        public string CurrencyValue2 { get; set; }
        public string CurrencyValue3 { get; set; }
    }
}
