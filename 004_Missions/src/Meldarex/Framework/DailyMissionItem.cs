/*
 * Drives one row of the daily missions menu: Init binds it to the mission at its index in the
 * missions manager, finds child objects by fixed paths and picks one of three visual states from
 * the saved mission. Mission progress events refresh the bar and move an in-progress row to
 * completed; claiming or a rewarded ad moves it to collected, marks the reward collected in the
 * manager, which saves, and informs the parent menu. The last mission in the manager is special:
 * it is claimed through a rewarded ad instead of the claim button, and once collected its row
 * hides the gem and shrinks its skin item.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Meldarex.Framework
{
    public class DailyMissionItem : MonoBehaviour
    {
        /// <summary>
        /// Init picks the starting state from saved data; after that, the shown calls only move a
        /// row from IN_PROGRESS to COMPLETED and on to COLLECTED.
        /// </summary>
        public enum State
        {
            IN_PROGRESS,
            COMPLETED,
            COLLECTED
        }

        private Image progressBarFill;
        private GameObject overlay;
        private GameObject checkMark;
        private GameObject claimButton;
        private GameObject adButton;
        private GameObject gem;
        private TextMeshProUGUI progressBarText;
        private int index;
        private IDailyMission mission;
        private bool special;
        /// <summary>
        /// Set once a rewarded ad finishes; it lets OnClaimPressed go ahead even when the mission
        /// is not completed.
        /// </summary>
        private bool watchedAd;
        private CanvasGroup description;
        private CanvasGroup progressBar;
        private State currentState;

        /// <summary>
        /// Needs Daily.instance with its missions already loaded, and an index within the manager's
        /// mission list; it subscribes first so later progress events update this row.
        /// </summary>
        public void Init(int index)
        {
            EventManager.instance.AddListener<Events.Daily.Missions.MissionProgress>(this, OnMissionProgressed);

            this.index = index;
            mission = Daily.instance.DailyMissions.GetMissionByIndex(index);
            special = Daily.instance.DailyMissions.GetSpecialMissionIndex() == index;

            progressBar = transform.Find("ProgressBar").GetComponent<CanvasGroup>();
            progressBar.alpha = 1;
            progressBarFill = transform.Find("ProgressBar/Base/FillParent/Fill").GetComponent<Image>();
            progressBarText = transform.Find("ProgressBar/Text").GetComponent<TextMeshProUGUI>();

            description = transform.Find("Description").GetComponent<CanvasGroup>();
            description.alpha = 1;
            checkMark = transform.Find("CheckMark").gameObject;
            checkMark.SetActive(false);
            overlay = transform.Find("Overlay").gameObject;
            overlay.SetActive(false);
            claimButton = transform.Find("ClaimButton").gameObject;
            claimButton.SetActive(false);
            adButton = transform.Find("AdButton").gameObject;
            gem = transform.Find("Prize/Gem").gameObject;
            // The gem stays visible except for a special mission whose reward is already
            // collected.
            gem.SetActive(!special || !mission.RewardCollected);
            // The shown reward is GemCountBase times the mission difficulty, e.g. base 10 and
            // difficulty 3 give +30.
            transform.Find("Prize/Count").GetComponent<TextMeshProUGUI>().text = "+" + mission.GetReward(Daily.instance.DailyMissions.Config.GemCountBase);
            transform.Find("Description").GetComponent<TextMeshProUGUI>().text = mission.GetDescription();

            if (mission.RewardCollected)
            {
                currentState = State.COLLECTED;
                SetCollected();
            }
            else if (mission.IsCompleted)
            {
                currentState = State.COMPLETED;
                SetCompleted();
            }
            else
            {
                currentState = State.IN_PROGRESS;
                SetReady();
            }

            // Immediate, so the bar starts at the saved fill instead of animating to it.
            UpdateProgress(true);
        }
        /// <summary>
        /// Claims only when the mission is completed or an ad was watched; the manager call saves,
        /// then the parent menu is told which row was claimed.
        /// </summary>
        public void OnClaimPressed()
        {
            if (!mission.IsCompleted && !watchedAd) return;
            SetCollected();
            Daily.instance.DailyMissions.SetMissionRewardCollected(mission);
            GetComponentInParent<DailyMissionsMenu>().OnRewardClaimed(index);
        }
        public void OnAdButtonPressed()
        {
            // Normal missions use the ad to skip to completion, so it is refused once they are
            // completed; the special mission uses it to claim.
            if (mission.IsCompleted && !special) return;

            string room = special ? "daily-missions-claim" : "daily-missions-skip-single";

            AdManager.instance.ShowRewardedAd(room, () =>
            {
                watchedAd = true;
                if (!special)
                {
                    // Skipping fills progress to Target; SetProgress raises MissionProgress, which
                    // brings this row through UpdateProgress to COMPLETED, and the player still
                    // has to press claim.
                    mission.SetProgress(mission.Target);
                }
                else
                {
                    Daily.instance.DailyMissions.SetMissionRewardCollected(mission);
                    GetComponentInParent<DailyMissionsMenu>().OnRewardClaimed(index);
                    SetCollected();
                }
            }, null);
        }
        /// <summary>
        /// Returns the claim button's world position, not the gem's.
        /// </summary>
        public Vector3 GetGemPosition()
        {
            return claimButton.transform.position;
        }
        private void OnMissionProgressed()
        {
            UpdateProgress(false);
        }
        private void UpdateProgress(bool immediate)
        {
            // Fraction for the bar fill, e.g. progress 2 of target 5 gives 0.4.
            float p = 1.0f * mission.Progress / mission.Target;

            if (!immediate)
            {
                float animationTime = 0.3f;
                // A 0.3 s tween on unscaled time, so it still runs while the game's time scale is
                // zero.
                DOTween.To(() => progressBarFill.fillAmount, (x) =>
                {
                    progressBarFill.fillAmount = x;
                }, p, animationTime).SetEase(Ease.OutQuad).SetUpdate(true);
            }
            else
            {
                progressBarFill.fillAmount = p;
            }
            // A completed mission shows Target over Target, e.g. 5/5.
            int value = mission.IsCompleted ? mission.Target : mission.Progress;
            progressBarText.text = value.ToString() + "/" + mission.Target;
            // Only an in-progress row switches here, so a completed or collected row is not reset
            // by later events.
            if (currentState == State.IN_PROGRESS && mission.IsCompleted)
            {
                SetCompleted();
            }
        }

        /// <summary>
        /// Normal missions show the skip ad button; the special mission hides both buttons, since
        /// it is claimed later through the ad.
        /// </summary>
        private void SetReady()
        {
            overlay.SetActive(false);
            checkMark.SetActive(false);

            if (!special)
            {
                Ui.Show(adButton.GetComponent<CanvasGroup>(), false);
                Ui.Hide(claimButton.GetComponent<CanvasGroup>(), false);
            }
            else
            {
                Ui.Hide(adButton.GetComponent<CanvasGroup>(), false);
                Ui.Hide(claimButton.GetComponent<CanvasGroup>(), false);
            }
            if (special)
            {
                Ui.FadeIn(progressBar, 1, false);
                Ui.FadeIn(description, 1, false);
            }
        }
        /// <summary>
        /// Normal missions swap the ad button for the claim button; the special mission shows the
        /// ad button as its way to claim and fades out its bar and description.
        /// </summary>
        private void SetCompleted()
        {
            currentState = State.COMPLETED;
            overlay.SetActive(false);
            checkMark.SetActive(false);

            if (!special)
            {
                adButton.SetActive(false);
                Ui.Show(claimButton.GetComponent<CanvasGroup>(), false);
            }
            else
            {
                if (!adButton.activeSelf)
                    Ui.Show(adButton.GetComponent<CanvasGroup>(), false);
                Ui.Hide(claimButton.GetComponent<CanvasGroup>(), false);
            }

            if (special)
            {
                Ui.FadeOut(progressBar, 1);
                Ui.FadeOut(description, 1);
            }
        }
        /// <summary>
        /// Marks the row claimed; for the special mission it restores the faded bar and description
        /// and scales the first skin item child to zero over 0.5 s.
        /// </summary>
        private void SetCollected()
        {
            currentState = State.COLLECTED;
            checkMark.SetActive(true);
            Ui.Show(overlay.GetComponent<CanvasGroup>(), true, false);

            if (special)
            {
                if (adButton.activeSelf)
                    Ui.Hide(adButton.GetComponent<CanvasGroup>(), false);
                Ui.FadeIn(progressBar, 1, false);
                Ui.FadeIn(description, 1, false);
                gem.SetActive(false);

                Transform skinSlot = transform.Find("Skin/Item");
                if (skinSlot.childCount > 0)
                {
                    skinSlot.GetChild(0).DOScale(0, 0.5f).SetEase(Ease.InOutQuad).SetUpdate(true);
                }
            }
            else
            {
                Ui.Hide(claimButton.GetComponent<CanvasGroup>(), false);
                if (adButton.activeSelf)
                    adButton.SetActive(false);
            }
        }
        public State GetState()
        {
            return currentState;
        }
    }
}
