/*
 * Runs startup steps one at a time, then runs deferred actions at a slow, steady rate during play.
 * Steps join the loading queue either by numeric priority, inserted at once, or by named
 * dependencies, which are held in toBeSorted and ordered topologically when ProcessLoadingQueue
 * starts the loading coroutine. That coroutine runs one action per short real-time wait and logs
 * failures instead of stopping. It sets loadingDone only after the queue is empty and any cloud
 * save manager's initial wait has finished.
 */
#nullable disable
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using Events.Core;

public class ResourceManager : MonoBehaviour
{
    public static ResourceManager instance;

	private const int LOADING_QUEUE_BATCH_SIZE = 1;

	private const float LOADING_QUEUE_UPDATE_INTERVAL = 0.01f;

	private const int RUNTIME_QUEUE_UPDATE_INTERVAL_FRAMES = 2;

	private List<LoadingQueueElement> loadingQueue;
	private List<Action> runtimeQueue;
	private List<LoadingQueueElement> toBeSorted;
	/// <summary>
	/// Only set true at the very end of ProcessLoadingQueueInternal; from then on
	/// GetLoadingProgress reports 1.
	/// </summary>
	private bool loadingDone;

	private int loadingStepCount;
	private int loadingStepsFinished;
	private List<string> loadingTimeMessages;
	private float totalLoadingTime;
	private int loadingQueueSize;

	private void Awake()
	{
		Singleton.Singleton.SetInstance(this, ref instance);

		loadingQueue = new List<LoadingQueueElement>();
		runtimeQueue = new List<Action>();
		toBeSorted = new List<LoadingQueueElement>();

		loadingDone = false;
	}

	private void Start()
	{
		EventManager.instance.AddListener<End>(this, OnEnd);

		StartCoroutine(ProcessRuntimeQueue());
	}

	public void AddToLoadingQueue(Action action, Type type, uint priority)
	{
		AddToLoadingQueue(action, type.ToString(), priority);
	}

	/// <summary>
	/// Inserts before the first entry with a lower priority, so higher values run earlier and equal
	/// values keep their arrival order. Example: with priorities [1000, 500], adding 500 lands at
	/// index 2 and adding 800 at index 1.
	/// </summary>
	public void AddToLoadingQueue(Action action, string name, uint priority)
    {
        LoadingQueueElement newElement = new LoadingQueueElement(action, name, null, priority);
        int insertIndex = loadingQueue.Count;
        for (int i = 0; i < loadingQueue.Count; i++)
        {
            if (loadingQueue[i].priority < priority)
            {
                insertIndex = i;
                break;
            }
        }
        loadingQueue.Insert(insertIndex, newElement);
    }

	public void AddToLoadingQueue(Action action, Type type)
	{
		AddToLoadingQueue(action, type.ToString(), null);
	}

	public void AddToLoadingQueue(Action action, string name)
	{
		AddToLoadingQueue(action, name, null);
	}

	public void AddToLoadingQueue(Action action, Type type, LoadingDependency[] dependencies)
	{
		AddToLoadingQueue(action, type.ToString(), dependencies);
	}

	/// <summary>
	/// Entries added here only get an order when loading starts; each waits for the named steps it
	/// depends on, and the sorted list is appended after any entries already placed by priority.
	/// </summary>
	public void AddToLoadingQueue(Action action, string name, LoadingDependency[] dependencies)
	{
		string[] dependencyNames = new string[dependencies != null ? dependencies.Length : 0];
		if (dependencies != null)
        {
            for (int i = 0; i < dependencies.Length; i++)
            {
				dependencyNames[i] = dependencies[i].name;
            }
        }

		LoadingQueueElement newQueueElement = new LoadingQueueElement(action, name, dependencyNames, 0);
		toBeSorted.Add(newQueueElement);
	}

	public void ProcessLoadingQueue()
	{
		loadingDone = false;
		StartCoroutine(ProcessLoadingQueueInternal());
	}

	public bool IsLoadingDone()
	{
		return loadingDone;
	}

	public void AddToRuntimeQueue(Action action)
	{
		runtimeQueue.Add(action);
	}

	public float GetLoadingProgress()
	{
		if (loadingDone)
		{
			return 1;
		}
		if ((float)loadingStepCount == 0)
		{
			return 0;
		}
		// Example: 4 steps with 1 finished gives 0.25; the value stays below 1 during the cloud
		// save wait until loadingDone is set.
		return (float)loadingStepsFinished / (float)loadingStepCount;
	}

	public static int GetLoadingUpdateIntervalFrameCount()
	{
		// Number of frames that fit into the 0.01 s interval, at least 1: at 60 fps the ratio
		// truncates to 0, so 1 is returned, while at 200 fps it gives 2.
		return Mathf.Max(1, (int)(LOADING_QUEUE_UPDATE_INTERVAL / GameTime.UnscaledDeltaTime));
	}

	private void OnEnd()
	{
		// Replaces the list rather than clearing it, which drops every pending runtime action;
		// ProcessRuntimeQueue reads the field again after its wait and sees the empty list.
		runtimeQueue = new List<Action>();
	}

	private class LoadingQueueElement
    {
		public Action action;
		public string name;
		public string[] dependencies;
		public uint priority;

		public LoadingQueueElement(Action action, string name, string[] dependencies, uint priority)
        {
			this.action = action;
			this.name = name;
			this.dependencies = dependencies;
			this.priority = priority;
        }
    }

	private IEnumerator ProcessLoadingQueueInternal()
	{
		// caution: don't use GameTime stuff here, because this code must run before GameTime.Awake

		Dictionary<string, int> indexTable = new Dictionary<string, int>();
		for (int i = 0; i < toBeSorted.Count; i++)
        {
			LoadingQueueElement newQueueElement = toBeSorted[i];
			// Names must be unique: a duplicate throws here, which ends the coroutine before any
			// step runs, so loadingDone stays false.
			if (indexTable.ContainsKey(newQueueElement.name))
            {
                throw new Exception("Duplicate loading element: " + newQueueElement.name + " - The first one will be processed");
            }
			indexTable.Add(newQueueElement.name, i);
		}

		TopologicalSort.Graph graph = new TopologicalSort.Graph(indexTable.Count);

		for (int i = 0; i < toBeSorted.Count; i++)
        {
			LoadingQueueElement newQueueElement = toBeSorted[i];
			int toIndex = indexTable[newQueueElement.name];
			if (newQueueElement.dependencies != null)
            {
				foreach (string dependencyName in newQueueElement.dependencies)
                {
					if (!indexTable.ContainsKey(dependencyName))
                    {
						Debug.LogError("ResourceManager: dependency " + dependencyName + " not found for " +
							newQueueElement.name);
						continue;
                    }
					int fromIndex = indexTable[dependencyName];
					// The edge goes from the dependency to the dependent, so the dependency sorts
					// first; an unknown dependency name was logged above and adds no edge.
					graph.AddEdge(fromIndex, toIndex);
				}
			}
        }

        List<int> sortedIndices = graph.TopologicalSort();
        for (int i = 0; i < sortedIndices.Count; i++)
        {
            loadingQueue.Add(toBeSorted[sortedIndices[i]]);
        }
        toBeSorted = null;

        if (CloudSaveManagerBase.instance)
		{
			CloudSaveManagerBase.instance.LoadAll(false);
		}

		// With a batch size of 1 this equals the entry count, so 12 entries give 12 steps.
		loadingStepCount = (int)Mathf.Ceil((float)loadingQueue.Count / LOADING_QUEUE_BATCH_SIZE);
		loadingStepsFinished = 0;
		loadingTimeMessages = new List<string>();
		totalLoadingTime = 0;
		loadingQueueSize = loadingQueue.Count;

		while (loadingQueue.Count > 0)
		{
			for (int i = 0; i < LOADING_QUEUE_BATCH_SIZE; i++)
			{
				LoadSingleStepOfLoadingQueue();
				loadingStepsFinished++;
				if (loadingQueue.Count == 0)
				{
					break;
				}
			}

			yield return new WaitForSecondsRealtime(LOADING_QUEUE_UPDATE_INTERVAL);
		}

		LogTimes();

		if (CloudSaveManagerBase.instance)
        {
			yield return StartCoroutine(CloudSaveManagerBase.instance.InitialWait());
		}

		loadingDone = true;
	}

	private void LoadSingleStepOfLoadingQueue()
	{
		try
		{
			// A throwing step is logged and still removed below, so one failure does not stall
			// loading.
			loadingQueue[0].action();
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
		loadingQueue.RemoveAt(0);
	}

	private void LogTimes()
	{
	}

	private IEnumerator ProcessRuntimeQueue()
	{
		WaitForEndOfFrame wait = new WaitForEndOfFrame();
		while (true)
		{
			// Each pass yields for two end-of-frame waits and then runs at most one action, so a
			// backlog of n actions takes about 2n frames.
			if (runtimeQueue.Count > 0)
			{
				for (int i = 0; i < RUNTIME_QUEUE_UPDATE_INTERVAL_FRAMES; i++)
				{
					yield return wait;
				}

				// The End event may have emptied the queue during the wait.
				if (runtimeQueue.Count == 0)
				{
					continue;
				}

				try
				{
					runtimeQueue[0].Invoke();
				}
				catch (Exception e)
				{
					// don't break everything if one element breaks
					Debug.LogException(e);
				}
				runtimeQueue.RemoveAt(0);
			}
			else
			{
				for (int i = 0; i < RUNTIME_QUEUE_UPDATE_INTERVAL_FRAMES; i++)
				{
					yield return wait;
				}
			}
		}
	}
}
