/*
 * Moves an orthographic camera after either an animal or a fixed point. It leads the animal in its
 * facing and widens the view as the animal speeds up. SetAnimalToFollow and SetPositionToShow
 * switch the target. A change of facing fires CameraDirectionChangedEvent and empties both
 * spawners' lists. FixedUpdate smooths x, y and size toward their goals each step.
 */
using System;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A concrete UnityEvent subclass, so that the event can be shown and bound in the inspector.
/// </summary>
[Serializable]
public class AnimalDirectionEvent : UnityEvent<Animal.AnimalDirection> { }

public class CameraPlayerFollower : MonoBehaviour
{
    [SerializeField]
    private Animal animalTarget;
    [SerializeField]
    private Vector3 posTarget;
    private float moveVelocity;
    private float sizeVelocity;
    private Rigidbody2D playerRb2d;
    private Camera camera;
    public AnimalDirectionEvent CameraDirectionChangedEvent;

    private Animal.AnimalDirection currentDirection;
    [SerializeField]
    private float dampTime = 0.15f;
    [SerializeField]
    private float cameraDefaultSize = 5f;
    [SerializeField]
    private float cameraSizeOnRun = 0.1f;

    private void Awake()
    {
        camera = GetComponent<Camera>();
        // A target set in the inspector is followed from the start, as SetAnimalToFollow would.
        playerRb2d = animalTarget ? animalTarget.GetComponent<Rigidbody2D>() : null;
        // The fixed-point target used until an animal is set, 20 units below the start.
        posTarget = transform.position + Vector3.down * 20;
        if (CameraDirectionChangedEvent == null)
        {
            CameraDirectionChangedEvent = new AnimalDirectionEvent();
        }
    }

    public void SetAnimalToFollow(Animal animal)
    {
        animalTarget = animal;
        playerRb2d = animalTarget.GetComponent<Rigidbody2D>();
        Debug.LogWarning("Set animal to follow: " + animal.name + " dir: " + animal.AnimalDirectionProperty);
        // currentDirection starts at the enum's default value, so the first animal with a
        // different facing also triggers the reset.
        if (animal.AnimalDirectionProperty != currentDirection)
        {
            currentDirection = animal.AnimalDirectionProperty;
            CameraDirectionChangedEvent.Invoke(animal.AnimalDirectionProperty);
            AnimalSpawner.Instance.ResetAnimalInstanceList();
            BurrowSpawner.Instance.ResetBurrowInstanceList();
        }
    }

    public void SetPositionToShow(Vector3 position)
    {
        animalTarget = null;
        playerRb2d = null;
        posTarget = position;
    }

    public float GetCameraSpeed()
    {
        if (playerRb2d != null)
        {
            return playerRb2d.velocity.x;
        }

        return 0;
    }

    public Animal.AnimalDirection TargetDirection()
    {
        return animalTarget.AnimalDirectionProperty;
    }

    private void FixedUpdate()
    {
        Vector3 animalTargetPosition;
        float animalTargetRb2dVelocityX;
        float animalTargetViewportX;
        if (animalTarget)
        {
            animalTargetPosition = animalTarget.transform.position;
            animalTargetRb2dVelocityX = playerRb2d.velocity.x;
            // The animal sits at 80% of the view width when facing left and at 20% when facing
            // right, which leaves more room ahead of it.
            switch (animalTarget.AnimalDirectionProperty)
            {
                case Animal.AnimalDirection.left:
                    animalTargetViewportX = 0.8f;
                    break;
                case Animal.AnimalDirection.right:
                    animalTargetViewportX = 0.2f;
                    break;
                default:
                    animalTargetViewportX = 0.5f;
                    break;
            }
        }
        else
        {
            animalTargetPosition = posTarget;
            animalTargetRb2dVelocityX = 0;
            animalTargetViewportX = 0.5f;
        }

        // targetX is how far the camera must move, plus a quarter second of lead. For example, an
        // animal at x 10, a viewport point at x 4 and a velocity of 8 give 10 − 4 + 2 = 8.
        var targetX = animalTargetPosition.x -
            camera.ViewportToWorldPoint(new Vector3(animalTargetViewportX, 0.5f, 0)).x +
            animalTargetRb2dVelocityX * 0.25f;

        var posX = transform.position.x + targetX;
        posX = Mathf.SmoothDamp(transform.position.x, posX, ref moveVelocity, dampTime);

        // vel is reset every step, so the vertical damping restarts from zero velocity each time,
        // with half the damp time.
        var vel = 0f;
        var posY = Mathf.SmoothDamp(transform.position.y,
                Mathf.Clamp(camera.WorldToViewportPoint(animalTargetPosition).y * 3f + cameraDefaultSize * 0.5f, -1, 5),
                ref vel, dampTime * 0.5f);

        transform.position = new Vector3(
            posX,
            posY,
            transform.position.z);

        // For example, a default size of 5, a speed of 10 and a cameraSizeOnRun of 0.1 give a goal
        // size of 6.
        camera.orthographicSize =
            Mathf.SmoothDamp(camera.orthographicSize, cameraDefaultSize + Mathf.Abs(animalTargetRb2dVelocityX * cameraSizeOnRun), ref sizeVelocity, dampTime);
    }

}
