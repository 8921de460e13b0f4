/*
 * Serializable record of a product's id, amount, price text and purchase kind.
 */
using System;

[Serializable]
public class IapProduct
{
    public string id;
    public int amount;
    public string price;
    public Type type;

    public enum Type
    {
        NON_CONSUMABLE, CONSUMABLE, SUBSCRIPTION
    }
}
