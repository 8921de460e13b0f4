using UnityEngine;

/// <summary>
/// Computer-driven rival racer.
/// </summary>
public class NonPlayerCharacter : Character
{
    protected override float GetAnimatorSpeed()
    {
        return 1f;
    }

    public override float GetKnockdownInterval()
    {
        return 0f;
    }

    protected override void OnCollectiblesFinished()
    {
    }

    protected override void OnBridgeDoorPassed(Vector3 position)
    {
    }

    protected override void OnAllBridgesBlocked()
    {
    }

    protected override void SetMovementComponentActive(bool active)
    {
    }

    public override void MultiplySpeed(float multiply = -1f)
    {
    }
}
