namespace Events.Monetization
{
    /// <summary>
    /// A purchase has just been restored
    /// </summary>
    public class PurchaseRestored : IGameEvent
    {
        /// <summary>
        /// Product id of the restored purchase, stored as given without checks.
        /// </summary>
        public string productId;
        public PurchaseRestored(string productId)
        {
            this.productId = productId;
        }
    }
}
