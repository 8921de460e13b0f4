/*
 * Wraps Unity input so that, in the editor, recorded mouse input can be replayed as a single
 * touch. While recording, each frame's left-button state is stored as a timed touch event. During
 * replay, UpdateReplay moves events that are due into currentTouch, and the static input
 * properties return that touch instead of live input. Debug shortcuts start and stop recording and
 * replay. Level start, win and fail events drive the timer and end a recording. A replay runs only
 * on the level it was recorded on.
 */
using System.Collections.Generic;
using UnityEngine;

public class Input : MonoBehaviour
{
	/// <summary>
	/// One recorded frame: the timer value at capture and the touch built from the mouse.
	/// </summary>
	private class TouchEvent
	{
		public float time;
		public Touch touch;

		/// <summary>
		/// Replay consumes and edits events, so each replay works on copies and recordEvents stays
		/// intact for later runs. Only phase, position, delta position and delta time are carried
		/// over.
		/// </summary>
		public TouchEvent GetCopy()
		{
			TouchEvent t = new TouchEvent()
				{
				time = time,

				touch = new Touch()
					{
					phase = touch.phase,
					position = touch.position,
					deltaPosition = touch.deltaPosition,
					deltaTime = touch.deltaTime
					}
				};

			return t;
		}
	}

	private enum State
	{
		IDLE,
		RECORD,
		REPLAY
	}

	public static Input instance;
	private State state = State.IDLE;
	/// <summary>
	/// Seconds since the last level start. Recording stamps events with it, and replay compares
	/// against it.
	/// </summary>
	private float timer;

	private List<TouchEvent> recordEvents;
	private List<TouchEvent> replayEvents;
	/// <summary>
	/// The level number when recording began; StartReplaying refuses to replay anywhere else.
	/// </summary>
	private int recordingLevel;

	/// <summary>
	/// touchDown and currentTouch are the replayed state that the static input members return while
	/// replaying in the editor.
	/// </summary>
	private bool touchDown;
	private Touch currentTouch;

	/// <summary>
	/// Becomes true when a recording is stopped, which lets StartReplaying skip LoadRecording
	/// unless a reload is forced.
	/// </summary>
	private bool recordingLoaded;

	private void Awake()
	{
		Singleton.Singleton.SetInstance(this, ref instance);
	}

	void Start()
	{
		state = State.IDLE;

		// Listen to events
		EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
		EventManager.instance.AddListener<Events.Progression.Start>(this, OnStart);
		EventManager.instance.AddListener<Events.Progression.Win>(this, OnWin);
		EventManager.instance.AddListener<Events.Progression.Fail>(this, OnFail);

		if (App.GetShortcutsConfig().inputRecording)
		{
			// Input recording
			DebugShortcuts.Add(KeyCode.X, "Start recording input", StartRecording, null);
			// The second handler passes forceLoad as true.
			DebugShortcuts.Add(KeyCode.Z, "Start replaying input", delegate { StartReplaying(); }, delegate { StartReplaying(true); });
		}

		recordingLoaded = false;
	}

	private void OnInit()
	{
		// Restart replay after a reset
		if (state == State.REPLAY)
			state = State.IDLE;
	}

	private void OnStart()
	{
		timer = 0;
	}

	private void OnWin()
	{
		OnEnd(true);
	}

	private void OnFail()
	{
		OnEnd(false);
	}

	/// <summary>
	/// A win or fail ends a running recording and passes the outcome on. In any other state these
	/// events do nothing here.
	/// </summary>
	private void OnEnd(bool win)
	{
		if (state == State.RECORD)
			StopRecording(win);
	}

	private void StopRecording(bool win = true)
	{
		SaveRecording(win);
		recordingLoaded = true;

		state = State.IDLE;
		Debug.Log("Recording finished");
	}

	/// <summary>
	/// Works as a toggle: pressing the shortcut during a recording stops it instead of starting a
	/// new one.
	/// </summary>
	private void StartRecording()
	{
		// Stop the recording
		if (state == State.RECORD)
		{
			StopRecording();
			return;
		}

		state = State.RECORD;
		// Asked through MessageManager, which returns 0 when no "CommonLevel" handler is
		// registered.
		recordingLevel = MessageManager.instance.AskInt("CommonLevel");

		// Restart level
		EventManager.instance.Call<Events.Progression.Start>();

		// A fresh list for each take, so the previous recording is discarded.
		recordEvents = new List<TouchEvent>();
		state = State.RECORD;

		// Captures the first frame immediately instead of waiting for the next Update.
		UpdateRecord();
		Debug.Log("Recording started");
	}

	private void StartReplaying(bool forceLoad = false)
	{
		// Replay normally reuses the recording kept in memory. A forced load or an empty session
		// goes through LoadRecording, and the method returns unless that leaves recordingLoaded
		// true.
		if (!recordingLoaded || forceLoad)
		{
			LoadRecording();
			if (!recordingLoaded)
				return;
		}

		// On a mismatch the level is switched through the console and the method returns, so the
		// shortcut has to be pressed again on that level.
		if (MessageManager.instance.AskInt("CommonLevel") != recordingLevel)
		{
			// Need to go back to the level we were recording on
			DebugConsole.Execute("level " + recordingLevel);
			return;
		}

		state = State.REPLAY;

		replayEvents = new List<TouchEvent>();
		for (int i = 0; i < recordEvents.Count; ++i)
			replayEvents.Add(recordEvents[i].GetCopy());

		// Start the level
		EventManager.instance.Call<Events.Progression.Start>();

		Debug.Log("Replaying");
	}

	void Update()
	{
		// The timer runs in every state, and OnStart zeroes it on level start, so recorded and
		// replayed times share the same origin.
		timer += Time.deltaTime;

		switch (state)
		{
		case State.RECORD:
			UpdateRecord();
			break;

		case State.REPLAY:
			UpdateReplay();
			break;
		}
	}

	private void UpdateRecord()
	{
		// The press frame is tested before the hold because the button also counts as held on that
		// frame. A frame with no press, hold or release is stored as Stationary. Only button 0 is
		// recorded.
		if (UnityEngine.Input.GetMouseButtonDown(0))
			AddTouchEvent(TouchPhase.Began);

		else if (UnityEngine.Input.GetMouseButton(0))
			AddTouchEvent(TouchPhase.Moved, true);

		else if (UnityEngine.Input.GetMouseButtonUp(0))
			AddTouchEvent(TouchPhase.Ended);

		else
			AddTouchEvent(TouchPhase.Stationary);
	}

	private void UpdateReplay()
	{
		// Once every event is consumed, currentTouch keeps the last replayed touch.
		if (replayEvents.Count == 0)
			return;

		List<TouchEvent> currentEvents = new List<TouchEvent>();
		// Consumes every event whose time has passed, as several may fall within one slower frame,
		// up to a press or release, which later events would hide; those wait for the next frame.
		while (replayEvents.Count > 0 && timer >= replayEvents[0].time)
		{
			// Example: at timer 1.00 with events at 0.96 Moved, 0.98 Began and 0.99 Moved, the
			// first two are taken and the Began is replayed; the 0.99 event waits for a later
			// frame.
			TouchPhase phase = replayEvents[0].touch.phase;
			currentEvents.Add(replayEvents[0]);
			replayEvents.RemoveAt(0);
			if (phase == TouchPhase.Began || phase == TouchPhase.Ended)
				break;
		}

		if (currentEvents.Count > 0)
		{
			// Check if there are only Moved events
			// If there are, need to accumulate the deltaPosition, because the game gets input every frame
			// and at a lower frequency than the framerate that input was recorded at
			bool onlyMovedEvents = true;
			Vector2 deltaPosition = Vector2.zero;
			for (int i = 0; i < currentEvents.Count; ++i)
			{
				if (currentEvents[i].touch.phase != TouchPhase.Moved)
				{
					onlyMovedEvents = false;
					break;
				}
				deltaPosition += currentEvents[i].touch.deltaPosition;
			}

			var e = currentEvents[currentEvents.Count - 1];   // ignore all but most recent event
			// Example: Moved deltas of (2,0) and (3,1) taken in one frame are replayed as a single
			// Moved with delta (5,1). If any other phase is present, the last event keeps its own
			// delta.
			if (currentEvents.Count > 1 && onlyMovedEvents)
					e.touch.deltaPosition = deltaPosition;

			currentTouch = e.touch;

			// Frames without the button are recorded as Stationary, and a held button as Moved.
			touchDown = currentTouch.phase == TouchPhase.Began || currentTouch.phase == TouchPhase.Moved;
		}
	}

	private void AddTouchEvent(TouchPhase phase, bool hasDelta = false)
	{
		// touch is a struct field, not a property, so its members can be set in place on the new
		// event.
		TouchEvent e = new TouchEvent();

		e.time = timer;

		e.touch.phase = phase;
		e.touch.position = UnityEngine.Input.mousePosition;

		if (hasDelta)
		{
			// The delta is measured from the position of the previously recorded event, so this
			// branch relies on the list already holding an event.
			e.touch.deltaPosition = e.touch.position - recordEvents[recordEvents.Count - 1].touch.position;
			e.touch.deltaTime = Time.deltaTime;
		}

		recordEvents.Add(e);
	}

	//
	// INPUT METHODS
	//
	public static int touchCount
	{
		get
		{
			// Outside the editor, live input is used in every state. During editor replay, a held
			// button reports exactly one touch.
			if (Application.isEditor && instance.state == State.REPLAY)
			{
				if (instance.touchDown)
					return 1;
				else
					return 0;
			}
			return UnityEngine.Input.touchCount;
		}
	}

	public static Touch[] touches
	{
		get
		{
			if (Application.isEditor && instance.state == State.REPLAY)
			{
				if (instance.touchDown)
					return new Touch[] { instance.currentTouch };
				else
					return new Touch[0];
			}
			return UnityEngine.Input.touches;
		}
	}

	public static Touch GetTouch(int index)
	{
		// During replay the index is ignored and the single replayed touch is returned.
		if (Application.isEditor && instance.state == State.REPLAY)
			return instance.currentTouch;
		return UnityEngine.Input.GetTouch(index);
	}

	public static Vector2 mousePosition
	{
		get
		{
			if (Application.isEditor && instance.state == State.REPLAY)
				return instance.currentTouch.position;
			return UnityEngine.Input.mousePosition;
		}
	}

	public static bool GetMouseButton(int button)
	{
		if (Application.isEditor && instance.state == State.REPLAY)
			return instance.currentTouch.phase == TouchPhase.Began || instance.currentTouch.phase == TouchPhase.Moved;
		return UnityEngine.Input.GetMouseButton(button);
	}

	public static bool GetMouseButtonDown(int button)
	{
		if (Application.isEditor && instance.state == State.REPLAY)
			return instance.currentTouch.phase == TouchPhase.Began;
		return UnityEngine.Input.GetMouseButtonDown(button);
	}

	public static bool GetMouseButtonUp(int button)
	{
		if (Application.isEditor && instance.state == State.REPLAY)
			return instance.currentTouch.phase == TouchPhase.Ended;
		return UnityEngine.Input.GetMouseButtonUp(button);
	}

	/// <summary>
	/// Keys and axes are always read live, even during replay.
	/// </summary>
	public static bool GetKey(KeyCode key)
	{
		return UnityEngine.Input.GetKey(key);
	}

	public static bool GetKeyDown(KeyCode key)
	{
		return UnityEngine.Input.GetKeyDown(key);
	}

	public static bool GetKeyUp(KeyCode key)
	{
		return UnityEngine.Input.GetKeyUp(key);
	}

	public static float GetAxis(string axis)
	{
		return UnityEngine.Input.GetAxis(axis);
	}

	//
	// IO
	//
	private void SaveRecording(bool win)
	{
	}

	private void LoadRecording()
	{
	}
}
