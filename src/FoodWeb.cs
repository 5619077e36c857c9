using UnityEngine;

/// <summary>
/// The food web panel, its first child, showing the web's picture.
/// </summary>
public class FoodWeb : MonoBehaviour
{
    [SerializeField] private UIMain uiMain;
    // Set by UIMain when every achievement is obtained: the victory panel follows the food web.
    public bool showVictoryPanelAfterClose;

    public void ShowFoodWeb()
    {
        transform.GetChild(0).gameObject.SetActive(true);
        Audio.Instance.PlaySFX(SFXType.panelOpen);
    }

    /// <summary>
    /// For the panel's close button.
    /// </summary>
    public void HideFoodWeb()
    {
        transform.GetChild(0).gameObject.SetActive(false);
        if (showVictoryPanelAfterClose)
        {
            showVictoryPanelAfterClose = false;
            uiMain.showVictoryPanel();
        }
    }
}
