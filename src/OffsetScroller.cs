using UnityEngine;

/// <summary>
/// Scrolls its renderer's texture with the camera's speed, for the parallax background.
/// </summary>
public class OffsetScroller : MonoBehaviour
{
    public float scrollSpeed;
    [SerializeField] private CameraPlayerFollower cameraPlayerFollower;
    private Renderer scrolledRenderer;

    void Awake()
    {
        scrolledRenderer = GetComponent<Renderer>();
    }

    void Update()
    {
        Vector2 offset = scrolledRenderer.material.mainTextureOffset;
        offset.x += cameraPlayerFollower.GetCameraSpeed() * scrollSpeed * Time.deltaTime;
        scrolledRenderer.material.mainTextureOffset = offset;
    }
}
