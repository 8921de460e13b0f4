/*
 * Drives a stack-carrying runner character: it collects coloured blocks into a vertical stack,
 * spends the top block on each matching craft piece, passes bridge doors to advance stages, and
 * knocks down rivals that carry fewer blocks. Unity callbacks tie it together: Start picks a skin
 * model, Update keeps offsets, animator speed and stage blocking in check, and FixedUpdate runs
 * the knockdown overlap test. A knockdown ragdolls the victim, scatters its stack into the current
 * stage and shows rotating stars until OnRagdollFinished hides them. The stage index moves only
 * through ChangeStage, and running past the last stage ends the level as a win, or as a player
 * fail when a rival gets there first. Subclasses supply speed, movement toggling and the reactions
 * to an empty stack, a passed door and blocked bridges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
public abstract class Character : MonoBehaviour
    {
        #region Fields
            /// <summary>
            /// When false, only knockdowns by another character are refused; the knocker-less
            /// overload still ragdolls this character.
            /// </summary>
            public bool canBeKnocked = true;
            [SerializeField]
            private Transform nameTransform;
            /// <summary>
            /// Not read here; left for subclasses.
            /// </summary>
            protected const float GRAVITY = -0.5f;
            [SerializeField]
            private Transform knockoutStars;
            public Color color;
            /// <summary>
            /// Index into LevelGenerator's LevelStages; a value equal to or above its length means
            /// the character has finished.
            /// </summary>
            public int currentStage;
            [SerializeField]
            private ParticleSystem bang;
            [SerializeField]
            private LayerMask boneLayer;
            [SerializeField]
            private LayerMask craftLayer;
            [SerializeField]
            private ParticleSystem splashParticle;
            [SerializeField]
            private Transform collector;
            /// <summary>
            /// Cleared while the bridge-pass tween moves the character and by Rank; the tween's
            /// completion sets it back to true.
            /// </summary>
            protected bool controlable = true;
            public bool failed;
            private const float CRAFT_SOUND_RESET_TIME = 1f;
            private const float CRAFT_PITCH_INIT = 0.8f;
            public bool won;
            [SerializeField]
            private Material originalMaterial;
            protected static readonly int[] CelebrateAnimationTriggers = {Animator.StringToHash("celebrate1")};

            private static readonly int[] FailAnimationTriggers = {Animator.StringToHash("cry")};
            /// <summary>
            /// Vertical offset from the head bone to the stars, taken once in Start so the stars
            /// can follow the head while ragdolled.
            /// </summary>
            private float knockoutStarsY;
            private float knockoutStarsInitialScale;
            private bool isPushing;
            /// <summary>
            /// Last character that knocked this one down; Die reads it to give the player a reward
            /// for a kill.
            /// </summary>
            private Character characterKnocker;
            private static readonly int RunAnimationTrigger = Animator.StringToHash("run");
            private static readonly int ResetAnimationTrigger = Animator.StringToHash("reset");
            private static readonly int FallAnimationTrigger = Animator.StringToHash("fall");
            protected static readonly int IsClimbingAnimationBool = Animator.StringToHash("isClimbing");
            private static readonly int IsRunningAnimationBool = Animator.StringToHash("isRunning");
            protected RagdollController ragdollController;
            protected State currentState;
            protected Tween bridgePassTween;
            /// <summary>
            /// Raised by 0.025 per craft up to 1.4 and put back to 0.8 once a second passes without
            /// crafting.
            /// </summary>
            private float craftSoundPitch = CRAFT_PITCH_INIT;
            private float craftTimer;
            private bool isCrafting;
            public bool canRevive;
            [SerializeField]
            protected CharacterModel[] characterModels;
            public CharacterModel activeCharacterModel;
        #endregion

        /// <summary>
        /// IDLE, RUNNING and FALLING change animator parameters in SetState; JUMPING and NONE only
        /// record the state.
        /// </summary>
        protected enum State
        {
            IDLE,
            RUNNING,
            JUMPING,
            FALLING,
            NONE
        }

        #region Properties
            /// <summary>
            /// Also divides the push and movement-restart delays, so a faster animator shortens
            /// them.
            /// </summary>
            protected abstract float GetAnimatorSpeed();
            public abstract float GetKnockdownInterval();
            protected abstract void OnCollectiblesFinished();
            protected abstract void OnBridgeDoorPassed(Vector3 position);
            protected abstract void OnAllBridgesBlocked();
            protected abstract void SetMovementComponentActive(bool active);
            public abstract void MultiplySpeed(float multiply = -1f);
            /// <summary>
            /// Stack size is the child count of the active model's collectibles parent; knockdown,
            /// crafting and stack placement all rely on this count.
            /// </summary>
            public int GetCollectiblesCount()
            {
                return activeCharacterModel.CollectiblesParent.childCount;
            }
        #endregion

        #region Methods
            private void Awake()
            {
                ragdollController = GetComponentInChildren<RagdollController>();
            }

            /// <summary>
            /// The first model is the default; SetCharacterModel then switches to the player's
            /// chosen skin or a random skin for rivals, and it must run before the head-bone and
            /// collectibles-parent lookups below.
            /// </summary>
            protected void Start()
            {
                activeCharacterModel = characterModels[0];
                if (this is PlayerCharacter)
                {
                    SetCharacterModel(SkinsManager.instance.GetCurrentSkin("character").GetPrefab().GetComponent<CharacterModel>().ID);
                }
                else if (this is NonPlayerCharacter)
                {
                    SetCharacterModel(GetRandomSkin("character").GetPrefab().GetComponent<CharacterModel>().ID);
                }

                // Each core Init event calls Reset again, returning this character to stage 0.
                EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
                Reset();
                nameTransform.eulerAngles = Vector3.zero;

                // Stored as an offset, so UpdateKnockoutStars can put the stars at the head
                // position plus this value each frame.
                knockoutStarsY =
                    knockoutStars.position.y -
                    activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).position.y;
                knockoutStars.gameObject.SetActive(false);
                knockoutStarsInitialScale = knockoutStars.localScale.x;
                bang.Clear();
                // The splash emitter is moved to the stack's parent so that Collect can place it
                // at a block's local position.
                splashParticle.transform.parent = activeCharacterModel.CollectiblesParent.parent;
                splashParticle.transform.localPosition = Vector3.zero;
            }

            private void OnInit()
            {
                Reset();
            }

            /// <summary>
            /// The crafting flag and timer only drive the player's craft pitch; rivals never set
            /// isCrafting.
            /// </summary>
            protected void Update()
            {
                if (isCrafting && this is PlayerCharacter)
                {
                    craftTimer += GameTime.DeltaTime;
                    if (craftTimer >= CRAFT_SOUND_RESET_TIME)
                    {
                        isCrafting = false;
                        craftTimer = 0f;

                        craftSoundPitch = CRAFT_PITCH_INIT;
                    }
                }

                // These resets run each frame, in any game state, so offsets the animator or
                // physics leave on the collector, stack and model are cleared.
                collector.localPosition = Vector3.zero;
                activeCharacterModel.Animator.speed =
                    GetAnimatorSpeed();
                activeCharacterModel.CollectiblesParent.transform.localRotation = Quaternion.Euler(0, 0, 0);
                activeCharacterModel.Animator.transform.localPosition = Vector3.zero; // no more offset

                nameTransform.eulerAngles = Vector3.zero;

                if (ragdollController.ragdollState == RagdollController.RagdollState.RAGDOLLED)
                    UpdateKnockoutStars();

                // Everything below runs only while the game is PLAYING.
                if (GameManager.instance.GetState() != GameManager.State.PLAYING)
                    return;

                // Falling below y -2 fails the character once; the failed flag stops repeated Die
                // calls on later frames.
                if (!failed && !won && transform.position.y < -2f)
                    Die();

                // Rivals that drop below y -12 are switched off; the player stays active.
                if (!won && transform.position.y < -12f && this is NonPlayerCharacter)
                    gameObject.SetActive(false);

                // Counts every character already on the next stage or beyond. For example, if the
                // next stage takes 3 input craftables and 3 characters have reached it, the count
                // 3 meets the limit and OnAllBridgesBlocked fires each frame while it holds.
                if (currentStage + 1 < LevelGenerator.instance.LevelStages.Length)
                {
                    LevelStage tempStage = LevelGenerator.instance.LevelStages[currentStage + 1];
                    List<Character> allCharacters = LevelGenerator.instance.GetAllCharacters();
                    int count = 0;
                    for (int i = 0; i < allCharacters.Count; i++)
                    {
                        if (allCharacters[i].currentStage >= currentStage + 1)
                            count++;
                    }

                    if (count >= tempStage.inputCraftablesCount)
                        OnAllBridgesBlocked();
                }
            }

            /// <summary>
            /// A player death raises the Fail event with revive allowed; a rival's death removes
            /// its colour from the current stage instead.
            /// </summary>
            protected void Die()
            {
                failed = true;
                canRevive = true;
                if (this is PlayerCharacter)
                    EventManager.instance.Call<Events.Progression.Fail>(new Events.Progression.Fail(LevelGenerator.instance.GetPlayerProgress(), canRevive));
                else
                    LevelGenerator.instance.LevelStages[currentStage].RemoveColor(color);

                if (characterKnocker is PlayerCharacter)
                    UiManager.instance.ShowVerbalReward(2);
            }

            /// <summary>
            /// The knockdown test runs every physics step, not once per rendered frame.
            /// </summary>
            protected void FixedUpdate()
            {
                CheckOtherCharactersKnockdown();
            }

            /// <summary>
            /// Sets the animator's reset trigger and moves the character back to stage 0 without
            /// touching its stack.
            /// </summary>
            public void Reset()
            {
                activeCharacterModel.Animator.SetTrigger(ResetAnimationTrigger);
                currentStage = 0;
            }

            protected void SetName(string name)
            {
                nameTransform.Find("Text").GetComponent<TMPro.TextMeshPro>().text = name;
            }

            /// <summary>
            /// Clones originalMaterial and swaps the clone into every skinned renderer slot under
            /// each child of "Model" that still uses the original. Storing the clone as
            /// originalMaterial afterwards lets the next SetColor find and replace it again.
            /// </summary>
            public void SetColor(Color color)
            {
                this.color = color;
                Material newMaterial = new Material(originalMaterial);
                for (int i = 0; i < transform.Find("Model").childCount; i++)
                {
                    SkinnedMeshRenderer[] renderers = transform.Find("Model").GetChild(i).GetComponentsInChildren<SkinnedMeshRenderer>();
                    // Applied to the same clone for each model child, so all children end up
                    // sharing one coloured material.
                    newMaterial.SetMaterialColor(color);
                    for (int j = 0; j < renderers.Length; j++)
                    {
                        // sharedMaterials returns an array copy, so it is edited and assigned back
                        // for the change to take effect.
                        Material[] materials = renderers[j].sharedMaterials;
                        for (int k = 0; k < materials.Length; k++)
                        {
                            if (materials[k] == originalMaterial)
                                materials[k] = newMaterial;
                        }

                        renderers[j].sharedMaterials = materials;
                    }
                }

                originalMaterial = newMaterial;
            }

            /// <summary>
            /// Keeps the stars above the head bone and spins them at 180 degrees per second of
            /// GameTime.
            /// </summary>
            private void UpdateKnockoutStars()
            {
                knockoutStars.position = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).position +
                                         Vector3.up * knockoutStarsY;

                float y = knockoutStars.localEulerAngles.y;
                knockoutStars.localEulerAngles = new Vector3(0f, y + 180f * GameTime.DeltaTime, 0f);
            }

            /// <summary>
            /// Ignores new pushes while one is playing, so a push trigger is set at most once per
            /// push window.
            /// </summary>
            private void Push(string trigger)
            {
                if (isPushing)
                    return;

                StartCoroutine(PushInternal(trigger));
            }

            /// <summary>
            /// The window is 0.6 real seconds divided by animator speed; at speed 1.5 it lasts 0.4
            /// seconds.
            /// </summary>
            private IEnumerator PushInternal(string trigger)
            {
                isPushing = true;
                activeCharacterModel.Animator.SetTrigger(trigger);
                yield return new WaitForSecondsRealtime(0.6f / GetAnimatorSpeed());
                isPushing = false;
            }

            /// <summary>
            /// Casts 3 units downward from 0.2 units behind the character and hits only craft-layer
            /// colliders, ignoring triggers.
            /// </summary>
            public bool IsOnBridge()
            {
                return Physics.Raycast(transform.position - 0.2f * transform.forward, Vector3.down, 3f, craftLayer.value, QueryTriggerInteraction.Ignore);
            }

            /// <summary>
            /// Knocks down every distinct, non-ragdolled character overlapping a standing capsule
            /// 1.7 units tall and 0.5 in radius, but only those carrying strictly fewer blocks than
            /// this one.
            /// </summary>
            private void CheckOtherCharactersKnockdown()
            {
                // No knockdowns happen while any craft-layer collider lies within 0.7 units of
                // this character.
                if (Physics.CheckSphere(transform.position, 0.7f, craftLayer.value, QueryTriggerInteraction.Ignore))
                    return;

                Vector3 p = transform.position;
                Collider[] colliders =
                    Physics.OverlapCapsule(p, p + Vector3.up * 1.7f, 0.5f, boneLayer.value,
                        QueryTriggerInteraction.Ignore);
                List<Character> collInfos = new List<Character>();
                for (int i = 0; i < colliders.Length; i++)
                {
                    if (colliders[i].GetComponentInParent<Character>())
                    {
                        Character character = colliders[i].GetComponentInParent<Character>();
                        // Bone colliders of one character can hit several times, so the list
                        // removes duplicates; equal stacks are skipped, so two characters with the
                        // same count never knock each other.
                        if (character == this || collInfos.Contains(character) || character.ragdollController.Ragdolled ||
                            character.activeCharacterModel.CollectiblesParent.childCount >= activeCharacterModel.CollectiblesParent.childCount)
                            continue;

                        collInfos.Add(character);
                    }
                }

                // The push animation side comes from the first victim only: a local x of 0 or
                // more, which is straight ahead or to the right, plays pushRight.
                if (collInfos.Count > 0)
                    Push(transform.InverseTransformPoint(collInfos[0].transform.position).x >= 0f
                        ? "pushRight"
                        : "pushLeft");

                for (int i = 0; i < collInfos.Count; i++)
                {
                    Character other = collInfos[i];
                    if (other.canBeKnocked)
                    {
                        other.SetKnockDown(this, transform.position);
                        if (this is PlayerCharacter)
                        {
                            AudioManager.Sfx.Play("game", "knock");
                            VibrationManager.Light();
                        }

                        // The bang appears 2 units above and 2 units toward world -z from the
                        // victim.
                        Vector3 bangPos = other.transform.position + Vector3.up * 2 - Vector3.forward * 2;
                        CreateBang(bangPos);
                    }
                }
            }

            private void CreateBang(Vector3 position)
            {
                bang.transform.position = position;
                bang.Emit(1);
            }

            /// <summary>
            /// Knockdown with no knocker, pushing away from the given centre; this path also
            /// ignores canBeKnocked.
            /// </summary>
            public void SetKnockDown(Vector3 center)
            {
                SetKnockDown(null, center);
            }

            private void SetKnockDown(Character knocker, Vector3 center)
            {
                // A character cannot refuse a knock when no knocker is given, so hazards using the
                // public overload always succeed.
                if (!canBeKnocked && knocker)
                    return;

                if( this is PlayerCharacter)
                {
                    AudioManager.Sfx.Play("game", "knock");
                    VibrationManager.Light();
                }else if(knocker is PlayerCharacter)
                {
                    EventManager.instance.Call<Events.Game.PlayerKnockOutEnemy>(null);
                }

                // Passing no knocker keeps the previous knocker, so a later death can still credit
                // an earlier knockdown.
                if(knocker)
                    characterKnocker = knocker;

                // Every stacked block becomes a free rigidbody in the current stage's collectibles
                // parent and is marked fallen. Only knocker-less knockdowns also fling them away
                // from the centre.
                var rbs = activeCharacterModel.CollectiblesParent.GetComponentsInChildren<Rigidbody>();
                for (int i = 0; i < rbs.Length; i++)
                {
                    rbs[i].transform.DOKill();
                    rbs[i].isKinematic = false;
                    rbs[i].transform.SetParent(LevelGenerator.instance.LevelStages[currentStage].collectiblesParent.transform, true);
                    rbs[i].transform.GetComponent<Collectible>().SetFallen();
                    if (knocker)
                        continue;

                    // The push direction is flattened to the ground plane; if the centre equals
                    // the position, Normalize gives a zero vector and only the upward part
                    // remains.
                    var dir = (transform.position - center);
                    dir.y = 0;
                    dir.Normalize();
                    const float kick = 6.5f;
                    const float extraVelocity = 13f;
                    var mag = (kick * dir) + (extraVelocity * Vector3.up);
                    rbs[i].AddForce(mag, ForceMode.Impulse); 
                    rbs[i].AddTorque(Random.onUnitSphere, ForceMode.Impulse); 

                }

                // Setting NONE directly, not through SetState, also clears a FALLING state that
                // SetState would keep.
                currentState = State.NONE;
                SetRagdolled(true);
                var hips = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Hips).GetComponentsInChildren<Rigidbody>();

                {
                    // Base impulse is 6.5 along the flat direction plus 13 up, scaled 0.75 for the
                    // player and then 0.3 with no knocker or 0.7 with one. A player knocked by a
                    // rival gets 0.525 of it, about 3.4 sideways and 6.8 up.
                    var dir = (transform.position - center);
                    dir.y = 0;
                    dir.Normalize();
                    const float kick = 6.5f;
                    const float extraVelocity = 13f;
                    var mag = (kick * dir) + (extraVelocity * Vector3.up);
                    if (this is PlayerCharacter)
                        mag *= 0.75f;

                    if(!knocker)
                        mag *= 0.3f;
                    else
                        mag *= 0.7f;

                    for (int i = 0; i < hips.Length; i++)
                        hips[i].AddForce(mag, ForceMode.Impulse);
                }

            }

            /// <summary>
            /// Only the true case does anything; the stars pop in and movement stops only when
            /// coming from ANIMATED, so a repeat knock while ragdolled skips that part.
            /// </summary>
            private void SetRagdolled(bool ragdolled)
            {
                if (ragdolled)
                {
                    if (ragdollController.ragdollState == RagdollController.RagdollState.ANIMATED)
                    {
                        SetMovementComponentActive(false);
                        knockoutStars.gameObject.SetActive(true);
                        knockoutStars.DOKill();
                        knockoutStars.localScale = Vector3.zero;
                        knockoutStars.DOScale(knockoutStarsInitialScale, 0.2f).SetEase(Ease.Linear);
                    }

                    StartCoroutine(ragdollController.SetRagdolledInternal(true));
                }
            }

            /// <summary>
            /// Waits 0.45 real seconds divided by animator speed, then turns movement back on only
            /// if the ragdoll has returned to ANIMATED.
            /// </summary>
            public IEnumerator StartMovementComponent()
            {
                yield return new WaitForSecondsRealtime(0.45f / GetAnimatorSpeed());
                if (ragdollController.ragdollState == RagdollController.RagdollState.ANIMATED)
                    SetMovementComponentActive(true);

            }

            /// <summary>
            /// The stars shrink over 0.2 seconds and are disabled when the tween ends; DOKill first
            /// stops a pending pop-in tween from fighting this one.
            /// </summary>
            public void OnRagdollFinished()
            {
                knockoutStars.DOKill();
                knockoutStars.DOScale(0f, 0.2f).SetEase(Ease.Linear).OnComplete(delegate { knockoutStars.gameObject.SetActive(false); });
            }

            /// <summary>
            /// Collection is refused while ragdolled or when the collectible rejects this colour.
            /// </summary>
            public void Collect(Collectible collectible)
            {
                if (ragdollController.ragdollState != RagdollController.RagdollState.ANIMATED)
                    return;

                if (!collectible.CanBeCollected(color))
                    return;

                if (this is PlayerCharacter)
                {
                    AudioManager.Sfx.Play("game", "collect")?.SetPitch(Random.Range(0.8f, 1.2f));
                    VibrationManager.Light();
                }

                // Bonus levels pass the BONUS colour as an extra argument to the collectible.
                if (!LevelManager.instance.IsBonusLevel())
                    collectible.SetCollected(color);
                else
                {
                    collectible.SetCollected(color, CharacterColorManager.BONUS);
                    collectible.GetComponentInChildren<GemController>().OnCollect();
                }


                // The new block goes on top: its height is (childCount − 1) × CollectibleHeight ×
                // its scale y. With a height of 0.3, scale 1 and this as the third child, it rises
                // to 0.6.
                collectible.transform.SetParent(activeCharacterModel.CollectiblesParent);
                float targetY = (activeCharacterModel.CollectiblesParent.childCount - 1) * LevelGenerator.instance.CollectibleHeight * collectible.transform.localScale.y;
                // The splash fires only after the 0.2 second move, at the block's final position,
                // in the character's colour.
                collectible.transform.DOLocalMove(targetY * Vector3.up, 0.2f).OnComplete(delegate
                {
                    splashParticle.transform.localPosition = collectible.transform.localPosition;
                    ParticleSystem.MainModule main = splashParticle.main;
                    main.startColor = new ParticleSystem.MinMaxGradient(color);
                    splashParticle.Emit(11);
                });
                collectible.transform.DOLocalRotate(Vector3.zero, 0.2f);
                StartCoroutine(collectible.ShowTrail(0.4f));
            }
        
            /// <summary>
            /// Spends one stacked block on a craft piece of the current stage; the checks run in
            /// order and each can end the call early.
            /// </summary>
            public void Craft(CraftPiece craftPiece)
            {
                if (ragdollController.ragdollState != RagdollController.RagdollState.ANIMATED)
                    return;

                if (craftPiece.GetComponentInParent<LevelStage>() != LevelGenerator.instance.LevelStages[currentStage])
                    return;

                // A piece already in this character's colour costs nothing; for the player it also
                // clears the ladder height limit.
                if (craftPiece.color == color)
                {
                    if(this is PlayerCharacter)
                        ((PlayerCharacter)this).ladderBlockY = float.MaxValue;
                    return;
                }

                // An empty stack hands control to the subclass's OnCollectiblesFinished and crafts
                // nothing.
                if (activeCharacterModel.CollectiblesParent.childCount == 0)
                {
                    OnCollectiblesFinished();
                    return;
                }

                if (this is PlayerCharacter)
                    ((PlayerCharacter) this).ladderBlockY = float.MaxValue;

                if (this is PlayerCharacter)
                {
                    // Resetting the timer on each craft keeps the pitch rising during a run of
                    // crafts; from 0.8 it hits the 1.4 cap after 24 crafts.
                    isCrafting = true;
                    craftTimer = 0f;

                    AudioManager.Sfx.Play("game", "craft")?.SetPitch(craftSoundPitch);
                    craftSoundPitch += 0.025f;
                    if (craftSoundPitch > 1.4f)
                        craftSoundPitch = 1.4f;
                    VibrationManager.Light();
                }

                if (!LevelManager.instance.IsBonusLevel())
                    craftPiece.SetActive(color);
                else
                    craftPiece.SetActive(color, CharacterColorManager.BONUS);

                // The top block, the last child, is used; moving it to the backup parent lowers
                // the stack count.
                Transform collectible = activeCharacterModel.CollectiblesParent.transform.GetChild(activeCharacterModel.CollectiblesParent.transform.childCount - 1);
                collectible.DOKill();
                collectible.transform.SetParent(activeCharacterModel.CollectiblesBackupParent);
                if (!LevelManager.instance.IsBonusLevel())
                {
                    // Outside bonus levels the block is handed back to the current stage; bonus
                    // levels just shrink it away over 0.05 seconds.
                    collectible.GetComponent<Collectible>().Restore(LevelGenerator.instance.LevelStages[currentStage]);
                }
                else
                {

                    collectible.DOScale(0f, 0.05f).SetEase(Ease.InBack);

                }
                // When the player spends its last block, ladderBlockY is set to this piece's
                // height.
                if (activeCharacterModel.CollectiblesParent.childCount == 0 && this is PlayerCharacter)
                    ((PlayerCharacter) this).ladderBlockY = craftPiece.transform.position.y;
            }

            /// <summary>
            /// FALLING is sticky: other states are ignored after it unless force is set.
            /// </summary>
            protected void SetState(State nextState, bool force = false)
            {
                if (currentState == nextState)
                    return;

                if (currentState == State.FALLING && !force)
                    return;

                // A forced exit from FALLING fires the run trigger for RUNNING; any other target
                // clears isRunning and fires reset instead of using the switch below.
                if (currentState == State.FALLING && force)
                {
                    if (nextState == State.RUNNING)
                        activeCharacterModel.Animator.SetTrigger(RunAnimationTrigger);
                    else
                    {
                        activeCharacterModel.Animator.SetBool(IsRunningAnimationBool, false);
                        activeCharacterModel.Animator.SetTrigger(ResetAnimationTrigger);
                    }

                    currentState = nextState;
                    return;
                }

                switch (nextState)
                {
                    case State.IDLE:
                        activeCharacterModel.Animator.SetBool(IsRunningAnimationBool, false);
                        break;
                    case State.RUNNING:
                        activeCharacterModel.Animator.SetBool(IsRunningAnimationBool, true);
                        break;
                    case State.FALLING:
                        activeCharacterModel.Animator.SetTrigger(FallAnimationTrigger);
                        break;
                    case State.JUMPING:
                    case State.NONE:
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(nextState), nextState, null);
                }
                currentState = nextState;
            }

        /// <summary>
        /// Passing is refused if the bridge is not in the current stage, was already completed in
        /// this colour, or has canReturn set.
        /// </summary>
        public void PassBridgeDoor(CraftableBridge bridge)
        {
            if (!LevelGenerator.instance.LevelStages[currentStage].GetComponentsInChildren<CraftableBridge>().Contains(bridge) || 
                bridge.CompletedColor == color || 
                bridge.canReturn)
                return;

            if((this is PlayerCharacter))
            {
                AudioManager.Sfx.Play("game", "door");
                VibrationManager.Light();
            }


            if (!LevelManager.instance.IsBonusLevel())
                bridge.SetCompleted(color);
            else
                bridge.SetCompleted(color, CharacterColorManager.BONUS);

            // Passing a ladder bridge calls ActiveBlock on every ladder of the current stage.
            if (bridge.GetComponent<Ladder>())
            {
                Ladder[] ladders = LevelGenerator.instance.LevelStages[currentStage].GetComponentsInChildren<Ladder>();
                for (int i = 0; i < ladders.Length; i++)
                    ladders[i].ActiveBlock();
            }

            activeCharacterModel.Animator.SetBool(IsClimbingAnimationBool, false);
            // Control stays off for the 0.2 second linear move to one unit past the bridge end;
            // the tween's completion turns it back on.
            controlable = false;
            bridgePassTween = transform.DOMove(bridge.endPosition + Vector3.forward, 0.2f).SetEase(Ease.Linear)
                .OnComplete(delegate { controlable = true; });

            if (!LevelManager.instance.IsBonusLevel())
                LevelGenerator.instance.LevelStages[currentStage].RemoveColor(color);

            // The stage colour is removed before advancing; the next stage colour is shown only
            // when the bridge actually moves the character forward.
            ChangeStage(bridge.stageChangeCount, bridge.stageChangeCount > 0);
            // When the new index is past the last stage ChangeStage has already handled the win,
            // so the door callback is skipped.
            if(currentStage >= LevelGenerator.instance.LevelStages.Length) //WIN
                return;
            OnBridgeDoorPassed(bridge.endPosition);
        }

        /// <summary>
        /// A count of 0 keeps the stage but, for the player, still marks bridges as passed.
        /// </summary>
        public void ChangeStage(int addStageCount, bool showNextStageColor = true)
        {
            currentStage += addStageCount;
            if (currentStage < LevelGenerator.instance.LevelStages.Length)
            {
                if ((this is PlayerCharacter))
                    SetBridgePassed(currentStage - addStageCount, currentStage);
                
                if (showNextStageColor)
                    LevelGenerator.instance.LevelStages[currentStage].ShowColor(color);
            }
            else
            {
                // Reaching past the last stage stops movement, starts the turn-and-celebrate
                // routine and scatters the stack.
                won = true;
                SetMovementComponentActive(false);
                StartCoroutine(WinAnimationInternal());
                ExplodeCollectibles();
                if (this is PlayerCharacter)
                    EventManager.instance.Call<Events.Progression.Win>(new Events.Progression.Win(100, false, 0));
                else
                {
                    // A rival finishing first fails the player during play with revive disallowed;
                    // if the player has already failed, the remaining rivals are ranked instead.
                    this.canRevive = false;
                    if (GameManager.instance.GetState() == GameManager.State.PLAYING)
                        EventManager.instance.Call<Events.Progression.Fail>(new Events.Progression.Fail(LevelGenerator.instance.GetPlayerProgress(), false));
                    else if (GameManager.instance.GetState() == GameManager.State.FAILED)
                        LevelGenerator.instance.RankExceptPlayer();
                }
            }
        }

            /// <summary>
            /// Outside bonus levels it flags bridges as passed by the player. With equal stages it
            /// flags the current stage's bridges; otherwise it flags stage newStage − 1, the one
            /// just left when moving forward by one.
            /// </summary>
            private void SetBridgePassed(int oldStage, int newStage)
            {
            if (!LevelManager.instance.IsBonusLevel())
            {
                if (oldStage == newStage)
                {
                    CraftableBridge[] bridges = LevelGenerator.instance.LevelStages[oldStage].Bridges;
                    for (int i = 0; i < bridges.Length; i++)
                        bridges[i].PlayerPassed = true;
                }
                else
                {
                    CraftableBridge[] bridges = LevelGenerator.instance.LevelStages[newStage - 1].Bridges;
                    for (int i = 0; i < bridges.Length; i++)
                        bridges[i].PlayerPassed = true;
                }
            }
            }

            /// <summary>
            /// Creates count pooled blocks already collected in this colour, marked so they cannot
            /// be restored, and parents them to the stack.
            /// </summary>
            public void AddExtraBlocks(int count, bool animate = false)
            {
                float size = 0f;
                var blocks = new List<Collectible>();
                for (int i = 0; i < count; i++)
                {
                    Collectible blockNormal;
                        blockNormal = LevelPool.instance.GetCollectibleBrickReusable(null).GetComponent<Collectible>();

                    blockNormal.SetTrailActive(false);
                    blockNormal.SetSkin();
                    blockNormal.canNotRestore = true;
                    blockNormal.SetCollected(color);
                    Transform collectible = blockNormal.transform;
                    collectible.SetParent(activeCharacterModel.CollectiblesParent);
                    if (!animate)
                    {
                        // Without animation the spacing is the first stage's Block bounds height
                        // plus 0.05, and positions count from the bottom by loop index, not by the
                        // current stack size.
                        if (i == 0)
                            size = LevelGenerator.instance.LevelStages[0].GetComponentInChildren<Block>().gameObject.GetBounds().size.y + 0.05f;

                        float targetY = i * size * blockNormal.transform.localScale.y;
                        collectible.localPosition = targetY * Vector3.up;
                        collectible.localRotation = Quaternion.identity;
                    }
                    else
                    {
                        // With animation each block is placed above the existing stack using
                        // CollectibleHeight, as Collect does.
                        float targetY = (activeCharacterModel.CollectiblesParent.childCount - 1) * LevelGenerator.instance.CollectibleHeight * blockNormal.transform.localScale.y;
                        collectible.localPosition = targetY * Vector3.up;
                        collectible.localRotation = Quaternion.identity;
                    }
                    blocks.Add(blockNormal);
                }

                if (animate)
                {
                    // Blocks scale up one after another, 0.05 seconds each with a 0.02 second gap,
                    // so 5 blocks take 0.35 seconds.
                    Sequence s = DOTween.Sequence();
                    for (int i = 0; i < count; i++)
                    {
                        Vector3 originalScale = blocks[i].transform.localScale;
                        blocks[i].transform.localScale = Vector3.zero;
                        s.Append(blocks[i].transform.DOScale(originalScale, 0.05f));
                        s.AppendInterval(0.02f);
                    }
                }
            }

            public void SetCollectorScale(float scale)
            {
                collector.localScale = scale * Vector3.one;
            }

            /// <summary>
            /// Turns each stacked block into a physics body and throws it upward in a random
            /// direction with force between 5 and 10, plus random spin.
            /// </summary>
            protected void ExplodeCollectibles()
            {
                Rigidbody[] rbs = activeCharacterModel.CollectiblesParent.GetComponentsInChildren<Rigidbody>();
                for (int i = 0; i < rbs.Length; i++)
                {
                    // Past the last stage there is no stage parent, so blocks go to this
                    // character's parent.
                    rbs[i].transform.SetParent(currentStage >= LevelGenerator.instance.LevelStages.Length ? transform.parent : LevelGenerator.instance.LevelStages[currentStage].collectiblesParent.transform);
                    rbs[i].isKinematic = false;
                    Vector3 randomDir = new Vector3(Random.Range(-1f, 1f), Random.Range(2f, 3f), Random.Range(-1f, 1f));
                    rbs[i].AddForce(randomDir.normalized * Random.Range(5f, 10f), ForceMode.Impulse);
                    rbs[i].AddTorque(Random.insideUnitSphere * 360f, ForceMode.Impulse);
                }
            }

            /// <summary>
            /// Waits 0.2 seconds, turns to face 180 degrees over 0.2 seconds, waits again, then
            /// plays a random celebrate trigger.
            /// </summary>
            private IEnumerator WinAnimationInternal()
            {
                yield return new WaitForSeconds(0.2f);
                transform.DORotate(new Vector3(0f, 180f, 0f), 0.2f).SetEase(Ease.Linear);
                yield return new WaitForSeconds(0.2f);
            activeCharacterModel.Animator.SetTrigger(CelebrateAnimationTriggers.Random());
            }

            /// <summary>
            /// Models without a Headgear child under the head bone are left untouched; otherwise
            /// any current headgear is destroyed and the skin prefab is placed there.
            /// </summary>
            protected void SetHeadgearSkin(UnlockableSkin skin)
            {
                Transform headgear = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
                if (headgear == null)
                    return;

                for (int i = 0; i < headgear.childCount; i++)
                    headgear.GetChild(i).gameObject.DestroySafe();
                Instantiate(skin.GetPrefab(), headgear);
            }

            /// <summary>
            /// Sets up the end-of-level line-up: the stack is scattered, control and movement are
            /// stopped, any ragdoll is undone, and the character is placed at the target facing 180
            /// degrees.
            /// </summary>
            public void Rank(int rank, Vector3 target)
            {
                ExplodeCollectibles();
                controlable = false;
                SetMovementComponentActive(false);
                if (ragdollController.Ragdolled)
                    ragdollController.Ragdolled = false;
                transform.rotation = Quaternion.Euler(0f, 180f, 0f);
                transform.position = target;
                SetState(State.NONE);
                // Places below first cry, and the random animator advance keeps several criers out
                // of step; rank 1 celebrates and other values play nothing.
                if (rank > 1)
                {
                    activeCharacterModel.Animator.SetTrigger(FailAnimationTriggers.Random());
                    activeCharacterModel.Animator.Update(Random.value);
                }
                else if (rank == 1)
                    activeCharacterModel.Animator.SetTrigger(CelebrateAnimationTriggers.Random());
            }

                /// <summary>
                /// Only the player vibrates; the power-up itself applies its effect to this
                /// character.
                /// </summary>
                public void CollectPowerUp(PowerUp powerUp)
                {
                    if(this is PlayerCharacter)
                        VibrationManager.Light();

                    powerUp.DoAction(this);
                }

            /// <summary>
            /// Switches to the model with the given ID, carrying over headgear and the stack size.
            /// If the current model has no Headgear child, nothing changes.
            /// </summary>
            protected void SetCharacterModel(string id)
            {
                if (id == activeCharacterModel.ID)
                    return;

                // The count is read before the old model is disabled so the new model can be
                // filled to the same size.
                int previousCollectibleCount = activeCharacterModel.CollectiblesParent.childCount;

                //Headgear backup
                Transform previousHeadgear = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
                if (previousHeadgear == null)
                    return;

                activeCharacterModel.gameObject.SetActive(false);
                for (int i = 0; i < characterModels.Length; i++)
                {
                    if (id == characterModels[i].ID)
                    {
                        //Headgear update
                        characterModels[i].gameObject.SetActive(true);
                        activeCharacterModel = characterModels[i];
                        Transform newHeadgear = activeCharacterModel.Animator.GetBoneTransform(HumanBodyBones.Head).Find("Headgear");
                        // Each move shrinks the list, so the first child is moved once per piece.
                        for (int j = previousHeadgear.childCount; j > 0; j--)
                            previousHeadgear.GetChild(0).SetParent(newHeadgear);
                        //Collectible Update
                        if (previousCollectibleCount > 0 && activeCharacterModel.CollectiblesParent.childCount == 0)
                            AddExtraBlocks(previousCollectibleCount, false);
                    }
                }
                // The ragdoll controller is reinitialised after the model swap, whether or not a
                // matching ID was found.
                ragdollController.Init();
            }

            /// <summary>
            /// Random.Range with integers excludes the upper bound, so the index runs from 0 to
            /// skinCount − 1.
            /// </summary>
            protected static UnlockableSkin GetRandomSkin(string type)
            {
                int skinCount = SkinsManager.instance.GetSkinCount(type);
                int index = Random.Range(0, skinCount);
                return SkinsManager.instance.GetSkin(type, index);
            }
        #endregion
    }
