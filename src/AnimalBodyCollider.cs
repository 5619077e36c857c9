/*
 * Tracks how an animal's body touches ground and walls. Each entering contact is classed once as a
 * frontal wall hit or a standing contact, and that class is stored per collider so that exit
 * undoes it. A counter of standing contacts drives animal.OnGround. A wall hit knocks the animal
 * back, then either reports to Player or kills an NPC.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimalBodyCollider : MonoBehaviour
{
    Animal animal;
    int onGroundCounter = 0;
    /// <summary>
    /// Maps each touching collider to whether its contact was counted toward onGroundCounter, so
    /// that OnCollisionExit2D decrements only for contacts that OnCollisionEnter2D counted.
    /// </summary>
    Dictionary<Collider2D, bool> wallHitMap;

    void Start()
    {
        animal = gameObject.GetComponentInParent<Animal>();
    }

    void OnEnable()
    {
        // Reset on enable so that a reused object starts with no contacts.
        this.onGroundCounter = 0;
        wallHitMap = new Dictionary<Collider2D, bool>();
    }

    public void OnCollisionEnter2D(Collision2D other)
    {
        // A wall hit needs a sideways normal whose sign differs from the sign of the facing
        // direction's integer value. Mathf.Sign gives 1 for 0.
        var wallHit = other.contacts[0].normal.x != 0 && Mathf.Sign(other.contacts[0].normal.x) != Mathf.Sign((int)animal.AnimalDirectionProperty);
        wallHitMap.Add(other.collider, !wallHit);
        if (wallHit && other.gameObject.layer == LayerMain.Wall)
        {
            animal.KnockBack();
            if (animal == Player.Instance.currentControllingAnimal)
            {
                Player.Instance.WallHit();
            }
            else
            {
                animal.Die();
            }
        }
        else if (!wallHit && (other.gameObject.layer == LayerMain.Ground || other.gameObject.layer == LayerMain.Wall))
        {//if is on ground or wall 
            ++onGroundCounter;
            if (onGroundCounter > 0)
            {
                animal.OnGround = true;
            }

        }
    }

    public void OnCollisionExit2D(Collision2D other)
    {
        var countedOnGround = false;
        if (other.gameObject.layer == LayerMain.Wall || other.gameObject.layer == LayerMain.Ground)
        {//if is on ground or wall 
            if (!wallHitMap.TryGetValue(other.collider, out countedOnGround))
            {
                Debug.LogError("Can't get wallHitMap value for " + other.collider.name, other.collider.gameObject);
            }
        }
        wallHitMap.Remove(other.collider);

        if (countedOnGround)
        {
            --onGroundCounter;
            if (onGroundCounter < 1)
            {
                animal.OnGround = false;
            }
        }
    }
}
