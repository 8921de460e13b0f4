/*
 * Places the camera on a sphere around a target and moves it in response to game events and
 * per-frame following. Start registers the event handlers and caches the camera's far clip plane.
 * OnInit resets the camera to a pose around the origin. SetTarget snaps or tweens the camera to
 * the target. LateUpdate then follows the target while the game is playing or has been won or
 * failed, easing only the vertical movement. GetPosition and GetAngle read the target's position,
 * so a target must be set first.
 */
using DG.Tweening;
using UnityEngine;

public class CameraController : MonoBehaviour
{
	public float distance;
	public float vertical;
	public float horizontal;
	public float verticalOffset;
    public Vector3 endOffset;
    float initialFarClipPlane;
    float initialViewSize;
    Transform target;
    Camera cam;

    [SerializeField]
    Material material;

    void Start()
	{
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
        EventManager.instance.AddListener<Events.Progression.Revive>(this, OnRevive);
        EventManager.instance.AddListener<Events.UI.WorldOccluded>(this, OnWorldOccluded);
        EventManager.instance.AddListener<Events.UI.WorldNoLongerOccluded>(this, OnWorldNoLongerOccluded);
        EventManager.instance.AddListener<Events.Skins.SkinPreviewStart>(this, OnSkinPreviewStart);
        EventManager.instance.AddListener<Events.Skins.SkinPreviewEnd>(this, OnSkinPreviewEnd);

        cam                     = GetComponent<Camera>();
        initialFarClipPlane     = cam.farClipPlane;
        initialViewSize         = cam.orthographicSize;
    }

    void OnInit()
    {
        // Kills running tweens so an earlier SetTarget animation cannot pull the camera away from
        // the reset pose.
        transform.DOKill();
        StopAllCoroutines();
        transform.position = GetInitialPosition(0);
        transform.localEulerAngles = GetInitialAngle(0);
    }

    void Update()
    {
        PaletteManager.instance.OnConfigChanged();
    }

    public void SetTarget(Transform target, bool animate = true)
    {
		this.target = target;

        if (animate)
        {
            // The tween aims at the target pose as it is when this call is made; LateUpdate
            // follows any later movement.
            transform.DOLocalMove(GetPosition(), 0.5f);
            transform.DOLocalRotate(GetAngle(), 0.5f);
        }
        else
        {
            transform.position = GetPosition();
            transform.localEulerAngles = GetAngle();
        }
    }

    void LateUpdate()
    {
        GameManager.State currentGameState = GameManager.instance.GetState();
        bool isGameStarted = (currentGameState == GameManager.State.PLAYING);
        bool isGameEnded = (currentGameState == GameManager.State.WON || currentGameState == GameManager.State.FAILED);
        
        // Following stops once the player has failed, so the camera stays where it was.
        if ((isGameStarted || isGameEnded)
            && (LevelGenerator.instance.Player)
            && (target) 
            && (!LevelGenerator.instance.Player.failed))
        {
            Vector3 targetPosition = GetPosition();
            Vector3 targetRotation = GetAngle();

            // After a win or fail, endOffset shifts the follow point, and GetHorizontal returns 0,
            // so the camera stops orbiting sideways.
            if (isGameEnded)
                targetPosition += endOffset;

            transform.position = GetSoftMovementPosition(transform.position, targetPosition);
            transform.localEulerAngles = targetRotation;
        }
    }

    void OnRevive()
    {
        StopAllCoroutines();
    }

    void OnWorldOccluded()
    {
        // A far clip distance of 1 culls almost the whole scene while the UI covers it.
        GetComponent<Camera>().farClipPlane = 1;
    }

    void OnWorldNoLongerOccluded()
    {
        GetComponent<Camera>().farClipPlane = this.initialFarClipPlane;
    }

    Vector3 GetSoftMovementPosition(Vector3 currentPosition, Vector3 targetPosition)
    {
        Vector3 result = targetPosition;
        // Only Y is eased, closing 10% of the gap each frame: from 0 toward 10 it goes 1, then
        // 1.9. X and Z snap to the target.
        result.y = currentPosition.y + 0.1f * (targetPosition.y - currentPosition.y);
        return result;
    }

    void OnSkinPreviewStart(Events.Skins.SkinPreviewStart data)
    {
        // Offsets the camera 1000 units along X, away from the level, during the preview.
        transform.position = GetInitialPosition(0) + Vector3.right * 1000;
        transform.localEulerAngles = GetInitialAngle(0);
    }

    void OnSkinPreviewEnd()
    {
        transform.position = GetPosition();
        transform.localEulerAngles = GetAngle();
    }

    Vector3 GetPosition()
    {
        Vector3 targetPosition = this.target.position;
        return GetInitialPosition(targetPosition.x) + targetPosition;
    }

    Vector3 GetAngle()
    {
        return GetInitialAngle(this.target.position.x);
    }

	Vector3 GetInitialPosition(float targetX)
	{
        float horizontal = GetHorizontal(targetX);
        // Uses spherical coordinates, with vertical as the angle from +Y and horizontal as the
        // turn around Y from -Z. For example, vertical 0 puts the camera straight above, at height
        // distance.
        return new Vector3(distance * Mathf.Sin(vertical * Mathf.Deg2Rad) * Mathf.Sin(horizontal * Mathf.Deg2Rad), distance * Mathf.Cos(vertical * Mathf.Deg2Rad), -distance * Mathf.Sin(vertical * Mathf.Deg2Rad) * Mathf.Cos(horizontal * Mathf.Deg2Rad));
	}

	public Vector3 GetInitialAngle(float targetX)
	{
		// A pitch of 90 - vertical aims the camera at the center, so vertical 0 looks straight
		// down. The yaw is the negated azimuth so the camera faces back toward the target.
		return new Vector3(90 - vertical + verticalOffset, -GetHorizontal(targetX), 0);
	}

    public float GetHorizontal(float targetX)
    {
        if (GameManager.instance.GetState() == GameManager.State.WON ||
            GameManager.instance.GetState() == GameManager.State.FAILED)
        {
            return 0;
        }

        const float MAX_ANGLE = 20;
		// targetX is clamped to ±20 and scaled linearly: with horizontal 30, targetX 10 gives 15
		// degrees and targetX 50 gives 30.
		targetX = Mathf.Clamp(targetX, -MAX_ANGLE, MAX_ANGLE);
		return horizontal * targetX / MAX_ANGLE;
    }
}
