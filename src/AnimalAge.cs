/*
 * Ages an animal from a starting value up to 1 in steps every 0.05 seconds. As it ages, its
 * scalable objects grow from 0.8 to 1.2 and the mask tint strengthens. Animal reads the speed,
 * jump and flight multipliers each physics step; they fall from 1 toward 0.75, 0.8 and 0.75.
 */
using UnityEngine;
using System.Collections;

public class AnimalAge : MonoBehaviour {
	private static float scaleBegin = 0.8f;
	private static float scaleEnd = 1.2f;

	private static float runBegin = 1;
	private static float runEnd = 0.75f;

	private static float jumpBegin = 1;
	private static float jumpEnd = 0.8f;

	private static float flyBegin = 1;
	private static float flyEnd = 0.75f;

	Animal animal;
	[SerializeField]
	GameObject[] scalableObjects;
	[SerializeField]
	public SpriteRenderer maskAnimalSprite;

	[SerializeField]
	float age;
	[SerializeField]
	float ageStepValue;
	[SerializeField]
	float whiteAlphaEnd;
	
	/// <summary>
	/// Non-seed animals start at a random age up to 0.75, with the mask offset in z opposite the
	/// facing sign; seeds start at 0. Any running aging loop is replaced.
	/// </summary>
	public void Initialize(Animal animal) {
		this.animal = animal;

		if(animal.animalType != Animal.AnimalType.seed) {
			maskAnimalSprite.transform.localPosition = new Vector3(maskAnimalSprite.transform.localPosition.x, maskAnimalSprite.transform.localPosition.y, -(int)animal.AnimalDirectionProperty * 0.05f);
			age = Random.Range(0.0f, 0.75f);
		} else {
			age = 0.0f;
		}
		if(coroutine != null) {
			StopCoroutine(coroutine);
		}
		coroutine = StartCoroutine(GetOld());
	}

	void OnDisable() {
		if(coroutine != null) {
			StopCoroutine(coroutine);
		}
	}

	Coroutine coroutine;
	private IEnumerator GetOld() {
		// Visuals first update after the first 0.05 s wait, and the loop ends once age is clamped
		// to 1.
		while(age < 1.0f) {
			yield return new WaitForSeconds(0.05f);
			age = Mathf.Clamp01(age + ageStepValue);
			UpdateScale();
			UpdateAgeTint();
		}
	}

	public float GetSpeedValue() {
		// For example, at age 0.5 the speed multiplier is 0.875.
		return Mathf.Lerp(runBegin, runEnd, age);
	}

	public float GetJumpValue() {
		return Mathf.Lerp(jumpBegin, jumpEnd, age);
	}

	public float GetFlightValue() {
		return Mathf.Lerp(flyBegin, flyEnd, age);
	}

	public void UpdateScale() {
		foreach(GameObject obj in scalableObjects) {
			obj.transform.localScale = Vector3.one * Mathf.Lerp(scaleBegin, scaleEnd, age);
		}
	}

    public void UpdateAgeTint() {

		//For normal animals, age is represented by a white transparent overlay
		//For seed, age is represented by changing color from green to gray.
		float tempAlpha = Mathf.Lerp(0, whiteAlphaEnd, age);
		if(animal.animalType != Animal.AnimalType.seed) {
			maskAnimalSprite.color = new Color(1,1,1, tempAlpha);
		} else {
			// Seeds shift from green (0,1,0) toward (0.75a, 1−0.25a, 0.75a), where a is tempAlpha,
			// at full opacity.
			maskAnimalSprite.color = new Color(0.75f * tempAlpha, 1 - 0.25f * tempAlpha, 0.75f * tempAlpha, 1);
		}

		
	}
}
