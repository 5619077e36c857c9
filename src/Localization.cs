using SimpleJSON;
using UnityEngine;

/// <summary>
/// Texts by key from the "language" resource, loaded once on first use.
/// </summary>
public static class Localization {

	private static JSONNode texts;

	public static string GetText(string key) {
		if(texts == null) {
			TextAsset data = Resources.Load("language") as TextAsset;
			texts = data == null ? null : JSON.Parse(data.text);
			if(texts == null) {
				Debug.LogError("Localization: Could not load the language resource.");
				texts = JSON.Parse("{}");
			}
		}
		// A missing key reads as a null node, whose Value is empty.
		string text = key == null ? string.Empty : texts[key].Value;
		if(string.IsNullOrEmpty(text)) {
			Debug.LogWarning("Localization: No text for key [" + key + "].");
			return key;
		}
		return text;
	}
}
