/*
 * Pools TextMeshPro labels for temporary debug text in the same way as debug lines. Init stores a
 * parent object, and the first GetText call adds a TextUpdater to it that shares the pool list.
 * Each frame the updater disables expired labels and returns them to the pool. GetText draws a
 * label from the pool, then from the updater's expired entries, then from a new prefab copy, and
 * registers it with its duration.
 */
using System.Collections;
using System.Collections.Generic;
using Singleton;
using TMPro;
using UnityEngine;

namespace DInternal
{
	public class DebugTextManager : MonoBehaviour
	{
		/// <summary>
		/// Filled in Start by SetInstance and null until then.
		/// </summary>
		public static DebugTextManager instance;

		[SerializeField]
		private GameObject textPrefab;

		private GameObject debugParent;
		private TextUpdater textUpdater;
		private List<TextMeshPro> textPool;

		// ----------------------------------------------------------------
		void Start()
		{
			this.SetInstance(ref instance);
		}

		// ----------------------------------------------------------------
		public void Init(GameObject debugParent)
		{
			// The first parent wins; any later argument is dropped.
			if (this.debugParent != null)
			{
				return;
			}

			this.debugParent = debugParent;
		}

		// ----------------------------------------------------------------
		public TextMeshPro GetText(float duration)
		{
			// This lazy setup reads debugParent, so Init has to come first.
			if (textPool == null)
			{
				textPool = new List<TextMeshPro>();
				textUpdater = debugParent.AddComponent<TextUpdater>();
				textUpdater.SetTextPool(textPool);
			}

			if (textPool.Count == 0)
			{
				// Reclaiming an expired label that has not yet been pooled avoids instantiating
				// the prefab while one is free.
				TextMeshPro freeText = textUpdater.GetFreeText();
				if (freeText)
				{
					textPool.Add(freeText);
				}
				else
				{
					textPool.Add(CreateText());
				}
			}

			// The label is re-enabled here because pooled labels were disabled when they expired.
			TextMeshPro text = textPool[0];
			textPool.RemoveAt(0);
			text.enabled = true;
			textUpdater.AddText(text, duration);
			return text;
		}

		// ----------------------------------------------------------------
		private TextMeshPro CreateText()
        {
            GameObject textGo = Instantiate(textPrefab, debugParent.transform);
            return textGo.GetComponent<TextMeshPro>();
        }

        // ----------------------------------------------------------------
        private class TextUpdater : MonoBehaviour
        {
			/// <summary>
			/// Entries up to this index were already tested alive in the current frame; the
			/// end-of-frame coroutine clears it to -1.
			/// </summary>
			private int lastCheckedAliveIndex = -1;
            private List<TextTime> texts;
            private List<TextMeshPro> textPool;
            private int frameCounter;

            // ----------------------------------------------------------------
            private void OnEnable()
            {
                StartCoroutine(FrameCounter());
            }

            // ----------------------------------------------------------------
            public void SetTextPool(List<TextMeshPro> pool)
            {
                textPool = pool;
            }

            // ----------------------------------------------------------------
            public void AddText(TextMeshPro text, float duration)
            {
                if (texts == null)
                {
                    texts = new List<TextTime>();
                }

                texts.Add(new TextTime(text, frameCounter, duration));
            }

            // ----------------------------------------------------------------
            private void Update()
            {
                float currentTime = Time.realtimeSinceStartup;

                for (int i = 0; i < texts.Count; i++)
                {
                    if (IsTextDead(texts[i], frameCounter, currentTime))
                    {
                        texts[i].text.enabled = false;
                        textPool.Add(texts[i].text);
                        texts.RemoveAt(i);
                        // Stepping back keeps the element that slid into slot i from being skipped
                        // after the removal.
                        i--;
                    }
                }
            }

            // ----------------------------------------------------------------
            public TextMeshPro GetFreeText()
            {
                if (texts == null)
                {
                    return null;
                }

                float currentTime = Time.realtimeSinceStartup;

                for (int i = lastCheckedAliveIndex + 1; i < texts.Count; i++)
                {
                    if (IsTextDead(texts[i], frameCounter, currentTime))
                    {
                        TextMeshPro text = texts[i].text;
                        // The label is handed to the caller without being disabled or pooled.
                        texts.RemoveAt(i);
                        return text;
                    }
                    lastCheckedAliveIndex = i;
                }

                return null;
            }

            // ----------------------------------------------------------------
            private static bool IsTextDead(TextTime text, int currentFrameCounter, float currentTime)
            {
				// Duration 0 means the label lasts until the next end-of-frame. A positive
				// duration counts in real seconds, so 0.5 started at 3.0 expires at 3.5. A
				// negative value meets neither condition and is never reclaimed.
				return text.duration == 0 && text.startFrame < currentFrameCounter || text.duration > 0 && text.startTime + text.duration <= currentTime;
			}

			private IEnumerator FrameCounter()
			{
				WaitForEndOfFrame wait = new WaitForEndOfFrame();
				while(true)
				{
					yield return wait;
					frameCounter++;
					lastCheckedAliveIndex = -1;
				}
			}

            // ----------------------------------------------------------------
            private class TextTime
            {
                public TextMeshPro text;
                public int startFrame;
                public float duration;
                public float startTime;

                public TextTime(TextMeshPro text, int startFrame, float duration)
                {
                    this.text = text;
                    this.startFrame = startFrame;
                    this.duration = duration;
                    // Real time is independent of Time.timeScale, so paused or slowed gameplay
                    // does not stretch text lifetimes.
                    this.startTime = Time.realtimeSinceStartup;
                }
            }
        }
	}
}
