/*
 * Lends out pooled LineRenderer objects for short-lived debug drawing and takes each one back when
 * its lifetime ends. Init must store a parent object before the first GetLine call. That call adds
 * a LineUpdater to the parent and hands it the same pool list, so both sides fill and drain one
 * list. GetLine takes a pooled line, else an expired line the updater still tracks, else a new
 * prefab copy, and registers it with its duration.
 */
using System.Collections;
using System.Collections.Generic;
using Singleton;
using UnityEngine;

namespace DInternal
{
	public class DebugLineManager : MonoBehaviour
	{
		/// <summary>
		/// Set by SetInstance in Start, so it stays null until this component's Start has run.
		/// </summary>
		public static DebugLineManager instance;

        [SerializeField]
        private GameObject linePrefab;

		private GameObject debugParent;
        private LineUpdater lineUpdater;
        private List<LineRenderer> linePool;

		// ----------------------------------------------------------------
		void Start()
		{
			this.SetInstance(ref instance);
		}

		// ----------------------------------------------------------------
		public void Init(GameObject debugParent)
		{
			// Only the first parent passed in is kept; later calls are ignored.
			if (this.debugParent != null)
			{
				return;
			}

			this.debugParent = debugParent;
		}

		// ----------------------------------------------------------------
		public LineRenderer GetLine(float duration)
		{
			// The first call adds the updater to debugParent, so Init must have run before it.
			if (linePool == null)
			{
				linePool = new List<LineRenderer>();
                lineUpdater = debugParent.AddComponent<LineUpdater>();
                lineUpdater.SetLinePool(linePool);
            }

			if (linePool.Count == 0)
            {
                LineRenderer freeLine = lineUpdater.GetFreeLine();
                if (freeLine)
                {
                    linePool.Add(freeLine);
                }
                else
                {
                    linePool.Add(CreateLine());
                }
			}

			// Lines are taken from the front of the pool; AddLine stamps the current frame count
			// and real time on the line as it is registered.
			LineRenderer line = linePool[0];
			linePool.RemoveAt(0);
			line.enabled = true;
            lineUpdater.AddLine(line, duration);
			return line;
		}

		// ----------------------------------------------------------------
		private LineRenderer CreateLine()
        {
            GameObject lineGo = Instantiate(linePrefab, debugParent.transform);
            return lineGo.GetComponent<LineRenderer>();
        }

        // ----------------------------------------------------------------
        private class LineUpdater : MonoBehaviour
        {
            /// <summary>
            /// The last entry already found alive during this frame; GetFreeLine resumes after it,
            /// and the frame coroutine resets it to -1.
            /// </summary>
            private int lastCheckedAliveIndex = -1;
            private List<LineTime> lines;
            private List<LineRenderer> linePool;
            private int frameCounter;

			// ----------------------------------------------------------------
			private void OnEnable()
            {
				StartCoroutine(FrameCounter());
			}

            // ----------------------------------------------------------------
            public void SetLinePool(List<LineRenderer> pool)
            {
                linePool = pool;
            }

            // ----------------------------------------------------------------
            public void AddLine(LineRenderer line, float duration)
            {
                if (lines == null)
                {
                    lines = new List<LineTime>();
                }

                lines.Add(new LineTime(line, frameCounter, duration));
            }

            // ----------------------------------------------------------------
            private void Update()
            {
                float currentTime = Time.realtimeSinceStartup;

                for (int i = 0; i < lines.Count; i++)
                {
                    if (IsLineDead(lines[i], frameCounter, currentTime))
                    {
                        lines[i].line.enabled = false;
                        linePool.Add(lines[i].line);
                        lines.RemoveAt(i);
                        // After RemoveAt the next entry moves into slot i, so the index steps back
                        // so that entry is not skipped.
                        i--;
                    }
                }
            }

            // ----------------------------------------------------------------
            public LineRenderer GetFreeLine()
            {
                if (lines == null)
                {
                    return null;
                }

                float currentTime = Time.realtimeSinceStartup;

                for (int i = lastCheckedAliveIndex + 1; i < lines.Count; i++)
                {
                    if (IsLineDead(lines[i], frameCounter, currentTime))
                    {
                        LineRenderer line = lines[i].line;
                        // The line goes straight to the caller rather than into the pool, and
                        // GetLine re-enables it.
                        lines.RemoveAt(i);
                        return line;
                    }

                    lastCheckedAliveIndex = i;
                }

                return null;
            }

            // ----------------------------------------------------------------
            private static bool IsLineDead(LineTime line, int currentFrameCounter, float currentTime)
            {
                // A zero duration ends once the frame counter has moved past the start frame,
                // after one end-of-frame. A positive duration ends when real time reaches start
                // plus duration: started at 10.0 with 2, it is dead from 12.0. A negative duration
                // fails both tests, so it is never reclaimed.
                return line.duration == 0 && line.startFrame < currentFrameCounter || line.duration > 0 && line.startTime + line.duration <= currentTime;
            }

            private IEnumerator FrameCounter()
            {
                WaitForEndOfFrame wait = new WaitForEndOfFrame();
                while (true)
                {
                    // The count advances only after the frame is rendered, so a zero-duration line
                    // is still drawn for the frame it was requested in.
                    yield return wait;
                    frameCounter++;
                    lastCheckedAliveIndex = -1;
                }
            }

            // ----------------------------------------------------------------
            private class LineTime
            {
                public LineRenderer line;
                public int startFrame;
                public float duration;
                /// <summary>
                /// Uses realtimeSinceStartup, so lifetimes ignore Time.timeScale.
                /// </summary>
                public float startTime;

                public LineTime(LineRenderer line, int startFrame, float duration)
                {
                    this.line = line;
                    this.startFrame = startFrame;
                    this.duration = duration;
                    this.startTime = Time.realtimeSinceStartup;
                }
            }
        }
	}
}
