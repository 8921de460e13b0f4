/// <summary>
/// A store product's details, as the store reports them.
/// </summary>
public class IapSkuDetails
{
    public string productId;
    public string price;

    public IapSkuDetails(string productId, string price)
    {
        this.productId = productId;
        this.price = price;
    }
}
