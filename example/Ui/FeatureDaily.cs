/*
 * Builds the object trees of the daily missions menu and the daily reward menu under the given
 * canvas, using the Build helpers and FeatureUi's Clock, Inactive and PrizeEffects. Each builder
 * creates the menu component, a clock and an Items container, then one row or cell per entry, and
 * finally buttons wired to the menu's own handlers. The number of children under Items comes from
 * MissionRows and from the length of RewardDayIsSkin.
 */
using Meldarex.Framework;
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>Rows of the missions menu: the three missions that DailyMissionsManager draws, then the bonus one.</summary>
        const int MissionRows = 4;

        /// <summary>Cells of the daily reward menu, one per reward of DailyRewardConfig.json, in order.</summary>
        static readonly bool[] RewardDayIsSkin = { false, false, false, true, false, false, true };

        /// <summary>DailyMissionsMenu: the clock, one DailyMissionItem per mission, the skip-all button.</summary>
        static void BuildDailyMissionsMenu(Transform canvas)
        {
            var menu = Menu<DailyMissionsMenu>("DailyMissionsMenu", canvas);
            var m = menu.transform;

            var missions = Group("Missions", m).transform;
            // The clock's and rows' AnimatedUiElements are added and removed by the menu itself.
            Clock("Time", missions);
            var items = UiObj("Items", missions).transform;
            // The count starts at 1, so the rows are named Mission1 to Mission4.
            for (int i = 1; i <= MissionRows; i++)
            {
                var row = UiObj("Mission" + i, items);
                // The item is added before the buttons so that ClaimButton and AdButton bind to
                // this row's own DailyMissionItem.
                var item = row.AddComponent<DailyMissionItem>();
                var r = row.transform;
                var bar = Group("ProgressBar", r).transform;
                Image("Fill", UiObj("FillParent", UiObj("Base", bar).transform).transform);
                Text("Text", bar);
                Text("Description", r).gameObject.AddComponent<CanvasGroup>();
                Image("CheckMark", r);
                Group("Overlay", r);
                Button("ClaimButton", r, item.OnClaimPressed);
                Button("AdButton", r, item.OnAdButtonPressed);
                var prize = UiObj("Prize", r).transform;
                Image("Gem", prize);
                Text("Count", prize);
                // Skin starts inactive, with an empty Item child under it.
                UiObj("Item", Inactive(UiObj("Skin", r)).transform);
            }

            Button("ResetButton", m, menu.OnResetPressed);
            Button("BackButton", m, menu.OnBackPressed);
            PrizeEffects(m);
        }

        /// <summary>DailyRewardMenu: the clock, one DailyRewardItem per day, the claim button.</summary>
        static void BuildDailyRewardMenu(Transform canvas)
        {
            var menu = Menu<DailyRewardMenu>("DailyRewardMenu", canvas);
            var m = menu.transform;

            var rewards = Group("Rewards", m).transform;
            Clock("Time", rewards);
            var items = UiObj("Items", rewards).transform;
            // The index is 0-based and the names add 1, so seven entries give Day1 to Day7.
            // Indices 3 and 6 are true, so only Day4 and Day7 get a SkinText label.
            for (int i = 0; i < RewardDayIsSkin.Length; i++)
            {
                var cell = Button("Day" + (i + 1), items);
                var item = cell.gameObject.AddComponent<DailyRewardItem>();
                // Button is called here without a handler, so the cell's click is bound by hand to
                // its own DailyRewardItem.
                cell.onClick.AddListener(item.OnClick);
                cell.gameObject.AddComponent<AnimatedUiElement>();
                var c = cell.transform;
                Text("Text", UiObj("Day", c).transform);
                Inactive(UiObj("HaloMask", c));
                Inactive(UiObj("SelectedOutlines", c));
                Image("CheckMark", c);
                var gem = UiObj("Gem", c).transform;
                Image("Icon", gem);
                Text("Count", gem);
                UiObj("Item", Inactive(UiObj("Skin", c)).transform);
                if (RewardDayIsSkin[i]) Text("SkinText", c, "SKIN");
            }

            var claim = Button("ClaimButton", m, menu.OnClaimPressed);
            // The claim button's Overlay starts hidden, while LightMask stays active.
            Inactive(UiObj("Overlay", claim.transform));
            UiObj("LightMask", claim.transform);
            Button("BackButton", m, menu.OnBackPressed);
            PrizeEffects(m);
        }
    }
}
