/*
 * Holds the designer-set chest room data that ChestRoomManager reads: the reward table, a
 * per-level key chance table with its starting index, and the chest skins page index and count.
 */
using UnityEngine;

public class ChestRoomConfig : ScriptableObject {
    [SerializeField]
    private ChestRoomManager.Reward[] rewards;
    public ChestRoomManager.Reward[] Rewards => this.rewards;
    [SerializeField]
    private float[] keyProbabilities;
    public float[] KeyProbabilities => this.keyProbabilities;
    [SerializeField]
    private int startProbabilityIndex;
    public int StartProbabilityIndex => this.startProbabilityIndex;
    [SerializeField]
    private int chestSkinsPageIndex;
    public int ChestSkinsPageIndex => this.chestSkinsPageIndex;
    [SerializeField]
    private int chestSkinsPageCount;
    public int ChestSkinsPageCount => this.chestSkinsPageCount;
}
