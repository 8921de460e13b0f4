/*
 * Builds the ChestRoomMenu tree under the canvas: a panel with nine chest blocks and a top bar
 * holding two prize holders, then the keys text, three key icons and three buttons. None of these
 * buttons gets a handler here.
 */
using UnityEngine;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>
        /// ChestRoomMenu: nine chest blocks, the two best-prize holders, the three keys and the
        /// refill, no-thanks and next buttons. The menu binds the chest, refill, no-thanks and next
        /// buttons itself on its first show.
        /// </summary>
        static void BuildChestRoomMenu(Transform canvas)
        {
            var menu = Menu<ChestRoomMenu>("ChestRoomMenu", canvas);
            var m = menu.transform;
            var panel = UiObj("Panel", m).transform;

            var blocks = UiObj("Blocks", UiObj("ChestRect", panel).transform).transform;
            for (int i = 0; i < 9; i++)
            {
                // The blocks are named Chest0 to Chest8, and each carries its own
                // ChestRoomChestController.
                var block = UiObj("Chest" + i, blocks, typeof(ChestRoomChestController)).transform;
                var button = Button("Button", block).transform;
                var model = Obj("Model", button).transform;
                var chest = Obj("Chest", model).transform;
                Obj("Top", chest);
                Obj("Bottom", chest);
                Obj("Closed", chest);
                Obj("Key", model);
                Obj("Shadow", button);
                var effects = Obj("Effects", block).transform;
                Obj("Default", effects);
                Obj("Special", effects);
                // Each block's "Reward" starts inactive, with its "Special", "Gem/Text" and
                // "ScaleSphere" children.
                var reward = Inactive(UiObj("Reward", block)).transform;
                UiObj("Special", reward);
                Text("Text", UiObj("Gem", reward).transform);
                SizeHelper("ScaleSphere", reward);
            }

            var prizes = UiObj("SpecialRewards", UiObj("TopBar", panel).transform).transform;
            Text("Title", prizes);
            for (int i = 0; i < 2; i++)
            {
                // Prize0 and Prize1 each carry a ChestRoomSpecialRewardController.
                var prize = UiObj("Prize" + i, prizes, typeof(ChestRoomSpecialRewardController)).transform;
                UiObj("Item", prize);
                SizeHelper("ScaleSphere", prize);
            }

            Text("KeysText", m, "USE KEYS TO OPEN CHESTS").gameObject.AddComponent<CanvasGroup>();
            var keys = Group("Keys", m).transform;
            // Keys are numbered from Key1 to Key3, while chests and prizes start at 0.
            for (int i = 1; i <= 3; i++)
            {
                var key = Group("Key" + i, keys).transform;
                Image("Active", key);
                // Only the "Inactive" image is hidden, so every key starts out showing as active.
                Inactive(Image("Inactive", key).gameObject);
            }

            // These three buttons are made without a click handler.
            Button("KeyRefillButton", m);
            Button("NoThanksButton", m);
            Button("NextButton", m);
        }
    }
}
