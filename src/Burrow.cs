/*
 * A burrow that may hold a planted tree. It returns itself to the pool only once it is off screen
 * and its tree is inactive.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Burrow : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    [SerializeField]
    private MapleTree plantedTree;
    [SerializeField]
    private bool menuBurrow;

    public bool isPlanted { get { return plantedTree != null; } }

    public void SetTree(MapleTree tree)
    {
        plantedTree = tree;
    }

    private void OnEnable()
    {
        // A menu burrow keeps its inspector tree on the first enable only. Every later enable,
        // such as reuse from the pool, starts unplanted.
        if (menuBurrow)
        {
            menuBurrow = false;
        }
        else
        {
            plantedTree = null;
        }
    }

    public void Recycle(bool forceTreeRecycle = false)
    {
        if (!isActiveAndEnabled) return;
        if (forceTreeRecycle && plantedTree)
        {
            plantedTree.Recycle();
        }
            
        StartCoroutine(WaitToRecycle());
    }

    /// <summary>
    /// Polls at each frame end until no camera sees the sprite and the tree, if there is one, is
    /// inactive.
    /// </summary>
    IEnumerator WaitToRecycle()
    {
        while (spriteRenderer.isVisible || (plantedTree && plantedTree.isActiveAndEnabled)) yield return new WaitForEndOfFrame();
        gameObject.Recycle();
    }
}
