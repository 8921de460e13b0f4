using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using Utils;

/// <summary>
/// Computer-driven rival racer, moved by a NavMeshAgent. It gathers bricks of its colour on its
/// stage, then takes the best bridge for its colour and walks it piece by piece to the door, so its
/// craftor builds each piece on the way. Out of bricks on the bridge, it goes back to gathering.
/// </summary>
public class NonPlayerCharacter : Character
{
    private const float SPEED = 10f;
    private const float REACH_DISTANCE = 0.5f;
    private const float KNOCKDOWN_INTERVAL = 2f;
    private const int MIN_COLLECT_COUNT = 4;
    private const int MAX_COLLECT_COUNT = 10;

    private enum Task
    {
        COLLECT,
        BUILD,
        BLOCKED
    }

    private NavMeshAgent agent;
    private Task task;
    private int collectTarget;
    private CraftableBridge bridge;
    private CraftPiece targetPiece;
    private bool onBridge;
    private float speedCoefficient = 1f;

    private void Start()
    {
        base.Start();

        agent = GetComponent<NavMeshAgent>();
        StartCollecting();
    }

    private void Update()
    {
        base.Update();

        bool canMove = GameManager.instance.GetState() == GameManager.State.PLAYING && !won && !failed && controlable &&
                       agent.enabled && ragdollController.ragdollState == RagdollController.RagdollState.ANIMATED;
        if (agent.enabled)
        {
            agent.isStopped = !canMove;
            agent.speed = SPEED * speedCoefficient;
        }

        if (!canMove)
        {
            if (currentState != State.NONE)
                SetState(State.IDLE);
            return;
        }

        if (task == Task.COLLECT)
            UpdateCollect();
        else if (task == Task.BUILD)
            UpdateBuild();

        SetState(agent.hasPath && agent.remainingDistance > REACH_DISTANCE ? State.RUNNING : State.IDLE);
    }

    /// <summary>
    /// Heads for the nearest brick of its colour until it carries its target count, or until none
    /// is left on the stage.
    /// </summary>
    private void UpdateCollect()
    {
        List<Collectible> collectibles = LevelGenerator.instance.LevelStages[currentStage].GetColoredCollectibles(color);
        Collectible nearest = null;
        float nearestDistance = float.MaxValue;
        for (int i = 0; i < collectibles.Count; i++)
        {
            if (!collectibles[i].CanBeCollected(color))
                continue;

            float distance = Vector3.Distance(transform.position, collectibles[i].transform.position);
            if (distance < nearestDistance)
            {
                nearest = collectibles[i];
                nearestDistance = distance;
            }
        }

        if (GetCollectiblesCount() >= collectTarget || (nearest == null && GetCollectiblesCount() > 0))
        {
            StartBuilding();
            return;
        }

        if (nearest != null)
            agent.SetDestination(nearest.transform.position);
    }

    /// <summary>
    /// Walks onto the bridge from its start link, then from piece to piece, then through the door
    /// to its end link.
    /// </summary>
    private void UpdateBuild()
    {
        Vector3 target;
        if (!onBridge)
        {
            target = bridge.StartLink.transform.TransformPoint(bridge.StartLink.startPoint);
            if (IsReached(target))
                onBridge = true;
        }
        else if (targetPiece != null)
        {
            target = targetPiece.transform.position;
            if (IsReached(target))
                targetPiece = bridge.GetNextCraftPiece(targetPiece);
        }
        else
        {
            target = bridge.EndLink.transform.TransformPoint(bridge.EndLink.endPoint);
        }

        agent.SetDestination(target);
    }

    private bool IsReached(Vector3 target)
    {
        Vector3 offset = target - transform.position;
        offset.y = 0;
        return offset.magnitude < REACH_DISTANCE;
    }

    private void StartCollecting()
    {
        task = Task.COLLECT;
        collectTarget = Random.Range(MIN_COLLECT_COUNT, MAX_COLLECT_COUNT + 1);
    }

    private void StartBuilding()
    {
        task = Task.BUILD;
        bridge = DRandom.Random(LevelGenerator.instance.LevelStages[currentStage].GetBestBridgesForColor(color));
        targetPiece = bridge.GetNextCraftPiece(null);
        onBridge = false;
    }

    protected override float GetAnimatorSpeed()
    {
        return 1f;
    }

    public override float GetKnockdownInterval()
    {
        return KNOCKDOWN_INTERVAL;
    }

    /// <summary>
    /// Out of bricks on a bridge: back to gathering.
    /// </summary>
    protected override void OnCollectiblesFinished()
    {
        if (task == Task.BUILD)
            StartCollecting();
    }

    protected override void OnBridgeDoorPassed(Vector3 position)
    {
        StartCollecting();
    }

    /// <summary>
    /// Every entry to the next stage is taken, so the racer stops where it is.
    /// </summary>
    protected override void OnAllBridgesBlocked()
    {
        task = Task.BLOCKED;
        if (agent.enabled)
            agent.ResetPath();
    }

    protected override void SetMovementComponentActive(bool active)
    {
        agent.enabled = active;
    }

    /// <summary>
    /// A negative or default argument resets the speed to its normal value.
    /// </summary>
    public override void MultiplySpeed(float multiply = -1f)
    {
        speedCoefficient = multiply < 0f ? 1f : multiply;
    }
}
