using UnityEngine;


#if UNITY_WEBGL
using LoLSDK;
#endif


public class SaveManager : MonoBehaviour
{
    
	private static SaveManager instance;

    public static SaveManager Instance
    {
        get
        {
            if (instance == null)
            {
                SaveManager manager = FindObjectOfType<SaveManager>();
                if (manager == null) {
                    Debug.LogError("Couldn't find any SaveManager instances in the scene");
                    return null;
                }
                manager.Awake();
            }

            return instance;
        }
    }



	protected void Awake()
	{
		// Instance may already have run it before Unity's own call.
		if (instance == this) return;
		if (instance != null && instance != this)
		{
			Debug.LogError("Destroyed duplicate SaveManager instance " + gameObject.name);
			Destroy(gameObject);
		}
		else
		{
			instance = this;

			DontDestroyOnLoad(this);
		}

        AchievementManager.AchievementObtained += AchievementObtainedHandle;
        AchievementManager.EnoughAchievementsObtained += EnoughAchievementsObtainedHandle;
	}

    void OnDestroy() {
        AchievementManager.AchievementObtained -= AchievementObtainedHandle;
        AchievementManager.EnoughAchievementsObtained -= EnoughAchievementsObtainedHandle;
    }


    public void SaveMaxScore(float score) {
        SaveProgress(Mathf.FloorToInt(score), AchievementManager.ObtainedCount, AchievementManager.Count());
    }

    private void AchievementObtainedHandle(int obtainedCount, int count) {
        int score;
        if (Player.Instance.playerScoreCurrent > Player.Instance.playerScoreMax) {
            score = Mathf.FloorToInt(Player.Instance.playerScoreCurrent);
        } else {
            score = Mathf.FloorToInt(Player.Instance.playerScoreMax);
        }
        SaveProgress(score, obtainedCount, count);
    }

    private void EnoughAchievementsObtainedHandle(int obtainedCount, int count) {
        AchievementObtainedHandle(obtainedCount, count);
        GameCompleted();
    }


#if UNITY_WEBGL
    void Start() {
        LOLSDK.Instance.LoadState(state => AchievementManager.ObtainAchievementsInJSON(SimpleJSON.JSON.Parse(state)));
    }

    void SaveProgress(int score, int obtainedCount, int count) {
        LOLSDK.Instance.SubmitProgress(score, obtainedCount, count);
        LOLSDK.Instance.SaveState(AchievementManager.GenerateSimpleAchievementJSON().ToString());
    }

    void GameCompleted() {
        LOLSDK.Instance.GameStateChanged(LOLSDK.GameState.COMPLETED);
    }
#else
	void Start()
	{
	}

	void SaveProgress(int score, int obtainedCount, int count)
	{
	}

	void GameCompleted()
	{
    }
#endif
}
