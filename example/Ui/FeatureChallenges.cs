using UnityEngine;
using UnityEngine.UI;
using static Example.Build;

namespace Example
{
    public static partial class FeatureUi
    {
        /// <summary>
        /// ChallengesMenu: one button per challenge (their clicks are bound by the menu's Init), the
        /// challenge box and the video lock box, whose Start buttons are bound when they open.
        /// </summary>
        static void BuildChallengesMenu(Transform canvas)
        {
            var menu = Menu<ChallengesMenu>("ChallengesMenu", canvas);
            var m = menu.transform;
            // Tinted with the world's UI colour by RoadMapManager.
            Image("TopBar", m).gameObject.AddComponent<ColoredUiElement>();

            var scroll = UiObj("ScrollRect", m).AddComponent<ScrollRect>();
            var list = UiObj("ListParent", scroll.transform);
            scroll.content = (RectTransform)list.transform;
            var challenges = UiObj("Challenges", list).transform;
            for (int i = 1; i <= ChallengesManager.GetChallengeCount(); i++)
            {
                var challenge = Animated(Button("Challenge" + i, challenges).gameObject).transform;
                Image("Button", challenge);
                Image("Lock", challenge);
                var number = UiObj("NumberLayout", challenge).transform;
                Text("Number", number, i.ToString());
                Animated(Image("Video", number).gameObject);
                Animated(Image("CheckMark", challenge).gameObject);
            }

            var challengeBox = Group("ChallengeBox", m);
            challengeBox.AddComponent<ChallengesMenuChallengeBox>();
            var box = UiObj("Box", challengeBox).transform;
            Text("Description", box);
            Text("Title", UiObj("TopBar", box).transform);
            var buttons = UiObj("Buttons", box).transform;
            Button("Start", buttons);
            Button("Cancel", buttons, menu.OnChallengeBoxCancelPressed);

            var videoBox = Group("VideoBox", m);
            var lockBox = videoBox.AddComponent<ChallengesMenuVideoLockBox>();
            box = UiObj("Box", videoBox).transform;
            Text("Title", UiObj("TopBar", box).transform);
            buttons = UiObj("Buttons", box).transform;
            Button("Start", buttons);
            Button("Close", buttons, lockBox.OnClosePressed);

            Button("BackButton", m, menu.OnBackButtonPressed);
        }

        /// <summary>ChallengesConfig.json: the data of each challenge, for ChallengesManager.</summary>
        static ChallengesConfig ChallengesConfig() => Config<ChallengesConfig>("Features/ChallengesConfig.json");

        /// <summary>The screen shown before a challenge level starts.</summary>
        static void BuildChallengeStartMenu(Transform canvas)
        {
            var menu = Menu<ChallengeStartMenu>("ChallengeStartMenu", canvas);
            Button("HomeButton", menu.transform, menu.OnHomeButtonPressed);
        }

        /// <summary>
        /// The challenges hint badge, for the start menu's challenges button (a sibling of its
        /// "Notifications", which StartMenu switches itself): ChallengesNotificationController
        /// fades it in from level 20 until a challenge has been played. It works inside a prefab.
        /// </summary>
        public static GameObject ChallengesBadge(Transform parent)
        {
            var badge = Animated(Group("ChallengesNotification", parent));
            badge.AddComponent<ChallengesNotificationController>();
            return badge;
        }
    }
}
