/*
 * Drives the player-controlled character. Each frame, Update reads one tracked touch and the
 * joystick, rotates the joystick direction by the camera's horizontal angle, and eases a movement
 * vector toward it. FixedUpdate then passes that smoothed vector, together with gravity, to the
 * CharacterController. Each physics step runs in one mode: elevator (horizontal movement only),
 * ladder (joystick mapped onto climbing), or normal play while the game is playing or after a
 * failure. Listeners registered in Start handle skin changes, failure and revival. Public methods
 * called by level objects set the jump, slide, elevator and ladder flags that the per-step logic
 * checks.
 */
using System.Linq;
using DG.Tweening;
using Events;
using Events.Game;
using Events.Progression;
using Events.Skins;
using UnityEngine;
using UnityEngine.AI;
using Utils;

/// <summary>
/// Relies on base Character fields such as controlable, failed, currentState, currentStage and
/// activeCharacterModel, which the methods below read and write.
/// </summary>
public class PlayerCharacter : Character
{
    public const int WIN_REWARD = 100;

    private static readonly int IsJumpingAnimationTrigger = Animator.StringToHash("isJumping");
    private static readonly int SlideAnimationTrigger = Animator.StringToHash("slide");
    private static readonly int ClimbSpeedAnimationFloat = Animator.StringToHash("climbSpeed");

    /// <summary>
    /// Horizontal displacement per physics step at full input. The target vector is normalized and
    /// then scaled to this length, and Move applies it without Time.fixedDeltaTime, so the
    /// character moves 0.25 units per FixedUpdate before the power-up coefficient.
    /// </summary>
    private const float MOVEMENT = 0.25f;
    /// <summary>
    /// Fraction of the remaining yaw difference applied per physics step: with 0.15 the character
    /// turns 15% of the way toward the input direction on each call.
    /// </summary>
    private const float ANGLE_COEFFICIENT = 0.15f;

    [SerializeField] private LayerMask groundLayer;

    /// <summary>
    /// fingerId of the followed touch, or -1 when none is followed; Update resets it when that
    /// touch lifts and picks a new one.
    /// </summary>
    private int pointerId;

    private bool mouseDown;
    private bool mouseDrag;
    private Vector2 pointerMovement;

    /// <summary>
    /// Eased toward smoothMovementTarget by movementSmoother over 0.05 s; FixedUpdate moves the
    /// character by this value.
    /// </summary>
    private Vector3 smoothMovement;

    private Vector3 smoothMovementTarget;
    private Tweener movementSmoother;

    private CharacterController characterController;

    /// <summary>
    /// Ensures PlayerStart is raised only once, on the first drag made while playing.
    /// </summary>
    private bool isFirstMove;

    private Tweener speedTweener;

    public Tweener ladderMovement;
    /// <summary>
    /// Upper limit on y while climbing; float.MaxValue means no limit until OnCollectiblesFinished
    /// records the current height.
    /// </summary>
    public float ladderBlockY = float.MaxValue;

    /// <summary>
    /// revived and slided are one-step flags: they suppress the gravity move (slided also the XZ
    /// move) and are cleared at the end of the next normal FixedUpdate.
    /// </summary>
    private bool revived = false;
    private bool slided = false;
    
    public float powerUpSpeedCoefficient = 1f;

    private bool isOnElevator = false;
    private bool isClimbingLadder;
    private Ladder activeLadder;

    private bool isOnGround;
    /// <summary>
    /// Vertical speed: each step subtracts 0.5, and it is reset to -5 when the character is
    /// grounded and moving down.
    /// </summary>
    private float velocityY;
    private CameraController cameraController;
    private float ladderZ;

    /// <summary>
    /// base.Start runs first. The camera lookup assumes Camera.main carries a CameraController,
    /// because Update calls it every frame while dragging.
    /// </summary>
    private void Start()
    {
        base.Start();

        EventManager.instance.AddListener<SkinChanged>(this, OnSkinChanged);
        EventManager.instance.AddListener<SkinPreviewEnd>(this, OnSkinPreviewEnded);
        EventManager.instance.AddListener<Fail>(this, OnFail);
        EventManager.instance.AddListener<Revive>(this, OnRevive);

        SetName("Player");

        characterController = GetComponent<CharacterController>();

        SetColor(CharacterColorManager.instance.GetPlayerSkinColor());

        SetHeadgearSkin(SkinsManager.instance.GetCurrentSkin("hat"));

        smoothMovement = Vector3.zero;
        
        cameraController = Camera.main.GetComponent<CameraController>();
    }

    /// <summary>
    /// Sets revived so the next physics step skips the gravity move. The character is then
    /// reactivated, un-ragdolled and set to idle, and placed at a random child of the current
    /// stage's SpawnPlaces. Without SpawnPlaces it stays where it is.
    /// </summary>
    private void OnRevive()
    {
        failed = false;
        revived = true;
        
        gameObject.SetActive(true);

        SetState(State.IDLE, true);
        ragdollController.Ragdolled = false;
        
        Transform spawnPlaces = LevelGenerator.instance.LevelStages[currentStage].transform.Find("SpawnPlaces");

        if (!spawnPlaces)
        {
            return;
        }

        // Random.Range with ints excludes the upper bound, so the index falls in 0..childCount-1.
        int randomSpawnIndex = Random.Range(0, spawnPlaces.childCount);
        transform.position = spawnPlaces.GetChild(randomSpawnIndex).position;
        transform.rotation = spawnPlaces.GetChild(randomSpawnIndex).rotation;
    }

    private void Update()
    {
        base.Update();

        // When the followed touch is gone, clear the press, the drag and both movement vectors so
        // the character stops immediately.
        if (!IsPointerDown())
        {
            pointerId = -1;
            if (mouseDown)
            {
                mouseDown = false;
                mouseDrag = false;

                pointerMovement = Vector2.zero;
                smoothMovement = Vector3.zero;
            }
        }

        if (pointerId == -1)
        {
            // Takes the first touch in the Began, Stationary or Moved phase; the result stays -1
            // when there are no touches.
            pointerId = GetPointerId();
        }

        // A press starts only while the touch is down and Ui.IsPointerOverGameObject returns
        // false.
        if (!mouseDown && IsPointerDown() && !Ui.IsPointerOverGameObject())
        {
            mouseDown = true;
        }
        else if (DJoystick.Down && mouseDown && currentState != State.FALLING)
        {
            // A drag needs the joystick down and an active press, and is not taken while falling,
            // so pointerMovement keeps its last value during a fall.
            mouseDrag = true;

            if (DJoystick.Dragging)
            {
                if (!isFirstMove)
                {
                    if (GameManager.instance.GetState() == GameManager.State.PLAYING)
                    {
                        isFirstMove = true;
                        EventManager.instance.Call<PlayerStart>(null);
                    }
                }

                var joystick = DJoystick.Get;

                // Rotating the joystick by the camera's horizontal angle makes screen-up follow
                // the camera view instead of world +Z.
                var camRotation = cameraController.GetHorizontal(transform.position.x);
                joystick = DMath.RotateVector(joystick, camRotation);

                // Atan2 followed by cos/sin yields the unit direction of the joystick; for
                // example, joystick (3,4) gives about 0.927 rad and then (0.6,0.8).
                var rotation = Mathf.Atan2(joystick.y, joystick.x);

                pointerMovement = new Vector2(Mathf.Cos(rotation), Mathf.Sin(rotation));
                pointerMovement.Normalize();
            }
        }

        // After a win or a failure, input is zeroed every frame, so no later drag can move the
        // character.
        if (GameManager.instance.GetState() == GameManager.State.WON ||
            GameManager.instance.GetState() == GameManager.State.FAILED)
        {
            pointerMovement = Vector3.zero;
            smoothMovement = Vector3.zero;
        }

        // Maps the 2D input onto XZ (y becomes z). Zero input stays zero because normalizing a
        // zero vector returns zero.
        var target = Vector3XZ(pointerMovement).normalized * MOVEMENT;
        
        // The 0.05 s tween is restarted only when the target changes; restarting it every frame
        // would keep resetting it.
        if (smoothMovementTarget != target)
        {
            smoothMovementTarget = target;
            movementSmoother?.Kill();
            movementSmoother = DOTween.To(() => smoothMovement, value => smoothMovement = value, smoothMovementTarget, 0.05f).SetEase(Ease.Linear);
        }
    }

    private void FixedUpdate()
    {
        base.FixedUpdate();

        // Elevator and ladder modes return early, which skips gravity, fall detection and the
        // clearing of revived and slided.
        if (isOnElevator)
        {
            HandleXZMovement();
            return;
        }

        if (isClimbingLadder)
        {
            HandleLadderClimbMovement();
            return;
        }
        
        // Normal movement also runs after failure, but only while the character is animated (not
        // ragdolled) and controllable; Jump, SlideStarted and ladder snapping turn control off.
        if (GameManager.instance.GetState() == GameManager.State.PLAYING || failed)
        {
            if (ragdollController.ragdollState == RagdollController.RagdollState.ANIMATED && controlable)
            {
                HandleYMovement();
                HandleXZMovement();
            }
        }

        // Cleared here so that each of these flags suppresses movement for exactly one normal
        // physics step.
        if (revived)
        {
            revived = false;
        }
        
        if (slided)
        {
            slided = false;
        }
    }

    private void HandleLadderClimbMovement()
    {
        // Skips the step when the controller is disabled while control is on.
        if (characterController.enabled == false && controlable)
        {
            return;
        }

        // The animator climb speed is the sign of the forward input: -1, 0 or 1.
        float climbSpeed = smoothMovement.z < 0 ? -1 : smoothMovement.z > 0 ? 1 : 0;
        activeCharacterModel.Animator.SetFloat(ClimbSpeedAnimationFloat, climbSpeed);

        // Forward input becomes vertical motion and sideways input stays on x; for example,
        // smoothMovement (0.1,0,0.2) moves (0.1,0.2,0).
        Vector3 climbMovement = new Vector3(smoothMovement.x, smoothMovement.z, 0);
        
        characterController.Move(climbMovement);
        
        // Clamped after the move, so climbing stops at the height recorded when the collectibles
        // ran out.
        if (transform.position.y >= ladderBlockY)
        {
            Vector3 transformPosition = transform.position;
            transformPosition.y = ladderBlockY;
            transform.position = transformPosition;
        }
    }

    private void HandleXZMovement()
    {
        // Moves only during an active drag with a nonzero direction. Otherwise the state falls
        // back to idle, except while falling.
        if (IsPointerDown() && mouseDown && mouseDrag && pointerMovement.magnitude > 0)
        {
            // In case the player started moving without tutorial, or if started from another state like celebrating
            if (currentState != State.RUNNING && currentState != State.FALLING)
            {
                SetState(State.RUNNING, false);
            }

            // The move is skipped if the controller is disabled or a slide has just completed;
            // rotation still updates.
            if (characterController.enabled && !slided)
            {
                characterController.Move(smoothMovement * powerUpSpeedCoefficient);
            }

            // SignedAngle from the input to Vector2.up gives the target yaw in degrees; input
            // (1,0) gives 90, turning the character toward +X.
            transform.eulerAngles = CalculateCurrentRotation(transform.rotation.eulerAngles.y,
                Vector2.SignedAngle(pointerMovement, Vector2.up), ANGLE_COEFFICIENT);
        }
        else
        {
            if (currentState != State.IDLE && currentState != State.FALLING)
            {
                SetState(State.IDLE, false);
            }
        }
    }

    private void HandleYMovement()
    {
        float useRadius = characterController.radius;

        // Sphere of radius (radius-0.05) centred (radius-0.2) above the feet, tested against the
        // ground layer only.
        isOnGround = Physics.CheckSphere(transform.position + (useRadius - 0.2f) * Vector3.up, useRadius - 0.05f,
            groundLayer);

        // Keeps velocity from building up while the character stands on the ground.
        if (isOnGround && velocityY < 0)
        {
            velocityY = -5;
        }

        // Falling starts only if a capsule 0.75 to 1.25 below the feet, with radius 0.6, also
        // finds no ground, so small gaps and steps do not trigger it.
        if (!isOnGround &&
            !Physics.CheckCapsule(transform.position + 0.75f * Vector3.down, transform.position + 1.25f * Vector3.down,
                0.6f, groundLayer))
        {
            SetState(State.FALLING, false);
        }

        // Falling more than one unit below the current stage's origin scatters the carried
        // collectibles; this repeats on every step the condition holds.
        if (currentState == State.FALLING &&
            transform.position.y < LevelGenerator.instance.LevelStages[currentStage].transform.position.y - 1f)
        {
            ExplodeCollectibles();
        }

        // On landing, the state becomes running if a press is active and idle otherwise.
        if (isOnGround && currentState == State.FALLING)
        {
            SetState(mouseDown ? State.RUNNING : State.IDLE, true);
        }

        // Example: grounded at -5, this step gives -5.5, and with a 0.02 s fixed step Move lowers
        // the character by 0.11.
        velocityY += -0.5f;

        if (characterController.enabled && !revived && !slided && !isClimbingLadder)
        {
            characterController.Move(velocityY * Time.fixedDeltaTime * Vector3.up);
        }
    }

    private void OnFail()
    {
        SetState(State.IDLE, false);
    }
    
    /// <summary>
    /// Each case re-reads the current skin from SkinsManager instead of using data from the event.
    /// </summary>
    private void OnSkinChanged(SkinChanged data)
    {
        switch (data.type)
        {
            case "hat":
                SetHeadgearSkin(SkinsManager.instance.GetCurrentSkin("hat"));
                break;
            case "color":
                // PlayerColorChange carries the base color field (the old color) and the new
                // color, so it must be sent before SetColor replaces it.
                Color newColor =SkinsManager.instance.GetCurrentSkin("color")
                    .GetPrefab().GetComponent<MeshRenderer>().sharedMaterial.color;

                EventManager.instance.Call<PlayerColorChange>(new PlayerColorChange(color, newColor));

                SetColor(newColor);
                break;
            case "block":
                // Restacks the carried blocks using spacing = block height from the first stage's
                // Block bounds plus 0.05, times the child's y scale; with a height of 0.2 and
                // scale 1, child i sits at 0.25*i.
                for (var i = 0; i < activeCharacterModel.CollectiblesParent.childCount; i++)
                {
                    var bounds = DMath.GetBounds(LevelGenerator.instance.LevelStages[0].GetComponentInChildren<Block>()
                        .gameObject).size.y + 0.05f;

                    var height = i * bounds * activeCharacterModel.CollectiblesParent.GetChild(i).localScale.y;

                    activeCharacterModel.CollectiblesParent.GetChild(i).transform.localPosition = height * Vector3.up;
                }

                break;
            case "character":
                SetCharacterModel(SkinsManager.instance.GetCurrentSkin("character").GetPrefab()
                    .GetComponent<CharacterModel>().ID);
                break;
        }
    }

    /// <summary>
    /// Uses the same stacking rule as the "block" case of OnSkinChanged.
    /// </summary>
    private void OnSkinPreviewEnded()
    {
        // Error: 'BLOCKS' have changed but what's weird is the original skin still acts like it.
        // Probably due to some caching
        // Solve: Set the blocks again when the preview is ended
        for (var i = 0; i < activeCharacterModel.CollectiblesParent.childCount; i++)
        {
            var bounds = DMath.GetBounds(LevelGenerator.instance.LevelStages[0].GetComponentInChildren<Block>()
                .gameObject).size.y + 0.05f;

            var height = i * bounds * activeCharacterModel.CollectiblesParent.GetChild(i).localScale.y;

            activeCharacterModel.CollectiblesParent.GetChild(i).transform.localPosition = height * Vector3.up;
        }
    }

    /// <summary>
    /// Ended and Canceled touches are ignored, so a lifting finger is never chosen.
    /// </summary>
    private int GetPointerId()
    {
        if (Input.touchCount == 0)
        {
            return -1;
        }

        for (var j = 0; j < Input.touches.Length; j++)
        {
            if (Input.touches[j].phase == TouchPhase.Began ||
                Input.touches[j].phase == TouchPhase.Stationary ||
                Input.touches[j].phase == TouchPhase.Moved)
            {
                return Input.touches[j].fingerId;
            }
        }

        return -1;
    }

    /// <summary>
    /// Reads touches only, not the mouse: true when the followed finger is in the Began, Stationary
    /// or Moved phase.
    /// </summary>
    private bool IsPointerDown()
    {
        if (Input.touchCount == 0)
        {
            return false;
        }

        foreach (var touch in Input.touches)
        {
            if (touch.fingerId == pointerId)
            {
                if (touch.phase == TouchPhase.Began ||
                    touch.phase == TouchPhase.Stationary ||
                    touch.phase == TouchPhase.Moved)
                {
                    return true;
                }
            }
        }

        return false;
    }

    private Vector2 GetPointerPosition()
    {
        if (Input.touchCount == 0)
        {
            return Vector2.zero;
        }

        foreach (var touch in Input.touches)
        {
            if (touch.fingerId == pointerId)
            {
                if (touch.phase == TouchPhase.Began ||
                    touch.phase == TouchPhase.Stationary ||
                    touch.phase == TouchPhase.Moved)
                {
                    return touch.position;
                }
            }
        }

        return Vector2.zero;
    }

    /// <summary>
    /// Maps the current yaw to -180..180, wraps the difference onto the shorter way round, and
    /// moves by the given fraction. For example, current 170 and target -170 give a difference of
    /// -340, wrapped to 20, so the result is 173.
    /// </summary>
    private static Vector3 CalculateCurrentRotation(float currentAngle, float targetAngle, float angleCoefficient)
    {
        currentAngle = currentAngle <= 180 ? currentAngle : (currentAngle - 360);

        var rotationAmount = targetAngle - currentAngle;

        if (rotationAmount >= 0)
        {
            rotationAmount = rotationAmount <= 180 ? rotationAmount : (rotationAmount - 360);
        }
        else
        {
            rotationAmount = rotationAmount >= -180 ? rotationAmount : (rotationAmount + 360);
        }

        return new Vector3(0, currentAngle + rotationAmount * angleCoefficient, 0);
    }

    /// <summary>
    /// The input's y becomes z; a Vector2 argument converts implicitly with z equal to 0.
    /// </summary>
    private static Vector3 Vector3XZ(Vector3 xy)
    {
        return new Vector3(xy.x, 0, xy.y);
    }

    private static float CalculateShortestRotation(float from, float to)
    {
        if (from < 0)
            from += 360;
        if (to < 0)
            to += 360;

        if (from == to || (from == 0 && to == 360) || (from == 360 && to == 0))
            return 0; // don't rotate

        var cwDist = 360 - from + to; // clockwise distance
        var ccwDist = from - to; // counter-clockwise distance

        if (from < to)
        {
            if (to > 0)
            {
                cwDist = to - from;
                ccwDist = 360 - to + from;
            }
            else
            {
                cwDist = 360 - to + from;
                ccwDist = to - from;
            }
        }


        if (cwDist <= ccwDist)
        {
            return cwDist;
        }
        else
        {
            return ccwDist * -1;
        }
    }

    protected override float GetAnimatorSpeed()
    {
        return 1f;
    }

    public override float GetKnockdownInterval()
    {
        return 2f;
    }

    /// <summary>
    /// Records the current height as the ladder ceiling used by HandleLadderClimbMovement.
    /// </summary>
    protected override void OnCollectiblesFinished()
    {
        ladderBlockY = transform.position.y;
    }

    protected override void OnBridgeDoorPassed(Vector3 position)
    {
        isClimbingLadder = false;
    }

    /// <summary>
    /// Setting failed keeps FixedUpdate's movement branch running after the game leaves the playing
    /// state.
    /// </summary>
    protected override void OnAllBridgesBlocked()
    {
        SetState(State.IDLE, false);
        failed = true;
        EventManager.instance.Call<Fail>(new Fail(0, false));
    }

    /// <summary>
    /// HandleXZMovement and HandleYMovement check enabled before calling Move, so disabling the
    /// controller stops their movement.
    /// </summary>
    protected override void SetMovementComponentActive(bool active)
    {
        characterController.enabled = active;
        GetComponent<NavMeshObstacle>().enabled = active;
    }

    /// <summary>
    /// The default of -1, or any negative value, restores 1; any other value, including 0, is used
    /// directly.
    /// </summary>
    public override void MultiplySpeed(float multiply = -1f)
    {
        if (multiply < 0f)
        {
            powerUpSpeedCoefficient = 1f;
        }
        else
        {
            powerUpSpeedCoefficient = multiply;
        }
    }

    /// <summary>
    /// Control is off for the whole one-second DOTween arc (power 5, one jump), so FixedUpdate's
    /// movement does not fight the tween; the completion callback restores control.
    /// </summary>
    public void Jump(Vector3 position)
    {
        VibrationManager.Light();
        activeCharacterModel.Animator.SetBool(IsJumpingAnimationTrigger, true);
        controlable = false;
        transform.DOJump(position, 5f, 1, 1f).SetEase(Ease.Linear).OnComplete(() =>
        {
            controlable = true;
            activeCharacterModel.Animator.SetBool(IsJumpingAnimationTrigger, false);
        });
    }

    /// <summary>
    /// Kills the base bridgePassTween and turns control off until SlideCompleted.
    /// </summary>
    public void SlideStarted()
    {
        VibrationManager.Light();
        bridgePassTween?.Kill();
        controlable = false;
        activeCharacterModel.Animator.SetTrigger(SlideAnimationTrigger);
    }

    public void OnElevatorEnter()
    {
        isOnElevator = true;
    }

    public void OnElevatorExit()
    {
        isOnElevator = false;
    }

    /// <summary>
    /// slided skips both moves on the next step, and zeroing the vectors and the smoother stops
    /// leftover motion.
    /// </summary>
    public void SlideCompleted()
    {
        slided = true;
        controlable = true;
        movementSmoother?.Kill();
        pointerMovement = Vector3.zero;
        smoothMovement = Vector3.zero;
    }

    /// <summary>
    /// Raises Win, plays a random celebrate trigger, then scatters the collectibles.
    /// </summary>
    public void WinBonusLevel()
    {
        EventManager.instance.Call<Win>(new Win(0, false, 0));
        activeCharacterModel.Animator.SetTrigger(DRandom.Random(CelebrateAnimationTriggers));
        ExplodeCollectibles();
    }

    /// <summary>
    /// Repeat calls are ignored. The character snaps in 0.05 s to the ladder's position at its own
    /// x, 0.5 higher and 0.68 lower in world z, copies the ladder's rotation, and regains control
    /// when the tween ends.
    /// </summary>
    public void StartClimbLadder(Ladder ladder)
    {
        if (isClimbingLadder)
        {
            return;
        }

        activeLadder = ladder;
        controlable = false;
        isClimbingLadder = true;
        ladderMovement?.Kill();
        Vector3 pos = activeLadder.transform.position;
        pos.x = transform.position.x;
        pos.y += 0.5f;
        pos.z -= 0.68f;

        ladderZ = pos.z;
        
        ladderMovement = transform.DOMove(pos, 0.05f).SetEase(Ease.Linear).OnComplete(() =>
        {
            controlable = true;
        });
        transform.rotation = activeLadder.transform.rotation;
        activeCharacterModel.Animator.SetBool(IsClimbingAnimationBool, true);
    }

    /// <summary>
    /// Moves over 0.2 s to a point 2 units along world -Z from the ladder, with control off until
    /// arrival; calls made while not climbing are ignored.
    /// </summary>
    public void EndClimbLadder()
    {
        if (!isClimbingLadder)
        {
            return;
        }

        isClimbingLadder = false;
        controlable = false;
        ladderMovement?.Kill();
        ladderMovement = transform.DOMove(activeLadder.transform.position - 2f * Vector3.forward, 0.2f).SetEase(Ease.Linear).OnComplete(() =>
        {
            controlable = true;
        });
        activeLadder = null;
        activeCharacterModel.Animator.SetBool(IsClimbingAnimationBool, false);
    }

    /// <summary>
    /// Stacks the blocks using LevelGenerator's CollectibleHeight rather than measured bounds, and
    /// also resets each block's local rotation.
    /// </summary>
    public void SetBlocksHeight()
    {
        for (var i = 0; i < activeCharacterModel.CollectiblesParent.childCount; i++)
        {
            var collectible = activeCharacterModel.CollectiblesParent.GetChild(i).gameObject;

            var height = i * LevelGenerator.instance.CollectibleHeight * collectible.transform.localScale.y;

            collectible.transform.localPosition = height * Vector3.up;
            collectible.transform.localRotation = Quaternion.identity;
        }
    }
}
