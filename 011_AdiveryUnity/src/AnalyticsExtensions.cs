/// <summary>
/// Builds the level identifier sent to analytics from a level category and the level number
/// reported by LevelManager. The category is picked by priority, and the number is zero-padded to
/// four digits or capped with a fixed suffix.
/// </summary>
public class AnalyticsExtensions : AnalyticsExtensionsBase
{
    public override string GetCurrentLevelId()
    {
        string currentLevelType    = GetCurrentLevelType();
        int    currentLevelNumber  = GetCurrentLevelNum();
        return GetLevelId(currentLevelType, currentLevelNumber);
    }

    private static string GetLevelId(string levelType, int levelNum)
    {
        // Example: type "Level" with number 42 gives "Level_0042", while 12345 gives
        // "Level_9999+".
        if (levelNum > 9999)
        {
            return levelType + "_9999+";
        }
        return levelType + "_" + levelNum.ToString("D4");
    }

    private static string GetCurrentLevelType()
    {
        bool isBonusLevel = LevelManager.instance.IsBonusLevel();
        bool isChallengeLevel = ChallengesManager.instance.IsAnyChallengeActive();

        // Bonus is checked first, so it wins when a challenge is also active.
        if (isBonusLevel)
        {
            return "Bonus";
        }
        else if (isChallengeLevel)
        {
            return "Challenge";
        }

        return "Level";
    }

    private static int GetCurrentLevelNum()
    {
        return LevelManager.instance.GetLevelNumber();
    }
}
