using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Simple button to enter shop menu.
/// </summary>
public class ShopButton : MonoBehaviour {

    /// <summary>
    /// Enters shop menu.
    /// </summary>
    public void OnPressed() {
        // Shows the shop through the UI manager by name.
        UiManagerBase.main.Invoke("ShowShop");
    }
    
}
