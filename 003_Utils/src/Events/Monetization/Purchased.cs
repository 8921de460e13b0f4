namespace Events.Monetization
{
    /// <summary>
    /// A purchase has just been finished
    /// </summary>
    public class Purchased : IGameEvent
    {
        /// <summary>
        /// Product id of the completed purchase, stored as given without checks.
        /// </summary>
        public string productId;
        public Purchased(string productId)
        {
            this.productId = productId;
        }
    }
}
