/*
 * Moves a 2D creature with Rigidbody2D physics: walking or flying along its facing direction,
 * jumping with a hold-to-rise boost, knockback, death and recycling, each with matching Animator
 * triggers and sounds. Each FixedUpdate first refreshes speed, jump and flight limits from the
 * AnimalAge multipliers. It then runs either the knockback state machine or the current movement
 * mode, and adds distance to the score when the Player controls this animal. JumpStart, JumpStop,
 * KnockBack and the direction property set flags that FixedUpdate reads on the next physics step.
 * OnEnable resets per-life state so the object can be disabled and enabled again.
 */
using UnityEngine;
using System.Collections;
using System;

//Simple Animal container

public class Animal : MonoBehaviour {

	/// <summary>
	/// Moves from off to start when KnockBack is called, and to ongoing once the impulse is
	/// applied. It returns to off when the animal stops rising while flying or grounded.
	/// </summary>
	public enum KnockBackState {
		off,
		start,
		ongoing
	}

	public enum AnimalType {
		NONE,
		fly,
		seed,
		rat,
		fox,
		cougar
	}

	/// <summary>
	/// Returns a display name for each type; NONE and any unlisted value give an empty string.
	/// </summary>
	public static string animalName(Animal.AnimalType animalType) {
		switch(animalType) {
			case Animal.AnimalType.NONE:
				return string.Empty;

			case Animal.AnimalType.fly:
				return "Fly";

			case Animal.AnimalType.seed:
				return "MapleSeed";

			case Animal.AnimalType.rat:
				return "BrownRat";

			case Animal.AnimalType.fox:
				return "Fox";

			case Animal.AnimalType.cougar:
				return "Mountain Lion";
		}
		return string.Empty;
	}

    /// <summary>
    /// The hashes are computed once when the type initializes and are passed to
    /// Animator.SetTrigger, so no string lookup happens per call.
    /// </summary>
    public struct AnimalAnimationStateNames {
		public static int Idle = Animator.StringToHash("Idle");
		public static int RunStart = Animator.StringToHash("RunStart");
		public static int RunLoop = Animator.StringToHash("RunLoop");
		public static int Jump = Animator.StringToHash("Jump");
		public static int Fall = Animator.StringToHash("Fall");
		public static int KnockBack = Animator.StringToHash("KnockBack");
		public static int Die = Animator.StringToHash("Die");
		public static int Rot = Animator.StringToHash("Rot");
	}

	public enum AnimationState {
		NONE,
		idle,
		run,
		jump,
		fall,
		knockBack,
		die,
		rot
	}

	public enum AnimalMovement {
		NONE,
		ground,
		flying
	}

	/// <summary>
	/// The int values act as a sign: forces and velocities are multiplied by (int)direction, and 0
	/// makes FixedUpdate stop horizontal motion.
	/// </summary>
	public enum AnimalDirection {
		NONE = 0,
		right = 1,
		left = -1
	}

	[SerializeField]
	public AnimalType animalType;

	[SerializeField]
	public AnimalMovement movementType;

	/// <summary>
	/// Copied from movementType in OnEnable; FixedUpdate and the jump methods read this copy.
	/// </summary>
	[HideInInspector]
	public AnimalMovement tempMovementType;

	[SerializeField]
	AnimalDirection animalDirection;

	public AnimalDirection AnimalDirectionProperty {
		get {
			return animalDirection;
		}
		// Rotation is reset before turning 180° around Y for left, so repeated sets never
		// accumulate, and any non-left value faces right. Each set also calls
		// AnimalAge.Initialize, which restarts aging and, for non-seed animals, picks a new random
		// age.
		set {
			animalDirection = value;
			if(animalDirection == AnimalDirection.left) {
				transform.localRotation = Quaternion.identity;
				transform.Rotate(new Vector3(0, 180, 0));
			} else {
				transform.localRotation = Quaternion.identity;
			}
			animalAge.Initialize(this);
		}
	}

	[HideInInspector]
	public KnockBackState knockBackState;

	Rigidbody2D rigidBody2D;
	Animator animator;
	[HideInInspector]
	public AnimalAI animalAI;

	AnimationState animationState;

	[SerializeField]
	float moveScaler = 1.0f;
	[SerializeField]
	float maxSpeed = 1.0f;
	/// <summary>
	/// Recomputed each step as maxSpeed times the age speed multiplier, e.g. 8 × 0.875 = 7 at age
	/// 0.5.
	/// </summary>
	[HideInInspector]
	float tempMaxSpeed = 1.0f;
	[SerializeField]
	float jumpScaler = 1.0f;
	[HideInInspector]
	float tempJumpScaler = 1.0f;
	[SerializeField]
	[Range(0.8f, 1.0f)]
	float jumpHoldScaler = 0.9f;
	[SerializeField]
	[Range(0.8f, 1.0f)]
	float flightHoldScaler = 0.3f;
	[SerializeField]
	float flightScaler = 1.0f;
	float tempFlightScaler = 1.0f;
	[SerializeField]
	float gravityScaler = 1.0f;
	/// <summary>
	/// The knockback impulse is (-direction × this, 0.75 × this), e.g. (-1000, 750) for a
	/// right-facing animal with the default value.
	/// </summary>
	[SerializeField]
	float knockBackScaler = 1000.0f;

	public float lastFramePosX;

	bool onGround;

	bool jump;
	public bool jumpingHigher;
	/// <summary>
	/// Length of the hold-boost window in seconds, before it is scaled by Time.timeScale.
	/// </summary>
	float max_jump_time = 0.5f;

	/// <summary>
	/// The x speed at which the animator plays at normal speed. Slower runs scale animator.speed
	/// down, with a floor of 0.65: x speed 10 gives 0.5, which is raised to 0.65, while 20 gives
	/// 1.0.
	/// </summary>
	const float baseMaxSpeed = 20.0f;

	public bool isDead;

	/// <summary>
	/// Set after death so only one shroom is spawned per life; cleared in OnEnable.
	/// </summary>
	Shroom spawnedShroom;

	public bool OnGround {
		get {
			return onGround;
		}
		set {
			onGround = value;
		}
	}
	[SerializeField]
	AnimalAge animalAge;
	/// <summary>
	/// While true, Die ignores calls unless destroy is passed.
	/// </summary>
	public bool playerCandidate;

	/// <summary>
	/// Caches sibling components. lastFramePosX is also set here and again in OnEnable, so the
	/// first scored step measures from the current position.
	/// </summary>
	void Awake() {
		rigidBody2D = GetComponent<Rigidbody2D>();
		animator = GetComponent<Animator>();
		animalAI = GetComponent<AnimalAI>();
		animalAge = GetComponent<AnimalAge>();
		lastFramePosX = transform.position.x;
	}

	void OnEnable() {
		tempMovementType = movementType;
		animationState = AnimationState.idle;
		OnGround = false;
		jump = false;
		jumpingHigher = false;
		isDead = false;
		animalAI.EnableAI();
		knockBackState = KnockBackState.off;
		// WaitToRecycle disabled these renderers, so they are turned back on for the next life.
		foreach(Renderer childObject in GetComponentsInChildren<Renderer>()) {
			childObject.enabled = true;
		}

		spawnedShroom = null;
		// Sets the limits right away so they hold valid values before the first FixedUpdate.
		tempMaxSpeed = maxSpeed * animalAge.GetSpeedValue();
		tempJumpScaler = jumpScaler * animalAge.GetJumpValue();
		tempFlightScaler = flightScaler * animalAge.GetFlightValue();

		lastFramePosX = transform.position.x;

		playerCandidate = false;
        
		GetComponentInChildren<AnimalMainCollider>().gameObject.layer = LayerMain.Animal;

		framesStuck = 0;

		rigidBody2D.gravityScale = gravityScaler;
	}
    #region Die
    /// <summary>
    /// Calls after death are ignored. With destroy, the object is recycled at once. Otherwise it
    /// plays the die animation and stays until FixedUpdate spawns its shroom.
    /// </summary>
    public void Die(bool destroy = false) {
        if(isDead) {
            return;
        }
        if(!destroy && playerCandidate) {
            Debug.LogWarning("[CANDIDATE] Animal "+name+" was set to die but we didn't let it");
            return;
        }
        isDead = true;
        rigidBody2D.velocity = Vector2.zero;
        // Clears the z tilt left by flight or knockback so the death pose is upright.
        transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);
        if (destroy) {
            Recycle();
        } else {
            SwitchAnimationState(AnimationState.die);
        }
    }

    public void Recycle(bool force = true) {
        StartCoroutine(WaitToRecycle(force));
    }

    /// <summary>
    /// When not forced, waits frame by frame while the mask sprite is visible or the Player
    /// controls this animal. Renderers are then hidden and the Idle trigger set, and one more frame
    /// passes before the object and any spawned shroom are recycled.
    /// </summary>
    IEnumerator WaitToRecycle(bool force) {
        while (!force && (animalAge.maskAnimalSprite.isVisible || this == Player.Instance.currentControllingAnimal)) {
            yield return new WaitForEndOfFrame();
        }
        foreach (Renderer childObject in GetComponentsInChildren<Renderer>()) {
            childObject.enabled = false;
        }
        animator.SetTrigger(AnimalAnimationStateNames.Idle);
        yield return new WaitForEndOfFrame();
        this.gameObject.Recycle();
        if (spawnedShroom) {
            spawnedShroom.Recycle();
        }
    }
    #endregion

    #region Movement logic
    void FixedUpdate() {
		if(isDead) {
			// A dead animal only waits to land. The shroom spawns on its first grounded physics
			// step, and the spawnedShroom check keeps it to one.
			if(!spawnedShroom && OnGround) {
                spawnedShroom = ShroomSpawner.Instance.SpawnShroom(transform.position);
            }
			return;
		}
		// Recomputed every step because AnimalAge keeps raising the age.
		tempMaxSpeed = maxSpeed * animalAge.GetSpeedValue();
		tempJumpScaler = jumpScaler * animalAge.GetJumpValue();
		tempFlightScaler = flightScaler * animalAge.GetFlightValue();
		switch(knockBackState) {
			case KnockBackState.start:
				SwitchAnimationState(AnimationState.knockBack);
				// Pushes opposite to the facing direction and upward.
				Vector2 force = new Vector2(-(int)AnimalDirectionProperty * knockBackScaler, knockBackScaler * 0.75f);
				rigidBody2D.velocity = Vector2.zero;
				rigidBody2D.AddForce(force);
				knockBackState = KnockBackState.ongoing;
				break;

			case KnockBackState.ongoing:
				Vector2 currentVelocity = rigidBody2D.velocity;
				// While rising, flying animals tilt toward their velocity. The turn is limited to
				// 100 × deltaTime radians per step, e.g. 2 radians at a 0.02 s step.
				if(currentVelocity.y > 0) {
					//Note: Not using rigidBody2D.angularVelocity because we want the sprite to shake when knocked back
					if(tempMovementType == AnimalMovement.flying) {
                        Vector3 v1 = rigidBody2D.velocity;
                        if (AnimalDirectionProperty == AnimalDirection.right) {
                            v1 = Quaternion.AngleAxis(90, Vector3.forward) * v1;
                        } else {
                            v1 = Quaternion.AngleAxis(90, Vector3.back) * v1;
                        }
                        float degressPerFrame = 100 * Time.deltaTime;

                        Vector3 rot = Vector3.RotateTowards(transform.right, v1, degressPerFrame, 0);

                        if (AnimalDirectionProperty == AnimalDirection.right) {
                            transform.rotation = Quaternion.LookRotation(Vector3.forward, rot);
                        } else {
                            transform.rotation = Quaternion.LookRotation(Vector3.back, rot);
                        }

                        rot = Vector3.RotateTowards(transform.right, v1, degressPerFrame, 0);
                        rot.Scale(new Vector3(10, 10, 10));
                    }
				} else {
					// Knockback ends once the animal stops rising while flying or grounded,
					// leaving a drift of 0.1 in the facing direction. A falling ground animal
					// stays in ongoing until it lands.
					if(tempMovementType == AnimalMovement.flying || OnGround) {
						knockBackState = KnockBackState.off;
						rigidBody2D.velocity = Vector2.right * 0.1f * (int)animalDirection;
					} else {
						break;
					}
				}
				break;

			default:
				switch(tempMovementType) {
					case AnimalMovement.NONE:
						break;

					case AnimalMovement.ground:
						// Returning here also skips the score update at the end, so a stopped
						// animal adds nothing.
						if((int)AnimalDirectionProperty == 0) {
							if(OnGround) {
								SwitchAnimationState(AnimationState.idle);
							}
							rigidBody2D.velocity = new Vector2(0.0f, rigidBody2D.velocity.y);
							return;
						} else {
							if(OnGround) {
								if(rigidBody2D.velocity.y <= 0.0f) {
									SwitchAnimationState(AnimationState.run);
								}
							}

							// Below the speed limit, a constant force pushes along the facing
							// direction; at or above it, x velocity is clamped to ±tempMaxSpeed.
							if(Mathf.Abs(rigidBody2D.velocity.x) < tempMaxSpeed) {
								rigidBody2D.AddForce((Vector2.right) * moveScaler * (int)AnimalDirectionProperty);
								// Being grounded with almost no x motion counts as stuck. Each
								// consecutive stuck step sets x to tempMaxSpeed, signed by current
								// x times direction, and raises the lift, e.g. 0.3 upward on the
								// third step. Any step that is not stuck resets the count.
								if(OnGround && Mathf.Abs(rigidBody2D.velocity.x) < 0.1f) {
									framesStuck++;
									Debug.LogWarning("Pull " + name + " UP " + framesStuck,this);
									rigidBody2D.velocity = new Vector2(Mathf.Sign(rigidBody2D.velocity.x) * tempMaxSpeed * (int)animalDirection, 0.1f * framesStuck);
								} else {
									framesStuck = 0;
								}
							} else {
								rigidBody2D.velocity = new Vector2(Mathf.Sign(rigidBody2D.velocity.x) * tempMaxSpeed, rigidBody2D.velocity.y);
							}

							//Animation speed is controlled by x-axis velocity
							animator.speed = Mathf.Max(Mathf.Abs(rigidBody2D.velocity.x) / baseMaxSpeed, 0.65f);
							// The jump flag from JumpStart is consumed once. The y velocity is
							// set, not added, to tempJumpScaler × 0.016 × timeScale, and the start
							// time is taken from unscaled time for the hold window.
							if(jump) {
								SwitchAnimationState(AnimationState.jump);
								Vector2 tempVelocity = rigidBody2D.velocity;
								tempVelocity.y = tempJumpScaler * 0.016f * Time.timeScale;
								rigidBody2D.velocity = tempVelocity;
								jump_start_time = Time.unscaledTime;
								jump = false;
							}

							// While held, lift falls with the square of the remaining window. With
							// max_jump_time 0.5 and timeScale 1, at 0.25 s the falloff is (1 −
							// 0.5)² = 0.25, which adds tempJumpScaler × 0.25 × 0.016. After the
							// window the hold ends even if the input is still held.
							if(jumpingHigher) {
								time_since_jump = Time.unscaledTime - jump_start_time;
								float max_hold_jump_time = max_jump_time * Time.timeScale;
								if(time_since_jump < max_hold_jump_time) {
									float falloff = 1 - (time_since_jump / max_hold_jump_time);
									falloff = falloff * falloff;
									float lift = tempJumpScaler * falloff;
									Vector2 velocity = rigidBody2D.velocity;
									velocity.y += lift * 0.016f;
									rigidBody2D.velocity = velocity;
								} else {
									jumpingHigher = false;
								}
							}

							if(!OnGround) {
								if(rigidBody2D.velocity.y < 0.0f) {
									SwitchAnimationState(AnimationState.fall);
								}
							}
						}
						break;

					// Flying animals play run whenever they move and get no jump impulse; holding
					// only adds upward force each step.
					case AnimalMovement.flying:
						if((int)AnimalDirectionProperty == 0) {
							SwitchAnimationState(AnimationState.idle);
							rigidBody2D.velocity = new Vector2(0.0f, rigidBody2D.velocity.y);
							return;
						} else {
							SwitchAnimationState(AnimationState.run);

							if(Mathf.Abs(rigidBody2D.velocity.x) < tempMaxSpeed) {
								rigidBody2D.AddForce((Vector2.right) * moveScaler * (int)AnimalDirectionProperty);
								if(OnGround && Mathf.Abs(rigidBody2D.velocity.x) < 0.1f) {
									framesStuck++;
									Debug.LogWarning("Pull " + name + " UP " + framesStuck,this);
									// Unlike the ground case, the stuck x velocity here has
									// magnitude 1 rather than tempMaxSpeed.
									rigidBody2D.velocity = new Vector2(Mathf.Sign(rigidBody2D.velocity.x) * (int)animalDirection, 0.1f * framesStuck);
								} else {
									framesStuck = 0;
								}
							} else {
								rigidBody2D.velocity = new Vector2(Mathf.Sign(rigidBody2D.velocity.x) * tempMaxSpeed, rigidBody2D.velocity.y);
							}

							//Animation speed is controlled by x-axis velocity
							animator.speed = Mathf.Max(Mathf.Abs(rigidBody2D.velocity.x) / baseMaxSpeed, 0.65f);

							if(jumpingHigher) {
								jump = false;
								rigidBody2D.AddForce(new Vector2(0, tempFlightScaler * flightHoldScaler));
							}

							// Turns the body toward the velocity rotated 90°. A limit of 100
							// radians is more than a half turn, so the facing reaches the target
							// within one step. The green ray shows only in the editor view.
							if(rigidBody2D.velocity != Vector2.zero) {
                                Vector3 v1 = rigidBody2D.velocity;
                                if (AnimalDirectionProperty == AnimalDirection.right) {
                                    v1 = Quaternion.AngleAxis(90, Vector3.forward) * v1;
                                } else {
                                    v1 = Quaternion.AngleAxis(90, Vector3.back) * v1;
                                }
                                float degressPerFrame = 100;

                                Vector3 rot = Vector3.RotateTowards(transform.right, v1, degressPerFrame, 0);

                                if (AnimalDirectionProperty == AnimalDirection.right) {
                                    transform.rotation = Quaternion.LookRotation(Vector3.forward, rot);
                                } else {
                                    transform.rotation = Quaternion.LookRotation(Vector3.back, rot);
                                }

                                rot = Vector3.RotateTowards(transform.right, v1, degressPerFrame, 0);
                                rot.Scale(new Vector3(10, 10, 10));
                                Debug.DrawRay(transform.position, rot,Color.green);
                            }
						}
						break;
				}
				// Score grows by horizontal distance each step, e.g. moving from x 10.0 to 10.3
				// adds 0.3.
				if(Player.Instance.currentControllingAnimal == this) {
					Player.Instance.AddScore(System.Math.Abs(transform.position.x - lastFramePosX));
					lastFramePosX = transform.position.x;
				}
				break;
		}
	}
    /// <summary>
    /// Counts consecutive physics steps in which the animal was grounded with near-zero x speed.
    /// </summary>
    int framesStuck;
    #endregion

    public float GetAnimalSpeed() {
		return rigidBody2D.velocity.x;
	}

	public void KnockBack() {
		knockBackState = KnockBackState.start;
	}

	/// <summary>
	/// Triggers fire only when the state changes, so calling this every step with the same state
	/// does nothing; NONE is ignored.
	/// </summary>
	void SwitchAnimationState(AnimationState newAnimationState) {
		if(newAnimationState == animationState || newAnimationState == AnimationState.NONE) {
			return;
		}

		switch(newAnimationState) {
			case AnimationState.idle:
				animator.SetTrigger(AnimalAnimationStateNames.Idle);
				break;

			case AnimationState.run:
				// Slow starts play RunStart and faster ones play RunLoop; e.g. with tempMaxSpeed 8
				// the split is at an x speed of 2.
				if(Mathf.Abs(rigidBody2D.velocity.x) < tempMaxSpeed * 0.25f) {
					animator.SetTrigger(AnimalAnimationStateNames.RunStart);
				} else {
					animator.SetTrigger(AnimalAnimationStateNames.RunLoop);
				}

				// A run that follows a fall counts as a landing and plays the land sound, in the
				// player or the animal variant.
				if(animationState == AnimationState.fall) {
					if(Player.Instance.currentControllingAnimal == this) {
						Audio.Instance.PlaySFX(SFXType.playerLand);
					} else {
						Audio.Instance.PlaySFX(SFXType.animalLand);
					}
				}
				break;

			case AnimationState.jump:
				animator.SetTrigger(AnimalAnimationStateNames.Jump);
				if(Player.Instance.currentControllingAnimal == this) {
					Audio.Instance.PlaySFX(SFXType.playerJump);
				} else {
					Audio.Instance.PlaySFX(SFXType.animalJump);
				}
				break;

			case AnimationState.fall:
				animator.SetTrigger(AnimalAnimationStateNames.Fall);
				break;

			// Knockback reuses the Fall trigger.
			case AnimationState.knockBack:
				animator.SetTrigger(AnimalAnimationStateNames.Fall);
				break;

            case AnimationState.die:
                animator.SetTrigger(AnimalAnimationStateNames.Die);
                    if (Player.Instance.currentControllingAnimal == this) {
                        Audio.Instance.PlaySFX(SFXType.death);
                    }
                break;

            default:
				break;
		}

		animationState = newAnimationState;
	}

    #region Jump/Fly
    /// <summary>
    /// Ground animals can only start a jump while grounded; flying ones just begin holding upward
    /// force. NONE ignores the call.
    /// </summary>
    public void JumpStart() {
		switch(tempMovementType) {
			case AnimalMovement.NONE:
				return;

			case AnimalMovement.ground:
				if(OnGround) {
					jump = true;
					jumpingHigher = true;
				}
				break;

			case AnimalMovement.flying:
				jumpingHigher = true;
				break;
		}
	}

	public void JumpStop() {
		jumpingHigher = false;
	}


    float jump_start_time;
	float time_since_jump;
    #endregion
    /// <summary>
    /// Affects only flying animals: vertical speed drops to zero and the hold ends.
    /// </summary>
    public void InterruptJumpingHigher() {
		if(tempMovementType == AnimalMovement.flying) {
			rigidBody2D.velocity = new Vector2(rigidBody2D.velocity.x, 0);
			jumpingHigher = false;
		}
	}
}
