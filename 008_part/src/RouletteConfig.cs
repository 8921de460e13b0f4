/*
 * Designer asset holding the wheel's wait hours, ad spin limit, per-slot prizes and test-mode
 * switch.
 */
using UnityEngine;

#pragma warning disable 0649

public class RouletteConfig : ScriptableObject
{
    public int waitHours;
    public int maxAdSpins;

    [SerializeField]
    private Roulette.PrizeData[] prizes;

    public bool testMode;

    public Roulette.PrizeData[] GetPrizes()
    {
        return this.prizes;
    }
}
