/*
 * Singleton that tracks the game's State from progression events and runs the per-frame checks.
 * Event handlers move the state from LOADING to READY_TO_PLAY to PLAYING and then to WON or
 * FAILED, and Revive returns it to PLAYING. A tap while READY_TO_PLAY fires the Start event. Each
 * frame it also handles the Escape key and, while playing, shows an interstitial ad once 30
 * seconds of capped time have built up.
 */
using System;
using UnityEngine;
using Utils;
using System.Collections;


    public class GameManager : MonoBehaviour
    {
        public enum State
        {
            NONE,
            LOADING,
            PLAYING,
            PAUSED,
            WON,
            FAILED,
            READY_TO_PLAY
        }

        public static GameManager instance;
        public SfxConfig sfxConfig;
        private State state;

        void Awake()
        {
            Singleton.Singleton.SetInstance(this, ref instance);
        }

        void Start()
        {
            EventManager.instance.AddListener<Events.Core.PreInit>(this, OnPreInit);
            EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
            EventManager.instance.AddListener<Events.Progression.Start>(this, OnPlay);
            EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
            EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFailed);
            EventManager.instance.AddListener<Events.Progression.Revive>(this, OnRevive);

            // Other code can ask MessageManager whether play is running without referring to this
            // class.
            MessageManager.instance.Listen("IsPlaying", () => state == State.PLAYING);
            AudioManager.Music.Play("main");
        }

        void Update()
        {
            UpdateStatus();
            UpdateBackButton();
            CheckShowMidLevelAd();
        }

        public State GetState()
        {
            return state;
        }

        void OnPreInit()
        {
            state = State.LOADING;
        }

        void OnInit()
        {
            state = State.READY_TO_PLAY;
            // Stops any ShowMidLevelAd coroutine still waiting, so its delayed adTimer reset does
            // not happen.
            StopAllCoroutines();
            Time.timeScale = 1f;
            AudioManager.Sfx.AddConfig(sfxConfig);
            
            // Keeps the ground material's hue but sets saturation to 0.22 and value to 0.9. A gray
            // material (saturation 0) becomes light gray at value 0.8 instead, because its hue
            // means nothing.
            Color.RGBToHSV(groundMaterial.color, out var h,out var s,out var v);
            
            if (s == 0)
            {
                groundMaterial.color = Color.HSVToRGB(0, 0f, 0.8f);
                return;
            }
            
            groundMaterial.color = Color.HSVToRGB(h, 0.22f, 0.9f);
        }

        void OnPlay()
        {
            state = State.PLAYING;
            
            adTimer = 0;
        }

        void OnWin()
        {
            state = State.WON;
            AudioManager.Sfx.Play("win");
            AudioManager.Sfx.Play("confetti-burst");
            VibrationManager.Win();
        }

        void OnFailed()
        {
            state = State.FAILED;
            VibrationManager.Fail();
        }

        void OnRevive()
        {
            state = State.PLAYING;
        }

        void UpdateStatus()
        {
            switch (state)
            {
                case State.READY_TO_PLAY:
                    // Starting needs a mouse press or tap, UiManager's approval and a hidden road
                    // map.
                    if (Input.GetMouseButtonDown(0) && (UiManager.instance.CanStartGame()) && !RoadMap.instance.IsVisible())
                    {
                        EventManager.instance.Call(default(Events.Progression.Start));
                    }

                    break;

                case State.NONE:
                case State.LOADING:
                case State.PLAYING:
                case State.PAUSED:
                case State.WON:
                case State.FAILED:
                    break;

                default:
                    // Reached only for values outside the declared State members.
                    throw new ArgumentOutOfRangeException();
            }
        }

        float adTimer;
        const float MID_LEVEL_AD_INTERVAL = 30f;

        void CheckShowMidLevelAd()
        {
            // Each frame adds at most 0.1 s of unscaled time, so a long stall counts as 0.1 s and
            // Time.timeScale has no effect. The timer runs in every state, but OnPlay zeroes it,
            // so in effect it counts from the start of play.
            adTimer += Mathf.Min(0.1f, Time.unscaledDeltaTime);
            // If no interstitial is ready, this check repeats every frame until one is.
            if (state == State.PLAYING && adTimer >= MID_LEVEL_AD_INTERVAL)
            {
                if (AdManager.instance.IsInterstitialAdReady())
                {
                    StartCoroutine(ShowMidLevelAd());
                }
            }
        }

        IEnumerator ShowMidLevelAd()
        {
            // An exception from showing the ad is swallowed, so the timer resets below still run.
            try
            {
                AdManager.instance.ShowInterstitialAd();
            }
            catch (Exception)
            {
            }

            // Zeroed now so the next frames cannot start a second ad. It is zeroed again after
            // half a real-time second, so the 30 s interval counts from after that wait.
            adTimer = 0;
            yield return new WaitForSecondsRealtime(0.5f);
            adTimer = 0;
        }

        [SerializeField] private Material groundMaterial;
        
        static void UpdateBackButton()
        {
            // On Android, Escape is the back button. If UiManager does not handle it, the current
            // activity is moved to the background instead of the app closing.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (!UiManager.instance.HandleBackButtonPress())
                {
                    var activity = new AndroidJavaClass("com.unity3d.player.UnityPlayer")
                        .GetStatic<AndroidJavaObject>("currentActivity");
                    activity.Call<bool>("moveTaskToBack", true);
                }
            }
        }
    }
