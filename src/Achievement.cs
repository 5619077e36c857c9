using SimpleJSON;
using System.Collections.Generic;

/// <summary>
/// One entry of the "achievements" resource, as loaded by AchievementManager.
/// </summary>
public class Achievement {

	public int id;
	public string title;
	public string message;
	public bool obtained;
	// Ids of the achievements that must be obtained before this one.
	public List<int> requirements;

	public Achievement(JSONNode json) {
		id = json["ID"].AsInt;
		title = json["title"].Value;
		message = json["message"].Value;
		obtained = false;
		requirements = new List<int>();
		JSONNode requirementsJson = json["requirements"];
		for(var i = 0; i < requirementsJson.Count; i++) {
			requirements.Add(requirementsJson[i].AsInt);
		}
	}

	//Only the id and obtained flag are stored, as read back by AchievementManager.ObtainAchievementsInJSON
	public JSONNode ToSimplifiedJSON() {
		JSONNode json = JSON.Parse("{}");
		json["ID"] = id;
		json["obtained"] = obtained;
		return json;
	}
}
