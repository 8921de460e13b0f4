/*
 * Abstract base for a store backend that registers a static instance on Awake. IapManager drives
 * it through Init, GetProductsDetails, GetOwnedProducts and Purchase, each reporting through
 * success or failure callbacks. Consume and CleanUp are optional no-ops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class IapProviderInterfaceBase : MonoBehaviour
{
    public static IapProviderInterfaceBase instance;

    public abstract void Init(Action successCallback, Action<string> failureCallback);
    public abstract void GetProductsDetails(string[] productIds,
        Action<List<IapSkuDetails>> successCallback, Action<string> failureCallback);
    public abstract void GetOwnedProducts(Action<List<IapPurchase>> successCallback, Action<string> failureCallback);
    public abstract void Purchase(string productId, Action<IapPurchase> successCallback, Action<string> failureCallback);

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    public virtual void Consume(IapPurchase purchase, Action<string> successCallback, Action<string> failureCallback)
    {
    }

    public virtual void CleanUp()
    {
    }

    /// <summary>
    /// Returning true makes IapManager run its consume loop, which waits up to 20 s per entry for
    /// Consume to call back.
    /// </summary>
    public virtual bool RequiresManualConsume()
    {
        return false;
    }
}
