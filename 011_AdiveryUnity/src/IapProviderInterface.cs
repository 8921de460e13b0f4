/*
 * Completes every in-app purchase flow without a store: Init reports success at once, Purchase
 * waits one second of real time and then reports a purchase of the requested ID, and the
 * owned-product and detail queries return null lists. None of the failure callbacks is ever
 * called.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class IapProviderInterface : IapProviderInterfaceBase {
    public override void Init(Action successCallback, Action<string> failureCallback) {
        successCallback();
    }

    public override void Purchase(string productId, Action<IapPurchase> successCallback, Action<string> failureCallback) {
        StartCoroutine(SimulatePurchase(productId, successCallback));
    }

    public override void GetOwnedProducts(Action<List<IapPurchase>> successCallback, Action<string> failureCallback) {
        successCallback(null);
    }

    public override void GetProductsDetails(string[] productIds, Action<List<IapSkuDetails>> successCallback, Action<string> failureCallback) {
        successCallback(null);
    }

    private IEnumerator SimulatePurchase(string productId, Action<IapPurchase> successCallback) {
        yield return new WaitForSecondsRealtime(1);
        successCallback(new IapPurchase(productId, null));
    }

}
