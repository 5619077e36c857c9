/*
 * Routes the trigger contacts of an animal's main collider by layer. For the animal that Player
 * controls, animals (split into carcasses and living ones), spikes, holes and burrows become
 * Player hit calls, and these are ignored while the player is dead. For any other animal, a hole
 * kills it and a matching direction warning makes its AI jump.
 */
using UnityEngine;

public class AnimalMainCollider : MonoBehaviour
{
    Animal animal;

    void Start()
    {
        animal = gameObject.GetComponentInParent<Animal>();
    }

    public void OnTriggerEnter2D(Collider2D other)
    {
        if (animal == Player.Instance.currentControllingAnimal)
        {
            if (Player.Instance.isPlayerDead) return;

            if (other.gameObject.layer == LayerMain.Animal)
            {
                Animal otherAnimal = other.gameObject.GetComponentInParent<Animal>();
                // Colliders on the animal layer that have no Animal parent are ignored.
                if (otherAnimal == null) return;
                if (otherAnimal.isDead)
                {
                    Player.Instance.CarcassHit(otherAnimal);
                }
                else
                {
                    Player.Instance.AnimalHit(otherAnimal);
                }
            }
            else if (other.gameObject.layer == LayerMain.Spikes)
            {
                Player.Instance.SpikeHit();
            }
            else if (other.gameObject.layer == LayerMain.Hole)
            {
                Player.Instance.HoleHit();
            }
            else if (other.gameObject.layer == LayerMain.Burrow)
            {
                Burrow burrow = other.gameObject.GetComponent<Burrow>();
                Player.Instance.BurrowHit(burrow);
            }
        }
        else
        {//npc
            if (other.gameObject.layer == LayerMain.Hole)
            {
                animal.Die(true);
                return;
            }
            // Warnings are one-sided: a left warning acts only on an animal facing left, and a
            // right warning only on one facing right.
            if ((other.gameObject.layer == LayerMain.LeftDirWarning) &&
                animal.AnimalDirectionProperty == Animal.AnimalDirection.left)
            {
                animal.animalAI.Jump();
            }
            else if ((other.gameObject.layer == LayerMain.RightDirWarning) && 
                animal.AnimalDirectionProperty == Animal.AnimalDirection.right)
            {
                animal.animalAI.Jump();
            }
        }
    }
}
