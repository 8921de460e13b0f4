/*
 * Editor-serialized asset holding product entries, a price placeholder string and an adGems count,
 * exposed read-only.
 */
using UnityEngine;

public class IapConfig : ScriptableObject {

    public IapProduct[] Products => products;
    public string PriceNotLoadedPlaceholder => priceNotLoadedPlaceholder;
    public int AdGems => adGems;

    [SerializeField] string priceNotLoadedPlaceholder = "...";
    [SerializeField] IapProduct[] products;
    [SerializeField] int adGems;

}
