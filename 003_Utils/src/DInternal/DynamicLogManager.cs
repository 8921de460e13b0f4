/*
 * Shows up to sixteen live log lines on a UI canvas, each redrawn every frame from a
 * string-producing delegate. The first AddLog call finds the canvas children, starts the refresh
 * coroutine and turns on the dedicated camera. The list of logs and the list of texts stay
 * index-aligned, and AddLog returns that shared index, which SetColor uses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Singleton;
using TMPro;
using UnityEngine;

namespace DInternal
{
	public class DynamicLogManager : MonoBehaviour
	{
		public static DynamicLogManager instance;

		private const int MAX_LOG_COUNT = 16;

		private List<Func<string>> logs;
		private List<TextMeshProUGUI> texts;
		private GameObject textPrefab;
		private Transform logsParent;
		private Camera camera;

		// ----------------------------------------------------------------
		void Awake()
		{
			this.SetInstance(ref instance);

			// The camera stays off until the first log arrives, in Init.
			camera = transform.Find("DynamicLogCamera").GetComponent<Camera>();
			camera.enabled = false;
		}

		// ----------------------------------------------------------------
		private void Init()
		{
			if (logs != null)
			{
				return;
			}

			logs = new List<Func<string>>();
			texts = new List<TextMeshProUGUI>();
			logsParent = transform.Find("DynamicLogCanvas/Logs");
			logsParent.GetComponent<SafeAreaUiElement>().Adjust();
			logsParent.gameObject.SetActive(true);
			// The first child is both the instantiation template and the text used for the first
			// log.
			textPrefab = logsParent.GetChild(0).gameObject;
			StartCoroutine(UpdateTexts());

			camera.enabled = true;
		}

		// ----------------------------------------------------------------
		public int AddLog(Func<string> log)
		{
			return AddLog(log, Color.white);
		}

		// ----------------------------------------------------------------
		public int AddLog(Func<string> log, Color color)
		{
			Init();

			TextMeshProUGUI text;

			if (logs.Count == 0)
			{
				text = textPrefab.GetComponent<TextMeshProUGUI>();
			}
			else if (logs.Count < MAX_LOG_COUNT)
			{
				text = Instantiate(textPrefab, logsParent).GetComponent<TextMeshProUGUI>();
			}
			else
			{
				// Once full, the oldest entry is dropped and the last child takes the new log.
				// With 16 logs, entries 1 to 15 move onto children 0 to 14, so any index returned
				// earlier now points one slot lower.
				text = logsParent.GetChild(logsParent.childCount - 1).GetComponent<TextMeshProUGUI>();
				logs.RemoveAt(0);
				texts.RemoveAt(0);

				// Text references are re-read from the child order after the oldest entry has been
				// removed, and each log's colour moves with it to its new child.
				for (int i = 0; i < logs.Count; i++)
				{
					var child = logsParent.GetChild(i).GetComponent<TextMeshProUGUI>();
					child.color = texts[i].color;
					texts[i] = child;
				}
			}

			text.text = log();
			text.color = color;
			logs.Add(log);
			texts.Add(text);

			return logs.Count - 1;
		}

		// ----------------------------------------------------------------
		public void SetColor(int index, Color color)
		{
			// Out-of-range indices, including ones shifted off by eviction, are ignored.
			if (index < 0 || index > logs.Count - 1)
			{
				return;
			}

			texts[index].color = color;
		}

		// ----------------------------------------------------------------
		private IEnumerator UpdateTexts()
		{
			WaitForEndOfFrame wait = new WaitForEndOfFrame();

			while (true)
			{
				for (int i = 0; i < logs.Count; i++)
				{
					texts[i].text = logs[i]();
				}
				// Every delegate is evaluated once before the first wait and again after each
				// frame.
				yield return wait;
			}
		}
	}
}
