using Meldarex.Framework.CommonUI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using TMPro;
using static Example.Build;

namespace Example
{
    /// <summary>The HUD pieces on the Canvas, the inventory counters and their fly-in particles, and the Vortex ad.</summary>
    public static partial class CoreUi
    {
        //======================================================================
        // Level HUD
        //======================================================================

        static void BuildLevelNumberIndicator(Transform canvas)
        {
            var indicator = Menu<LevelNumberIndicator>("LevelNumberIndicator", canvas);
            Text("Text", indicator.transform);
        }

        static void BuildBonusLevelGroup(Transform canvas)
        {
            var group = Menu<BonusLevelGroup>("BonusLevelGroup", canvas);
            Text("Text", group.transform, "Bonus Level");
        }

        /// <summary>"Fill", the best-result "HighscoreMarker/Rectangle/Text", "CurrentLevel" and "NextLevel".</summary>
        static void BuildProgressBar(Transform canvas)
        {
            var bar = Menu<ProgressBar>("ProgressBar", canvas);
            var t = bar.transform;
            var rect = (RectTransform)t;
            rect.anchorMin = new Vector2(0.5f, 1);
            rect.anchorMax = new Vector2(0.5f, 1);
            rect.sizeDelta = new Vector2(400, 40);
            Image("Background", t);
            Image("Fill", t);
            var marker = UiObj("HighscoreMarker", t, typeof(CanvasGroup));
            var box = UiObj("Rectangle", marker.transform, typeof(Image));
            Text("Text", box.transform);
            Text("CurrentLevel", t);
            Text("NextLevel", t);
        }

        /// <summary>The score "Text", the praise "VerbalReward", the "AddedScore" popup and the "HighscoreGroup".</summary>
        static void BuildScoreGroup(Transform canvas)
        {
            var group = Menu<ScoreGroup>("ScoreGroup", canvas);
            var t = group.transform;
            Text("Text", t).gameObject.AddComponent<CanvasGroup>();
            Text("VerbalReward", t).gameObject.AddComponent<AnimatedUiElement>();
            var added = Group("AddedScore", t);
            added.AddComponent<AnimatedUiElement>();
            Text("PlusSign", added.transform, "+");
            Text("Score", added.transform);
            var best = Group("HighscoreGroup", t);
            Text("Title", best.transform, "Best");
            Text("Text", best.transform);
        }

        /// <summary>The bonus level's countdown; LevelTimeController writes to it.</summary>
        static LevelTimer BuildLevelTimer(Transform canvas)
        {
            var timer = Menu<LevelTimer>("LevelTimer", canvas);
            Set(timer, "text", Text("Text", timer.transform));
            return timer;
        }

        /// <summary>The level's finishing time on the win screen; LevelTimeController writes to it.</summary>
        static TimeCount BuildTimeCount(Transform canvas)
        {
            var count = Menu<TimeCount>("TimeCount", canvas);
            Set(count, "text", Text("Text", count.transform));
            return count;
        }

        static void BuildVerbalReward(Transform canvas)
        {
            var reward = Menu<VerbalReward>("VerbalReward", canvas);
            Text("Text", reward.transform);
        }

        /// <summary>The swipe hint: a "Touch" that loops along a path as wide as "Loop".</summary>
        static void BuildTutorialTouch(Transform canvas)
        {
            var tutorial = UiObj("TutorialTouch", canvas, typeof(CanvasGroup));
            var loop = (RectTransform)UiObj("Loop", tutorial.transform, typeof(Image)).transform;
            loop.anchorMin = loop.anchorMax = new Vector2(0.5f, 0.5f);
            loop.sizeDelta = new Vector2(200, 150);
            var touch = (RectTransform)UiObj("Touch", tutorial.transform, typeof(Image)).transform;
            touch.anchorMin = touch.anchorMax = new Vector2(0.5f, 0.5f);
            touch.sizeDelta = new Vector2(80, 80);
            tutorial.AddComponent<TutorialTouch>();
        }

        //======================================================================
        // Inventory
        //======================================================================

        /// <summary>"Inventory" with "Gems" (GemGroup, "+" opens the shop) and "Keys" (KeyGroup).</summary>
        static void BuildInventory(Transform canvas)
        {
            var inventory = UiObj("Inventory", canvas).transform;
            var gems = Menu<GemGroup>("Gems", inventory);
            Image("Icon", gems.transform);
            Text("Text", gems.transform, "0");
            Button("PlusButton", gems.transform, gems.OnPlusClicked);
            var keys = Menu<KeyGroup>("Keys", inventory);
            Image("Icon", keys.transform);
            Text("Text", keys.transform, "0/3");
        }

        /// <summary>
        /// InventoryEffectsManager clones the first child of "GemParticleSystems" and of "GemForceFields"
        /// into its pool; "KeyParticles" and "KeyForceField" fly a key to the counter. The systems only
        /// emit when told to, and their force fields pull the particles up to the counters, where the
        /// manager absorbs them (at or above the field's height).
        /// </summary>
        static void BuildInventoryEffects(Transform canvas)
        {
            var effects = Obj("InventoryEffects", canvas).transform;
            var gemFields = Obj("GemForceFields", effects).transform;
            gemFields.localPosition = new Vector3(-1.5f, 4f, 0);
            CounterField("GemForceField", gemFields);
            EffectParticles("GemParticles", Obj("GemParticleSystems", effects).transform);
            var keyField = CounterField("KeyForceField", effects);
            keyField.transform.localPosition = new Vector3(1.5f, 4f, 0);
            EffectParticles("KeyParticles", effects).externalForces.AddInfluence(keyField);
            effects.gameObject.AddComponent<InventoryEffectsManager>();
        }

        static ParticleSystem EffectParticles(string name, Transform parent)
        {
            var particles = Obj(name, parent).AddComponent<ParticleSystem>();
            var main = particles.main;
            main.playOnAwake = false;
            main.startSpeed = 0f;
            main.startLifetime = 4f;
            main.useUnscaledTime = true;
            var emission = particles.emission;
            emission.enabled = false;
            var forces = particles.externalForces;
            forces.enabled = true;
            return particles;
        }

        static ParticleSystemForceField CounterField(string name, Transform parent)
        {
            var field = Obj(name, parent).AddComponent<ParticleSystemForceField>();
            field.endRange = 100f;
            field.gravity = 30f;
            field.drag = 2f;
            return field;
        }

        //======================================================================
        // Vortex cross-promotion
        //======================================================================

        /// <summary>
        /// VortexAdManager finds this under "Canvas": the ad video ("VideoParent/Video" into a
        /// RenderTexture shown by a RawImage), the game's "Name", and a tap that opens its store page.
        /// </summary>
        static void BuildVortexAd(Transform canvas)
        {
            var ad = Button("VortexAd", canvas);
            var vortex = ad.gameObject.AddComponent<VortexAd>();
            ad.onClick.AddListener(vortex.OnClick);
            var texture = new RenderTexture(256, 256, 0) { name = "VortexAd" };
            var parent = UiObj("VideoParent", ad.transform);
            var video = Obj("Video", parent.transform).AddComponent<VideoPlayer>();
            video.playOnAwake = false;
            video.source = VideoSource.Url;
            video.isLooping = true;
            video.targetTexture = texture;
            UiObj("RawImage", parent.transform).AddComponent<RawImage>().texture = texture;
            Text("Name", ad.transform);
        }
    }
}
