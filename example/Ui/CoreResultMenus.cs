using UnityEngine;
using UnityEngine.UI;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>The win, bonus win and fail screens, with the leaderboard panel inside the win menu.</summary>
    public static partial class CoreUi
    {
        /// <summary>The x2/x3/x5 labels under "Multiplier/Texts": WinMenu lights the one whose name holds the multiplier and side.</summary>
        static readonly string[] MultiplierLabels = { "x2L", "x3L", "x5", "x3R", "x2R" };

        //======================================================================
        // Win menu
        //======================================================================

        /// <summary>
        /// Reward texts, the claim (ad multiplier) and no-thanks buttons, the swinging "Multiplier/Pointer",
        /// the chest-room, no-ads and Instagram offers, and the "Leaderboards" panel.
        /// </summary>
        static void BuildWinMenu(Transform canvas)
        {
            var menu = Menu<WinMenu>("WinMenu", canvas);
            var t = menu.transform;
            UiObj("Background", t, typeof(Image), typeof(CanvasGroup));
            Banner(t);

            var perfect = UiObj("Perfect", t);
            Text("Title", perfect.transform, "Perfect!");
            var perfectReward = Group("Reward", perfect.transform);
            Text("Text", perfectReward.transform);

            LabelButton("RewardButton", t, menu.OnGetRewardsPressed);
            LabelButton("ClaimButton", t, menu.OnClaimPressed);
            var noThanks = Button("ClaimNoThanksButton", t, menu.OnGetRewardsPressed);
            Text("Title", noThanks.transform, "No thanks");
            var rewardGroup = UiObj("RewardGroup", noThanks.transform);
            Image("Icon", rewardGroup.transform);
            Text("Text", rewardGroup.transform);

            var multiplier = UiObj("Multiplier", t, typeof(Image));
            Image("Pointer", multiplier.transform);
            var labels = UiObj("Texts", multiplier.transform);
            foreach (var label in MultiplierLabels) Text(label, labels.transform, label.Substring(0, 2));

            LabelButton("NextButton", t, menu.OnNextPressed, "Next");

            var chestRoom = Group("ChestRoomOffer", t);
            LabelButton("ChestRoomButton", chestRoom.transform, menu.OnChestRoomButtonPressed, "Open chests");
            var noAds = Group("NoAdsOffer", t);
            LabelButton("NoAdsButton", noAds.transform, menu.OnNoAdsOfferAccepted, "No ads");
            var instagram = Group("InstagramOffer", t);
            var follow = LabelButton("FollowButton", instagram.transform, menu.OnInstagramOfferAccepted, "Follow us +50");
            follow.gameObject.AddComponent<AnimatedUiElement>();

            BuildLeaderboards(t);
        }

        /// <summary>
        /// "Panel" with the "Title", the player's row (with its name field and "Top" edge) and "List":
        /// the rival rows in "Container" and the "RecycleThreshold"; "AddedScoreGroup" shows the gain.
        /// </summary>
        static void BuildLeaderboards(Transform parent)
        {
            var board = Menu<Leaderboards>("Leaderboards", parent);
            var panel = UiObj("Panel", board.transform, typeof(Image)).transform;
            Text("Title", panel);

            var list = UiObj("List", panel).transform;
            var container = UiObj("Container", list).transform;
            for (int i = 0; i < 10; i++) LeaderboardRow<LeaderboardsElementRival>("Rival" + i, container);
            var threshold = (RectTransform)UiObj("RecycleThreshold", list).transform;
            threshold.anchoredPosition = new Vector2(0, -200);

            var player = LeaderboardRow<LeaderboardsElementPlayer>("Player", panel);
            UiObj("Top", player.transform).GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 22.5f);
            var field = UiObj("NameField", player.transform.Find("Player"), typeof(Image)).AddComponent<TMP_InputField>();
            field.onValueChanged.AddListener(player.OnNameChanged);
            Button("RenameButton", player.transform.Find("Player"), player.OnRenameClicked);

            var added = Group("AddedScoreGroup", board.transform);
            Image("Icon", added.transform);
            Text("Score", added.transform);
        }

        /// <summary>A row: "Rank/Text", "Score/Group/Text", "Score/Group/Icon/Graphic", "Player/Name" and "Player/Flag".</summary>
        static T LeaderboardRow<T>(string name, Transform parent) where T : LeaderboardsElementBase
        {
            var row = UiObj(name, parent, typeof(Image), typeof(CanvasGroup));
            var rect = (RectTransform)row.transform;
            rect.anchorMin = rect.anchorMax = new Vector2(0.5f, 0.5f);
            rect.sizeDelta = new Vector2(500, 45);
            Text("Text", UiObj("Rank", row.transform).transform);
            var group = UiObj("Group", UiObj("Score", row.transform).transform).transform;
            Text("Text", group);
            Image("Graphic", UiObj("Icon", group).transform);
            var player = UiObj("Player", row.transform).transform;
            Text("Name", player);
            Image("Flag", player);
            return row.AddComponent<T>();
        }

        //======================================================================
        // Bonus win menu
        //======================================================================

        /// <summary>The gems collected in "CollectedGroup/GemGroup/Text", claim x10 with an ad, or no thanks.</summary>
        static void BuildBonusWinMenu(Transform canvas)
        {
            var menu = Menu<BonusWinMenu>("BonusWinMenu", canvas);
            var t = menu.transform;
            UiObj("Background", t, typeof(Image));
            var banner = Banner(t);
            banner.transform.Find("Texts/Text").GetComponent<TextMeshProUGUI>().text = "Bonus\nComplete";
            var collected = Group("CollectedGroup", t);
            var gems = UiObj("GemGroup", collected.transform);
            Image("Icon", gems.transform);
            Text("Text", gems.transform);
            LabelButton("ClaimButton", t, menu.OnClaimPressed);
            LabelButton("NoThanksButton", t, menu.OnNoThanksPressed, "No thanks");
        }

        //======================================================================
        // Fail menu
        //======================================================================

        /// <summary>
        /// The banner, progress and new-record texts, the record-mode "FailStamp", the "SecondChance"
        /// panel with its timer circle and ad button, and the "DeclineButton" that restarts.
        /// </summary>
        static void BuildFailMenu(Transform canvas)
        {
            var menu = Menu<FailMenu>("FailMenu", canvas);
            var t = menu.transform;
            UiObj("Background", t, typeof(Image), typeof(CanvasGroup));
            Banner(t);
            Text("ProgressInfo", t);
            var stamp = Group("FailStamp", t);
            stamp.AddComponent<Image>();
            stamp.transform.localEulerAngles = new Vector3(0, 0, 10);
            stamp.SetActive(false);

            var secondChance = Group("SecondChance", t);
            var heart = UiObj("HeartGroup", secondChance.transform, typeof(Image));
            Image("Circle", heart.transform);
            LabelButton("AdButton", secondChance.transform, menu.OnAdButtonPressed, "Continue");

            Text("NewRecordTitle", t, "New record!");
            Text("NewRecordScore", t);
            LabelButton("DeclineButton", t, menu.OnRestartPressed);
        }
    }
}
