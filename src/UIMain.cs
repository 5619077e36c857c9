/*
 * Drives the HUD bars and animal icon, and reacts to achievement events. Achievement progress
 * fills the knowledge bar. Once enough achievements are obtained, it fills in the victory texts
 * and opens the food web. The victory panel methods swap the music, toggle the panel, and pause or
 * resume time through a TimescaleController ticket.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class UIMain : MonoBehaviour
{
    [SerializeField] private Image animalIcon;
    [SerializeField] private Sprite[] icons;

    [SerializeField] private Image healthImage;
    [SerializeField] private Image hungerImage;
    [SerializeField] private Color hungryBarAttackingColor;
    [SerializeField] private Color hungryBarFullColor;
    private float hungerAttackThreshold;

    [SerializeField] private Image knowledgeImage;

    // Victory panel stuff
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private Text victoryMaxDistance;
    [SerializeField] private Text victoryFavAnimal;
	[SerializeField] private Text victoryMessagesUnlocked;
    [SerializeField] private FoodWeb foodWeb;

    // Timescale ticket for pausing the game
    private TimescaleTicket timescaleTicket;


	void Start()
    {
        // The threshold is copied once at start, so later changes on the player are not seen here.
        hungerAttackThreshold = Player.Instance.hungerAttackThreshold;

        // OnDestroy undoes these subscriptions so the static events stop calling a destroyed HUD.
        AchievementManager.AchievementObtained += AchievementObtainedHandle;
        AchievementManager.EnoughAchievementsObtained += EnoughAchievementsObtainedHandle;
	}

    void OnDestroy() {
        AchievementManager.AchievementObtained -= AchievementObtainedHandle;
        AchievementManager.EnoughAchievementsObtained -= EnoughAchievementsObtainedHandle;
    }


    public void UpdateHealth(float value) {
        healthImage.fillAmount = Mathf.Clamp(value, 0, 1);
    }

    public void UpdateHunger(float value) {
        hungerImage.fillAmount = Mathf.Clamp(value, 0, 1);
        // Compares the unclamped value; e.g. with a threshold of 0.3, a value of 0.2 shows the
        // attacking color.
        if (value < hungerAttackThreshold) {
            hungerImage.color = hungryBarAttackingColor; 
        } else {
            hungerImage.color = hungryBarFullColor;
        }
    }

    public void UpdateKnowledge(float value) {
        knowledgeImage.fillAmount = Mathf.Clamp(value, 0, 1);
    }


    public void SetIcon(Animal.AnimalType iconType) {
        // Icons are indexed from enum value 1, so the type with value 1 uses icons[0]; NONE clears
        // the sprite.
        animalIcon.sprite = iconType == Animal.AnimalType.NONE 
            ? null
            : icons[(int)iconType - 1];
    }


    // Stop time in the down scene
    public void PauseGame() {
        // A STOP ticket makes the timescale product zero, which freezes time until the ticket is
        // released.
        timescaleTicket = TimescaleController.SetTimeScale(TimescaleVelocity.STOP);
    }

    public void ResumeGame() {
        // Does nothing if the game was never paused through this HUD.
        if (timescaleTicket == null) return;

        TimescaleController.ReleaseTimeScale(timescaleTicket);
    }



    // Victory panel stuff
    public void AchievementObtainedHandle(int obtainedCount, int count) {
        // The float cast avoids integer division; 3 of 12 achievements fills the bar to 0.25.
        UpdateKnowledge((float)obtainedCount / count);
    }

    public void EnoughAchievementsObtainedHandle(int obtainedCount, int count) {

        // Check curr distance run and max distance
        int score;
        Animal.AnimalType favAnimal;
        // Uses whichever distance is higher; on a tie, the stored max and favorite animal are
        // used.
        if (Player.Instance.playerScoreCurrent > Player.Instance.playerScoreMax)
        {
            score = Mathf.FloorToInt(Player.Instance.playerScoreCurrent);
            favAnimal = Player.Instance.currentControllingAnimal.animalType;
        }
        else
        {
            score = Mathf.FloorToInt(Player.Instance.playerScoreMax);
            favAnimal = Player.Instance.favAnimal;
        }

        this.victoryMaxDistance.text = score.ToString() + " m";
        this.victoryMessagesUnlocked.text = obtainedCount.ToString() + " / " + count.ToString();


        this.victoryFavAnimal.text = Localization.GetText(Animal.animalName(favAnimal));


        // The flag is set before ShowFoodWeb so it is already in place when the food web opens.
        this.foodWeb.showVictoryPanelAfterClose = true;
        this.foodWeb.ShowFoodWeb();
    }


    // Handled by Player.cs on death
    public void showVictoryPanel()
    {
        Audio.Instance.PlayMainMusic(false);
        Audio.Instance.PlayVictoryMusic(true);

        victoryPanel.SetActive(true);

        PauseGame();
    }

    public void HideVictoryPanel()
    {
        Audio.Instance.PlayMainMusic(true);

        victoryPanel.SetActive(false);
        ResumeGame();
    }
}
