/*
 * Keeps the background under the camera horizontally and scales each parallax scroller's speed
 * once at start by multiplier.
 */
using UnityEngine;

public class BGParalax : MonoBehaviour
{
    public CameraPlayerFollower cameraPlayerFollower;
    [SerializeField]
    private OffsetScroller[] parallaxScrollers;
    /// <summary>
    /// Holds seven base speeds, so parallaxScrollers may have at most seven entries.
    /// </summary>
    private float[] parallaxBaseSpeeds = new float[7];
    [SerializeField]
    private float multiplier = 1;
  
    void Start()
    {
        for (int i = 0; i < parallaxScrollers.Length; ++i)
        {
            parallaxBaseSpeeds[i] = parallaxScrollers[i].scrollSpeed;
            parallaxScrollers[i].scrollSpeed = parallaxBaseSpeeds[i] * multiplier;
        }
    }

    void FixedUpdate()
    {
        transform.position = new Vector3(cameraPlayerFollower.transform.position.x,
            transform.position.y, transform.position.z);
    }
}
