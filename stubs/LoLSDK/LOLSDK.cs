// Stand-in for the game platform's SDK (LoLSDK), written from its caller in this project
// (SaveManager). Calls are logged with UnityEngine.Debug.Log and the last values are kept so tests
// can read them. The saved state is kept in one file beside this assembly, so the next start finds it.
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

		/// <summary>The file that SaveState writes and LoadState reads; deleting it starts afresh.</summary>
		public static readonly string StatePath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(typeof(LOLSDK).Assembly.Location), "lolsdk-state.json");

		public void SaveState(string data) {
			UnityEngine.Debug.Log("LOLSDK.SaveState(" + data + ")");
			System.IO.File.WriteAllText(StatePath, data);
		}

		/// <summary>Hands the saved text to the callback; does nothing when nothing is saved.</summary>
		public void LoadState(System.Action<string> callback) {
			bool saved = System.IO.File.Exists(StatePath);
			UnityEngine.Debug.Log("LOLSDK.LoadState(" + (saved ? StatePath : "nothing saved") + ")");
			if (saved) {
				callback(System.IO.File.ReadAllText(StatePath));
			}
		}

		public void GameStateChanged(GameState state) {
			UnityEngine.Debug.Log("LOLSDK.GameStateChanged(" + state + ")");
			LastGameState = state;
		}
	}
}
