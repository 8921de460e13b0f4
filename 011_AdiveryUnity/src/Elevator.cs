/*
 * Carries the player between the base height and the end height. The state cycles DOWN, MOVING_UP,
 * UP, MOVING_DOWN. Entering the trigger near the base starts the ride and parents the player to
 * the moving platform; Completed then unparents them, advances their stage and opens the top door.
 * Touching the trigger near the top while UP releases the player and sends the empty platform back
 * down.
 */
using DG.Tweening;
using UnityEngine;

public class Elevator : MonoBehaviour
{
    /// <summary>
    /// Speed in units per second. Ride time is the end height divided by this, so an end at y 10
    /// takes 2 s.
    /// </summary>
    private const float SPEED = 5f;

    private enum State
    {
        DOWN,
        MOVING_UP,
        UP,
        MOVING_DOWN,
    }

    [SerializeField] private Transform startDoor;
    [SerializeField] private Transform endDoor;
    [SerializeField] private Transform end;
    [SerializeField] private Transform basePart;
    [SerializeField] private int stageChangeCount;
    [SerializeField] private Collider blocker;

    private State currentState;
    private PlayerCharacter player;

    private void OnTriggerEnter(Collider other)
    {
        if (other.GetComponentInParent<PlayerCharacter>())
        {
            // Starts only while resting at the bottom, and only when the player's collider is
            // within 1 unit vertically of the elevator's own position.
            if (currentState == State.DOWN && isEntering(other.transform.position))
            {
                currentState = State.MOVING_UP;
                startDoor.DOScaleX(1, 0.25f).SetEase(Ease.Linear);

                player = other.GetComponentInParent<PlayerCharacter>();
                player.OnElevatorEnter();

                // Moves to the end's world height on the way up; the return instead tweens local Y
                // back to 0.
                basePart.DOMoveY(end.position.y, end.position.y / SPEED).SetEase(Ease.Linear)
                    .OnComplete(Completed);
                player.transform.SetParent(basePart);
            }
            else if (currentState == State.UP && other.GetComponentInParent<PlayerCharacter>() == player &&
                     isExiting(other.transform.position))
            {
                // Clearing player before the ride down means Update and Completed leave the player
                // alone on the way down.
                player = null;
                blocker.enabled = true;
                currentState = State.MOVING_DOWN;
                endDoor.DOScaleX(1, 0.25f).SetEase(Ease.Linear);

                basePart.DOLocalMoveY(0, end.position.y / SPEED).SetEase(Ease.Linear)
                    .OnComplete(Completed);
            }
        }
    }

    void Update()
    {
        if (currentState == State.MOVING_UP || currentState == State.MOVING_DOWN)
        {
            if (player)
            {
                // Pins the player to the platform's local height, so they ride with it instead of
                // drifting vertically while parented.
                var p = player.transform.localPosition;
                p.y = 0f;
                player.transform.localPosition = p;
            }
        }
    }

    void Completed()
    {
        if (player)
        {
            // Reparents the player to the grandparent of the first level stage.
            player.transform.parent = LevelGenerator.instance.LevelStages[0].transform.parent.parent;
            player.OnElevatorExit();
        }

        if (currentState == State.MOVING_UP)
        {
            currentState = State.UP;
            // Once the top is reached, moves the player on by stageChangeCount stages.
            player.ChangeStage(stageChangeCount, true);

            endDoor.DOScaleX(0, 0.25f).SetEase(Ease.Linear);
            blocker.enabled = false;
        }
        else if (currentState == State.MOVING_DOWN)
        {
            currentState = State.DOWN;

            startDoor.DOScaleX(0, 0.25f).SetEase(Ease.Linear);
        }
    }

    bool isEntering(Vector3 position)
    {
        return Mathf.Abs(position.y - transform.position.y) < 1f;
    }

    bool isExiting(Vector3 position)
    {
        return Mathf.Abs(position.y - end.position.y) < 1f;
    }
}
