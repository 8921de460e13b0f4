using UnityEngine;

/// <summary>
/// Static-access joystick driven by a single tracked touch; every static accessor reads the
/// singleton, so none may be used before Start has assigned it and its config.
/// </summary>
public class DJoystick : MonoBehaviour
{
	// CONFIG (static)
	[System.Serializable]
	public class Config
	{
		public bool enabled;      // Enabled
		public bool show;         // Show
		public bool alwaysShow;   // Show all the time
		public bool dynamic = true; // Dynamic (start the analog stick position following)
		public float radius = 50f; // Radius of the analogue stick
		public float deadZone = 0.1f; // % of deadzone (0..1)
		public float alpha = 1f;  // alpha of the key display (0..1)
	}

	// Singleton instance
	private static DJoystick instance;

	// Config of the analog
	private DJoystick.Config config;

	// Pointer Id
	private int pointerId;

	// Is the button / mouse pressed down?
	private bool mouseDown;

	// Is the mouse being dragged after mouse down
	private bool mouseDrag;

	// Pressed varible for gamepad input
	private bool mousePressed;

	// Pointer start position
	private Vector2 pointerStartPosition;

	// Keeping track of our pointer fixed position when analog is active in fixed mode
	private Vector2 pointerEndPosition;

	// Store the new movement data.  Normalised and not normalised.
	private Vector2 pointerMovement, pointerMovementNormalized;

	// Keep track of the previous Gamepad Analog Stick Value
	private Vector2 previousGamepadStickValue;

	// Hides the joystick before gameplay starts
	private bool hidden;

	/*-----------*/
	/* Interface */
	/*-----------*/

	// GET
	public static bool Enabled { get { return instance.config.enabled; } }
	public static bool Visible { get { return Enabled && instance.config.show && !instance.hidden; } }
	public static bool AlwaysVisible { get { return Enabled && instance.config.show && instance.config.alwaysShow && !instance.hidden; } }
	public static float Alpha { get { return instance.config.alpha; } }
	public static bool Down { get { return instance.IsDown(); } }
	public static bool Pressed { get { return instance.IsPressed(); } }
	public static bool Dragging { get { return instance.mouseDrag; } }
	public static Vector2 Get { get { return instance.pointerMovement; } }
	public static Vector2 Normalized { get { return instance.pointerMovementNormalized; } }
	public static Vector2 StartPosition { get { return instance.pointerStartPosition; } }
	public static Vector2 EndPosition { get { return instance.pointerEndPosition; } }
	public static float Radius { get { return instance.config.radius; } }
	public static bool AlwaysShow { get { return instance.config.alwaysShow; } }

	// SET
	public static void Show() { instance.hidden = false; }
	public static void Hide() { instance.hidden = true; }

	/*------------*/
	/* USER INPUT */
	/*------------*/

	void Start()
	{
		// Set instance
		Singleton.Singleton.SetInstance(this, ref instance);

		// Get config
		config = App.GetJoystickConfig();

		// Add event listener
		EventManager.instance.AddListener<Events.Core.PreUpdate>(this, OnPreUpdate);
	}
	private void OnPreUpdate()
	{
		if (!config.enabled)
			return;

		// Get real radius and deadzone values
		float radius = config.radius * (Screen.height / 1280f);
		// Dead zone is a fraction of the scaled radius, e.g. 0.1 of 75 gives 7.5 pixels of travel
		// before a drag starts.
		float deadZone = config.deadZone * radius;

		// Reset data

		// User released the touch while we were tracking it
		if (!IsPointerDown() && mouseDown)
			ResetData();

		// User released the touch, forget the tracked pointer
		if (!IsPointerDown() && pointerId != -1)
			pointerId = -1;

		// Both branches below leave this false, so every later "!skip" test currently passes.
		bool skip = false;

		// Pointer (touch or mouse) is down
		if (IsPointerDown() && mouseDown)
		{
			// Pressed stays true for exactly one update after the touch begins, then clears here.
			if (mousePressed)
				mousePressed = false;

			skip = false;
		}
		else
		{
			skip = false;
		}

		// Check for pointer down
		if (pointerId == -1)
			pointerId = GetPointerId();

		// Update pointer end if down
		if (IsPointerDown() && !skip)
			pointerEndPosition = GetPointerPosition();

		// Setup start position on mouse down.
		if (!mouseDown && IsPointerDown() && !skip)
		{
			pointerStartPosition = GetPointerPosition();
			mouseDown = true;
			mousePressed = true;
		}

		// Process pointer position after mouse down
		else if (IsPointerDown() && mouseDown && !skip)
		{
			// Validate whether it's a drag or a click based on delta distance
			if (Vector2.Distance(pointerStartPosition, GetPointerPosition()) >= deadZone)
			{
				// Enter drag mode, so OnMouseUp does not reset position
				mouseDrag = true;

				// Restrict it to radius
				{
					// Keeps the stick within one radius of its anchor: dynamic mode drags the
					// anchor behind the finger, fixed mode clamps only the displayed end position.
					if (Vector2.Distance(GetPointerPosition(), pointerStartPosition) > radius)
					{
						// Get direction
						Vector2 direction = (pointerStartPosition - GetPointerPosition()).normalized;

						if (config.dynamic)
							pointerStartPosition = GetPointerPosition() + direction * radius;
						else
							pointerEndPosition = pointerStartPosition - direction * radius;
					}
				}

				// Update movement values
				Vector2 origin = (GetPointerPosition() - pointerStartPosition);
				// Rebuilding the direction from the angle gives a unit vector; a zero offset
				// yields atan2(0,0) = 0, i.e. pointing right, but this branch is only reached past
				// the dead zone.
				float angle = Mathf.Atan2(origin.y, origin.x);
				pointerMovementNormalized = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
				pointerMovementNormalized.Normalize();

				// Magnitude is capped at the radius and scaled to 0..1, e.g. 100 pixels of travel
				// with a 75 radius gives 1, 30 pixels gives 0.4.
				float distance = Mathf.Min(radius, origin.magnitude) / radius;
				pointerMovement = pointerMovementNormalized * distance;
			}

			// Otherwise reset values cause it's just a single tap (or we havent dragged far enough)
			else
			{
				mouseDrag = false;
				pointerMovement = Vector2.zero;
				pointerMovementNormalized = Vector2.zero;
			}
		}

		// Reset position if up
		if (!IsPointerDown())
			ResetPointerPosition();
	}

	// Reset
	private void ResetPointerPosition()
	{
		// Idle anchor sits horizontally centred, a fifth of the way up from the bottom of the
		// screen.
		pointerStartPosition = new Vector2(Screen.width / 2f, Screen.height / 5f);
		pointerEndPosition = pointerStartPosition;
	}
	private void ResetData()
	{
		mouseDown = false;
		mouseDrag = false;
		mousePressed = false;
		// Forgetting the finger lets the next update adopt whichever touch is active first.
		pointerId = -1;

		// Also clear the new analog movement values
		pointerMovement = Vector2.zero;
		pointerMovementNormalized = Vector2.zero;
	}

	// Find the correct joystick touch ID to track (cause they can be stopped and started)
	private int GetPointerId()
	{
		// Returns -1 when there are no touches or only ended or cancelled ones, which callers
		// treat as "no pointer".
		if (Input.touchCount == 0)
			return -1;

		// Find the correct pointer ID
		Touch[] touches = Input.touches;
		// Picks the first live touch in array order, not necessarily the newest finger.
		for (int i = 0; i < touches.Length; i++)
			if (touches[i].phase == TouchPhase.Began ||
				touches[i].phase == TouchPhase.Stationary ||
				touches[i].phase == TouchPhase.Moved)
				return touches[i].fingerId;

		return -1;
	}

	// Is the pointer location active / pressed in some way?
	private bool IsPointerDown()
	{
		// No touches => not down
		if (Input.touchCount == 0)
			return false;

		// Compare current touch ID only
		Touch[] touches = Input.touches;
		// Only the tracked finger counts, so a second finger cannot take over the stick while the
		// first is held.
		for (int i = 0; i < touches.Length; i++)
			if (touches[i].fingerId == pointerId)
				if (touches[i].phase == TouchPhase.Began ||
					touches[i].phase == TouchPhase.Stationary ||
					touches[i].phase == TouchPhase.Moved)
					return true;

		return false;
	}

	// Get the current pointer position
	private Vector2 GetPointerPosition()
	{
		// No touch => zero
		if (Input.touchCount == 0)
			return Vector3.zero;

		// Find the correct pointer ID
		Touch[] touches = Input.touches;
		for (int i = 0; i < touches.Length; i++)
			if (touches[i].fingerId == pointerId)
				if (touches[i].phase == TouchPhase.Began ||
					touches[i].phase == TouchPhase.Stationary ||
					touches[i].phase == TouchPhase.Moved)
					return touches[i].position;

		// Yields zero if the tracked finger is gone, so callers check IsPointerDown first to avoid
		// snapping to the screen origin.
		return Vector3.zero;
	}

	// Joystick alt.
	private bool IsDown()
	{
		return mouseDown;
	}
	private bool IsPressed()
	{
		return mousePressed;
	}
}
