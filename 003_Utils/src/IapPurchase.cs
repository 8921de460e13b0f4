/*
 * Pairs a store product ID with an opaque store object passed to Consume.
 */
using System.Security;

public class IapPurchase
{
    public string storeProductId;
    public object data;
    
    public IapPurchase(string storeProductId, object data)
    {
        this.storeProductId = storeProductId;
        this.data = data;
    }
}
