namespace Zenvitor.ZalveTec.Models
{
    /// <summary>
    /// One plan's price as the subscription page shows it, copied from the price server's answer.
    /// </summary>
    public class PurchaseLocalInfo
    {
        public string CurrencyPrefix { get; set; }

        public string AvgPrice { get; set; }

        public string CurrencySuffix { get; set; }

        public string PriceDetail { get; set; }

        /// <summary>
        /// Discount text of a personal plan, shown beside the yearly toggle.
        /// </summary>
        public string Preferential { get; set; }
    }
}
