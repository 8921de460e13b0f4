/*
 * Asset of UI settings read by the menus: start-menu buttons and minimum level, which in-game
 * buttons appear, and leaderboard display values.
 */
using UnityEngine;
using Malee;

public class CommonUiConfig : ScriptableObject {
    [SerializeField]
    public StartMenu.BottomButtonList startMenuBottomButtons;

    public int startMenuMinLevel = 3;
    public bool hasStartOverlay;
    public bool showRestartButton = true;
    public bool showSkipLevelButton = true;
    public bool showLeaderboards;
    public bool showLevelRewardsMultiplier = true;

    public string leaderboardsTitle = "Ranking - Total Points";
    public Sprite leaderboardsCustomScoreIcon;
    public int leaderboardsStartingRank = 174342;
    public int leaderboardsMaxScore = 700000;
}
