using UnityEngine;
using static Example.Build;

namespace Example
{
    /// <summary>
    /// The feature menus under the Canvas: skins, challenges, roulette, daily missions and reward,
    /// chest room, progress skins and the road map, with the managers behind them.
    /// </summary>
    public static class FeatureUi
    {
        public static void Build(Transform canvas, Transform managers)
        {
        }
    }
}
