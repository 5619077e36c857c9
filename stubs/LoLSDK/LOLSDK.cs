// Stand-in for the game platform's SDK (LoLSDK), written from its caller in this project
// (SaveManager). Calls are logged with UnityEngine.Debug.Log and the last values are kept so tests
// can read them.
namespace LoLSDK {

	public class LOLSDK {

		public enum GameState { COMPLETED }

		private static readonly LOLSDK instance = new LOLSDK();

		/// <summary>Always available.</summary>
		public static LOLSDK Instance {
			get { return instance; }
		}

		public int LastScore { get; private set; }
		public int LastCurrentProgress { get; private set; }
		public int LastMaximumProgress { get; private set; }
		/// <summary>Null until GameStateChanged has been called.</summary>
		public GameState? LastGameState { get; private set; }

		public void SubmitProgress(int score, int currentProgress, int maximumProgress) {
			UnityEngine.Debug.Log("LOLSDK.SubmitProgress(" + score + ", " + currentProgress + ", " + maximumProgress + ")");
			LastScore = score;
			LastCurrentProgress = currentProgress;
			LastMaximumProgress = maximumProgress;
		}

		public void GameStateChanged(GameState state) {
			UnityEngine.Debug.Log("LOLSDK.GameStateChanged(" + state + ")");
			LastGameState = state;
		}
	}
}
