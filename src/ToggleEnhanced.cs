/*
 * Keeps a toggle's background color and localized label in step with its on/off state.
 */
using UnityEngine;
using UnityEngine.UI;

public class ToggleEnhanced : MonoBehaviour
{
	[SerializeField] private Toggle toggleComponent;
	[SerializeField] private Image bgImage;

	[SerializeField] private Color onColor;
	[SerializeField] private Color offColor;

    [SerializeField] private Text text;
    [SerializeField] private string textKeyOn;
    [SerializeField] private string textKeyOff;


	// Use this for initialization
	void Start()
	{
		toggleComponent.onValueChanged.AddListener(OnToggleValueChanged);
        // Applies the starting state once, since the listener only runs when the value changes
        // later.
        OnToggleValueChanged(toggleComponent.isOn);
	}

    private void OnToggleValueChanged(bool isOn) {
	    // The color follows the passed value, while the label reads the toggle directly.
	    bgImage.color = isOn ? onColor : offColor;

        if (toggleComponent.isOn) {
            text.text = Localization.GetText(textKeyOn);
        } else {
		    text.text = Localization.GetText(textKeyOff);
		}
    }
}
