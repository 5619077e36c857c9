using System.Collections;
using UnityEngine;

/// <summary>
/// A tree grown from a burrow. Its first child marks where a new seed sprouts.
/// </summary>
public class MapleTree : MonoBehaviour
{
    [SerializeField] private SpriteRenderer spriteRenderer;

    public void Recycle()
    {
        StartCoroutine(WaitToRecycle());
    }

    /// <summary>
    /// Waits until no camera renders the sprite, then one more frame, before returning the object
    /// to the pool.
    /// </summary>
    private IEnumerator WaitToRecycle()
    {
        while (spriteRenderer.isVisible)
        {
            yield return new WaitForEndOfFrame();
        }
        yield return new WaitForEndOfFrame();

        gameObject.Recycle();
    }
}
