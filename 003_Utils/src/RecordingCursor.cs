/*
 * Draws an on-screen pointer that follows the mouse on its own canvas and camera, for example for
 * screen recordings. Start finds the child objects, hides the pointer and shows it at once if the
 * app enables the cursor. It can also register M as a toggle key. ToggleShow fades the pointer in
 * or out, and Update moves it to the mouse and shrinks it while the left button is held.
 */
using DG.Tweening;
using UnityEngine;

public class RecordingCursor : MonoBehaviour
{
	private const float FADE_DURATION = 0.15f;
	private const float PRESSED_SCALE = 0.8f;
	private const float PRESSED_SCALE_DURATION = 0.15f;

	private bool showing;

	private CanvasGroup canvasGroup;
	private RectTransform cursorTransform;
	private bool mouseDown;
	private Tween scaleTween, fadeTween;

	private Canvas canvas;
	private Camera camera;

	// ----------------------------------------------------------------
	void Start()
	{
		canvas = transform.Find("RecordingCursorCanvas").GetComponent<Canvas>();
		camera = transform.Find("RecordingCursorCamera").GetComponent<Camera>();
		// The camera is switched on at the first toggle and then left on.
		camera.enabled = false;

		canvasGroup = canvas.transform.Find("Elements").GetComponent<CanvasGroup>();
		canvasGroup.alpha = 0;
		canvasGroup.blocksRaycasts = false;
		cursorTransform = canvasGroup.transform.Find("Cursor").GetComponent<RectTransform>();

		if (App.IsCursorEnabled())
		{
			ToggleShow();
		}

		if (App.GetShortcutsConfig().recordingCursor)
		{
			DebugShortcuts.Add(KeyCode.M, "Show cursor", ToggleShow, null);
		}
	}

	// ----------------------------------------------------------------
	private void ToggleShow()
	{
		if (!camera.enabled)
		{
			camera.enabled = true;
		}

		showing = !showing;

		// Killing the running fade stops a fade-in and a fade-out from fighting over alpha;
		// SetUpdate(true) makes the tween ignore Time.timeScale.
		fadeTween?.Kill();
		fadeTween = canvasGroup.DOFade(showing ? 1 : 0, FADE_DURATION).SetEase(Ease.Linear).SetUpdate(true);
	}

	// ----------------------------------------------------------------
	private void Update()
	{
		// Tracking keeps running while a fade-out is still visible.
		if (!showing && canvasGroup.alpha == 0)
		{
			return;
		}

		if (Input.GetMouseButtonDown(0))
		{
			mouseDown = true;

			scaleTween?.Kill();
			scaleTween = cursorTransform.DOScale(PRESSED_SCALE, PRESSED_SCALE_DURATION).SetUpdate(true);
		}
		else if (mouseDown && !Input.GetMouseButton(0))
		{
			mouseDown = false;

			scaleTween?.Kill();
			scaleTween = cursorTransform.DOScale(1, PRESSED_SCALE_DURATION).SetUpdate(true);
		}

		cursorTransform.anchoredPosition = ScreenToAnchoredPosition(Input.mousePosition, canvas);
	}

	// ----------------------------------------------------------------
	private static Vector2 ScreenToAnchoredPosition(Vector2 screenPosition, Canvas canvas)
	{
		Vector2 screenSize = new Vector2(Screen.width, Screen.height);
		Vector2 screenHalfSize = screenSize / 2;
		// Gives the offset from the screen centre scaled to canvas units: on a 1920x1080 screen
		// with a 960x540 canvas, mouse (1440,810) maps to (240,135).
		return (screenPosition - screenHalfSize) / screenSize * canvas.GetComponent<RectTransform>().sizeDelta;
	}
}
