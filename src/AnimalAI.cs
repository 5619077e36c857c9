/*
 * Chooses a per-frame behavior from the sibling Animal's type, read once in Awake, and steers it
 * only through JumpStart and JumpStop. Fly and seed hold a climb between two heights; rat, fox and
 * cougar make single jumps whenever shouldJump is set.
 */
using UnityEngine;

public class AnimalAI : MonoBehaviour {
	[SerializeField]
	float ratJumpDistance = 15;

	[SerializeField]
	float flyJumpStartHeight = 3.0f;
	[SerializeField]
	float flyJumpStopHeight = 4.0f;

	[SerializeField]
	float seedJumpStartHeight  = -1.1f;
	[SerializeField]
	float seedJumpStopHeight  = -0.7f;

	Animal.AnimalType animalType;
	Animal animal;

	bool isJumping;
	/// <summary>
	/// Starts true and is not reset in OnEnable, so the first update jumps; later jumps need Jump
	/// or the rat's distance trigger.
	/// </summary>
	bool shouldJump = true;

    void Awake() {
		animal = gameObject.GetComponent<Animal>();
		animalType = animal.animalType;
	}

	void OnEnable() {
		isJumping = false;
	}

	void Update () {
		switch(this.animalType) {
			case Animal.AnimalType.fly:
				RunFlyAI();
				break;
			case Animal.AnimalType.seed:
				RunSeedAI();
				break;
			case Animal.AnimalType.rat:
				RunRatAI();
				break;
			case Animal.AnimalType.fox:
				RunFoxAI();
				break;
			case Animal.AnimalType.cougar:
				RunPumaAI();
				break;
		}
	}
	void RunFlyAI() {
		if(!isJumping) {
			// The hold starts below the start height and ends above the stop height. A fly, for
			// example, climbs from under 3 until it passes 4, so it does not toggle every frame.
			if(gameObject.transform.position.y < flyJumpStartHeight) {
				animal.JumpStart();
				isJumping = true;
			}
		}
		if(isJumping) {
			if(gameObject.transform.position.y > flyJumpStopHeight) {
				animal.JumpStop();
				isJumping = false;
			}
		}
	}
	void RunSeedAI() {
		if(!isJumping) {
			if(gameObject.transform.position.y < seedJumpStartHeight) {
				animal.JumpStart();
				isJumping = true;
			}
		}
		if(isJumping) {
			if(gameObject.transform.position.y > seedJumpStopHeight) {
				animal.JumpStop();
				isJumping = false;
			}
		}
	}
	void RunRatAI() {
		// While the controlled animal is alive and within ratJumpDistance, shouldJump is set again
		// every frame; Animal ignores ground jumps while airborne.
		if(Player.Instance.currentControllingAnimal != null && !Player.Instance.currentControllingAnimal.isDead) {
			float distance = Vector3.Distance(gameObject.transform.position, Player.Instance.currentControllingAnimal.transform.position);
			if(distance < ratJumpDistance) {
                shouldJump = true;
			}
		}
        if (shouldJump) {
            DoJump();
        }
    }

    void RunFoxAI() {
        if (shouldJump) {
            DoJump();
        }
    }

    void RunPumaAI() {
        if (shouldJump) {
            DoJump();
        }
    }

    void DoJump() {
        animal.JumpStart();
        shouldJump = false;
    }
    /// <summary>
    /// Also ends any hold in progress, so the animal stops climbing.
    /// </summary>
    public void DisableAI() {
		this.enabled = false;
		if(animal != null) {
			animal.JumpStop();
		}
		isJumping = false;
	}
	public void EnableAI() {
		this.enabled = true;
		isJumping = false;
	}
    public void Jump() {
        shouldJump = true;
    }
}
