using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

/// <summary>
/// Switches a character between animator control and physics ragdoll, then blends the last ragdoll
/// pose back into a get-up animation. Init must run before any state change, since the animator and
/// body parts are read there.
/// </summary>
public class RagdollController : MonoBehaviour {

    /// <summary>
    /// Scaled by animator.speed wherever used, so at speed 2 the blend lasts 0.1 s.
    /// </summary>
    public const float RAGDOLL_TO_MECANIM_BLEND_TIME = 0.2f;

    /// <summary>
    /// Zero means the ground-snapping block in LateUpdate runs only on frames where Time.time still
    /// equals ragdollingEndTime.
    /// </summary>
    public const float MECANIM_TO_GET_UP_TRANSITION_TIME = 0f;

    public const float GET_UP_ANIMATION_DURATION = 0.45f;

    public RagdollState ragdollState;

    int points;

    Animator animator;

    private Vector3 rootLocalPosition;
    private Vector3 ragdolledHipPosition, ragdolledHeadPosition, ragdolledFeetPosition;
    private Vector3 lastPosition;
    private Vector3 movement;

    Tween ragdollToAnimationYTween;
    Character character;

    bool initialized;

    public enum RagdollState {
        ANIMATED,            // Mecanim is fully in control
        RAGDOLLED,           // Mecanim turned off, physics controls the ragdoll
        BLEND_TO_ANIM        // Mecanim in control, but LateUpdate() is used to partially blend in the last ragdolled pose
    }
    List<BodyPart> bodyParts = new List<BodyPart>();
    /// <summary>
    /// Starts far in the past so the blend factor computes to 0 if BLEND_TO_ANIM were entered
    /// before any ragdolling ended.
    /// </summary>
    float ragdollingEndTime = -100; // Time when ragdolling was ended.

    class BodyPart {
        public Transform transform;            // Grab the transform; not really necessary, but speeds things up a bit vs. calling GetComponent<Transform>() all the time
        public Vector3 storedPosition;         // Stores the body part's position.
        public Quaternion storedRotation;      // Stores the body part's rotation.
    }

    public void Init() {
        initialized = true;
        character = GetComponent<Character>();
        animator = character.activeCharacterModel.Animator;

        // Bodies start kinematic so physics does not fight the animator until Ragdolled is set.
        SetKinematic(true);

        Transform[] ragdollBodyParts = animator.GetBoneTransform(HumanBodyBones.Hips).GetComponentsInChildren<Transform>();

        for (int i = 0; i < ragdollBodyParts.Length; i++) {
            // Anything under a NotBodyPart, including the marker object itself, is left out of the
            // pose store and blend.
            if (ragdollBodyParts[i].GetComponentInParent<NotBodyPart>() != null) {
                continue;
            }
            BodyPart bodyPart = new BodyPart() { transform = ragdollBodyParts[i] };
            bodyParts.Add(bodyPart);
        }

        rootLocalPosition = animator.GetBoneTransform(HumanBodyBones.Hips).localPosition;
        // Only the horizontal hip offset is kept, so the root follows the hips on XZ without
        // lifting the character by hip height.
        rootLocalPosition.y = 0;

        lastPosition = transform.position;
        movement = Vector3.zero;
    }

    void FixedUpdate() {
        if (ragdollState == RagdollState.RAGDOLLED) {
            Vector3 hipPos = animator.GetBoneTransform(HumanBodyBones.Hips).position;
            // Drags the root along with the falling hips and then resets the hips and model back
            // to their rest offsets, so the root transform stays where the body is.
            transform.position = hipPos - rootLocalPosition;
            animator.GetBoneTransform(HumanBodyBones.Hips).localPosition = rootLocalPosition;
            animator.transform.localPosition = Vector3.zero;
        }
        // Measured every physics step in all states; SetRagdolledInternal turns this into the
        // launch velocity.
        movement = transform.position - lastPosition;
        lastPosition = transform.position;
    }

    void LateUpdate() {
        if (ragdollState == RagdollState.BLEND_TO_ANIM) {
            // We are in a state of recovery, i.e. we are trying to blend the recently un-ragdolled pose with an
            // animated recovery pose.

            // Start by finding the XZ position (on the ground) where the ragdolled body is located.
            if (Time.time <= ragdollingEndTime + MECANIM_TO_GET_UP_TRANSITION_TIME / animator.speed) {
                // Now, calculate the difference and add this to the model transform's position to get
                // the model on the ground where the ragdolled body is.
                Vector3 ragdolledOffset = ragdolledHipPosition - animator.GetBoneTransform(HumanBodyBones.Hips).position;
                Vector3 ragdolledGroundPosition = transform.position + ragdolledOffset;
                RaycastHit[] groundHits = Physics.RaycastAll(new Ray(ragdolledGroundPosition, Vector3.down));
                // Defaults to 0 when the ray hits nothing but the character's own colliders.
                ragdolledGroundPosition.y = 0;
                foreach (RaycastHit groundHit in groundHits) {
                    // Hits on the character's own colliders are ignored so it does not stand on
                    // itself.
                    if (!groundHit.transform.IsChildOf(transform)) {
                        ragdolledGroundPosition.y = Mathf.Max(ragdolledGroundPosition.y, groundHit.point.y);
                    }
                }
                transform.position = ragdolledGroundPosition;

                Vector3 ragdolledDirection = ragdolledHeadPosition - ragdolledFeetPosition;
                ragdolledDirection.y = 0;

                Vector3 meanFeetPosition = 0.5f * (animator.GetBoneTransform(HumanBodyBones.LeftFoot).position + animator.GetBoneTransform(HumanBodyBones.RightFoot).position);
                Vector3 animatedDirection = animator.GetBoneTransform(HumanBodyBones.Head).position - meanFeetPosition;
                animatedDirection.y = 0;
            }

            // blendFactor specifies how much of the ragdolled pose should be used (0 means none, 1 means only ragdoll).
            float blendFactor = 1.0f - (Time.time - ragdollingEndTime - MECANIM_TO_GET_UP_TRANSITION_TIME / animator.speed) / (RAGDOLL_TO_MECANIM_BLEND_TIME / animator.speed);
            blendFactor = Mathf.Clamp01(blendFactor);

            // Depending on time elapsed after connecting the Mecanim model after ragdolling, the pose is blended with the Mecanim pose.
            // Lerps and Slerps make it more smooth.
            foreach (BodyPart bodyPart in bodyParts) {
                // The root is skipped; only the hips get a position blend, every other part only
                // rotation.
                if (bodyPart.transform != transform) {
                    if (bodyPart.transform == animator.GetBoneTransform(HumanBodyBones.Hips)) {
                        bodyPart.transform.position = Vector3.Lerp(bodyPart.transform.position, bodyPart.storedPosition, blendFactor);
                    }
                    // All body parts - slerp to make it more smooth.
                    bodyPart.transform.rotation = Quaternion.Slerp(bodyPart.transform.rotation, bodyPart.storedRotation, blendFactor);
                }
            }

            // Lower the model to the ground
            if (ragdollToAnimationYTween == null || !ragdollToAnimationYTween.active) {
                // Casts from 20 above the root down 35 units, so ground between 20 above and 15
                // below is found; otherwise the target Y is 0.
                float newY = Physics.Raycast(transform.localPosition + Vector3.up * 20, Vector3.down, out RaycastHit hit, 35, LayerMask.GetMask("Ground")) ? hit.point.y : 0;
                ragdollToAnimationYTween = transform.DOLocalMoveY(newY, RAGDOLL_TO_MECANIM_BLEND_TIME / animator.speed).SetEase(Ease.Linear).OnComplete(() => {
                    ragdollToAnimationYTween = null;
                });
            }

            // Transition complete?
            if (blendFactor == 0) {
                // Ragdolling done - let the Animator do a transition to the locomotion state.
                ragdollState = RagdollState.ANIMATED;
                // Reached only after blendFactor clamps to exactly 0, i.e. once the full blend
                // time has passed.
                StartMovementComponent();
            }
        }
    }

    public bool Ragdolled {
        get {
            return ragdollState != RagdollState.ANIMATED;
        }
        set {
            if (value) {
                // Only acts from ANIMATED, so setting true while blending does nothing.
                if (ragdollState == RagdollState.ANIMATED) {
                    // Activate ragdoll - en mass.
                    SetKinematic(false);

                    animator.enabled = false;
                    ragdollState = RagdollState.RAGDOLLED;
                }
            } else {
                // Only acts from RAGDOLLED; the pose must be stored after the animator is
                // re-enabled but before LateUpdate blends, which this order keeps.
                if (ragdollState == RagdollState.RAGDOLLED) {
                    animator.GetBoneTransform(HumanBodyBones.Hips).GetComponent<Rigidbody>().constraints = RigidbodyConstraints.None;
                    SetKinematic(true);

                    ragdollingEndTime = Time.time;
                    animator.enabled = true;
                    ragdollState = RagdollState.BLEND_TO_ANIM;

                    // Store the state of all body parts for transition from ragdoll to animation.
                    foreach (BodyPart bodyPart in bodyParts) {
                        bodyPart.storedRotation = bodyPart.transform.rotation;
                        bodyPart.storedPosition = bodyPart.transform.position;
                    }

                    // Remember some key positions.
                    ragdolledFeetPosition = 0.5f * (animator.GetBoneTransform(HumanBodyBones.LeftToes).position + animator.GetBoneTransform(HumanBodyBones.RightToes).position);
                    ragdolledHeadPosition = animator.GetBoneTransform(HumanBodyBones.Head).position;
                    ragdolledHipPosition = animator.GetBoneTransform(HumanBodyBones.Hips).position;

                    // Initiate the get up animation
                    if (animator.GetBoneTransform(HumanBodyBones.Hips).forward.y > 0) {  // Check if the ragdoll is face up.
                        animator.SetTrigger("getUpFromBack");
                    } else {
                        animator.SetTrigger("getUpFromBelly");
                    }
                    character.OnRagdollFinished();
                }
            }
        }
    }

    /// <summary>
    /// Coroutine that knocks the character down, waits until it settles, then starts the get-up
    /// unless the character has failed.
    /// </summary>
    public IEnumerator SetRagdolledInternal(bool force = false) {
        if (!initialized) {
            Init();
        }
        Ragdolled = true;
        Rigidbody[] bodies = animator.GetBoneTransform(HumanBodyBones.Hips).GetComponentsInChildren<Rigidbody>();
        if (!force) {
            for (int i = 0; i < bodies.Length; i++) {
                bodies[i].drag = 1;
                bodies[i].angularDrag = 1;
                bodies[i].sleepThreshold = 1;
                // Example: a 0.1 unit move in one 0.02 s step launches every part at 5 units per
                // second, keeping the run's momentum.
                bodies[i].velocity = movement / Time.fixedDeltaTime;
            }
        }
        yield return new WaitForFixedUpdate();

        float timer = 0;
        Rigidbody rootBody = animator.GetBoneTransform(HumanBodyBones.Hips).GetComponent<Rigidbody>();
        // Waits for at least 0.1 s and until the hips slow below 0.25, but gives up after about 5
        // s regardless.
        while ((rootBody.velocity.magnitude > GetStandUpMaxVelocity() || timer < GetMinKnockoutTime()) && timer < 5) {
            for (int i = 0; i < bodies.Length; i++) {
                // Speed is capped at 30 per part unless forced.
                if (bodies[i].velocity.magnitude > 30 && !force) {
                    bodies[i].velocity = bodies[i].velocity.normalized * 30;
                }
            }
            timer += Time.fixedDeltaTime;
            yield return new WaitForFixedUpdate();
        }

        if (!character.failed) {
            StartCoroutine(DeactivateRagdollInternal());
        }
    }

    private IEnumerator DeactivateRagdollInternal() {
        Ragdolled = false;
        character.canBeKnocked = false;
        // canBeKnocked stays false for the knockdown interval, so a new hit cannot restart the
        // ragdoll while getting up.
        yield return new WaitForSeconds(character.GetKnockdownInterval());
        character.canBeKnocked = true;
    }

    float GetMinKnockoutTime() {
        return 0.1f;
    }

    float GetStandUpMaxVelocity() {
        return 0.25f;
    }

    void StartMovementComponent() {
        StartCoroutine(character.StartMovementComponent());
    }

    void SetKinematic(bool newValue) {
        // Includes every child rigidbody, not only those under the hips.
        Rigidbody[] bodies = GetComponentsInChildren<Rigidbody>();
        foreach (Rigidbody body in bodies) {
            body.isKinematic = newValue;
        }
    }
}
