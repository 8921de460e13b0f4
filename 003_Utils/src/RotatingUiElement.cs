/*
 * Spins the element endlessly around Z, one full turn every period seconds, ignoring time scale.
 * Rotation waits until ResourceManager reports loading done, and the angle seen on the first start
 * is kept so each enable and disable returns the element to it.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;

public class RotatingUiElement : MonoBehaviour
{
    [SerializeField]
    private float period = 8f;
    [SerializeField]
    private bool clockWise = true;
    /// <summary>
    /// −1 marks the angle as not yet captured; localEulerAngles.z never yields a negative value, so
    /// the two cannot clash.
    /// </summary>
    private float initialAngle = -1;
    private Tweener rotationTweener = null;

    private void OnEnable()
    {
        StartCoroutine(OnEnableInternal());
    }

    private IEnumerator OnEnableInternal()
    {
        while (ResourceManager.instance == null || !ResourceManager.instance.IsLoadingDone())
        {
            yield return 0;
        }
        if (initialAngle == -1)
        {
            initialAngle = transform.localEulerAngles.z;
        }
        rotationTweener?.Kill();
        var localEulerAngles = transform.localEulerAngles;
        localEulerAngles.z = initialAngle;
        transform.localEulerAngles = localEulerAngles;
        // Incremental loops keep adding a full turn each pass, so the spin never snaps back.
        rotationTweener = transform.DOLocalRotate(new Vector3(0, 0, clockWise ? -360 : 360), period, RotateMode.LocalAxisAdd).SetLoops(-1, LoopType.Incremental).SetEase(Ease.Linear).SetUpdate(true);
    }

    void OnDisable()
    {
        rotationTweener?.Kill();
        if (initialAngle != -1)
        {
            Vector3 localEuler = new Vector3(0, 0, initialAngle);
            transform.localEulerAngles = localEuler;
        }
    }
}
