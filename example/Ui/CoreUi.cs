using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The core menus under the Canvas: start, in-game, win, bonus win, fail, settings, shop,
    /// offers and message box, the HUD and the inventory, with the managers behind them.
    /// </summary>
    public static class CoreUi
    {
        public static void Build(Transform canvas, Transform managers)
        {
        }
    }
}
