/// <summary>
/// LevelPool's pooled prefabs, by their index in its list.
/// </summary>
public static class Pool
{
    public enum Objects
    {
        GEM,
        KEY,
        PLAYER,
        NON_PLAYER,
        COLLECTIBLE_BRICK,
        BONUS_COLLECTIBLE_BRICK,
        ISLAND,
        BUILDING,
        DUMMY,
        POWER_UP
    }
}
