/*
 * Each frame, reports jump as held to the player while Space is down or a pointer is pressed on
 * this element.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PlayerJumpButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    private bool mouseDown;

    public void OnPointerDown(PointerEventData e)
    {
        mouseDown = true;
    }

    public void OnPointerUp(PointerEventData e)
    {
        mouseDown = false;
    }

    void Update() {
		Player.Instance.UpdateControls(Input.GetKey(KeyCode.Space) || mouseDown);
    }
}
