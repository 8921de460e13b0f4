using UnityEngine;
using DG.Tweening;

/// <summary>
/// Floating, rocking key pickup. Its tweens loop forever, so each OnStart replaces the pair running
/// on the model.
/// </summary>
public class KeyController : ReusableObject
{
    private const float Y_MOVEMENT = 0.5f;
    private const float MOVE_DURATION = 2;
    private const float ANGLE_CHANGE = 30;
    private const float ROTATE_DURATION = 1.1560694f;

    private bool initialized;
    private GameObject model;
    private Vector3 initialModelPosition;
    private Vector3 initialModelAngles;

    public bool collected;

    private void Init()
    {
        model = transform.Find("Model").gameObject;
        initialModelPosition = model.transform.localPosition;
        initialModelAngles = model.transform.localEulerAngles;

        initialized = true;
    }

    public override void OnStart()
    {
        // The model lookup and its rest pose are cached once, so later starts bob and rock around
        // the original pose and not a drifted one.
        if (!initialized)
        {
            Init();
        }

        model.transform.DOKill();

        // Starts half the travel below rest so the yoyo spans rest -0.25 to rest +0.25 with
        // Y_MOVEMENT 0.5.
        Vector3 to = new Vector3(initialModelPosition.x, initialModelPosition.y - Y_MOVEMENT / 2f, initialModelPosition.z);
        model.transform.localPosition = to;

        model.transform.DOLocalMoveY(to.y + Y_MOVEMENT, MOVE_DURATION).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        // set the start and end position > -15, +15
        Vector3 startAngles = initialModelAngles;
        // Tilts back by half the swing so the yoyo rotation runs from -15 to +15 degrees around
        // the starting angle.
        startAngles.z -= ANGLE_CHANGE / 2f;

        model.transform.localEulerAngles = startAngles;
        model.transform.DOLocalRotate(new Vector3(startAngles.x, startAngles.y, startAngles.z + ANGLE_CHANGE), ROTATE_DURATION).SetLoops(-1, LoopType.Yoyo).SetEase(Ease.InOutSine);

        base.OnStart();
    }
}
