/*
 * Keeps a static registry of achievements loaded from the "achievements" text resource. Each
 * achievement is indexed both by numeric id and by a "title|message" key, and the registry counts
 * how many have been obtained. The static constructor loads the data, so the maps are filled
 * before any member is used. Game code obtains achievements by id or by key; that path checks
 * prerequisites, marks the achievement obtained, raises events and increments the shared counter.
 * Save data goes out through GenerateSimpleAchievementJSON and comes back through
 * ObtainAchievementsInJSON, which skips the prerequisite checks.
 */
using SimpleJSON;
using System.Collections.Generic;
using UnityEngine;

public static class AchievementManager {

	#region Achievement obtained events
	public delegate void AchievementObtainedHandler(int obtainedCount, int count);
	public delegate void EnoughAchievementsObtainedHandler(int obtainedCount, int count);

	/// <summary>
	/// Raised once for each newly obtained achievement, with the running obtained count and the
	/// total number loaded.
	/// </summary>
	public static event AchievementObtainedHandler AchievementObtained;
	/// <summary>
	/// Raised only when the obtained count equals the total, e.g. on the fifth obtain when five
	/// achievements are loaded.
	/// </summary>
	public static event EnoughAchievementsObtainedHandler EnoughAchievementsObtained;
	#endregion

	private static Dictionary<int, Achievement> achievementMap;
	/// <summary>
	/// Keys are title and message joined by '|', so title "A" with message "B" gives "A|B".
	/// </summary>
	private static Dictionary<string,int> messageAchievementMap;
	/// <summary>
	/// Incremented only by ObtainAchievementById and reset only by ClearAchievementData; reloading
	/// data leaves it unchanged.
	/// </summary>
	private static int obtainedCount;

	public static int ObtainedCount {
		get {
			return obtainedCount;
		}
	}

	static AchievementManager() {
		achievementMap = new Dictionary<int, Achievement>();
		messageAchievementMap = new Dictionary<string, int>();
		obtainedCount = 0;
		LoadAchievementData();
	}

	#region Clearing achievements
	/// <summary>
	/// Empties both maps and the counter without reloading, so Count() returns 0 until
	/// LoadAchievementData runs again.
	/// </summary>
	public static void ClearAchievementData() {
		achievementMap.Clear();
		messageAchievementMap.Clear();
		obtainedCount = 0;
	}
	#endregion

	#region Loading and obtaining achievements
	//Load achievement data to memory
	public static void LoadAchievementData() {
		TextAsset data = Resources.Load("achievements") as TextAsset;
		string achievementString = data.text;
		JSONNode json = JSON.Parse(achievementString);
		for (var i = 0; i < json.Count; i++) {
			//If the id is for hidden achievement, don't add it to be an achievement
			if(!json[i]["isAchievement"].AsBool) {
				continue;
			}
			Achievement achievement = new Achievement(json[i]);
			// Both inserts share one try block. A duplicate id throws before the key insert, so
			// that entry is dropped. A new id with a repeated title|message stays in
			// achievementMap but has no key lookup. Calling LoadAchievementData again without
			// clearing sends every entry down this path.
			try {
				achievementMap.Add(achievement.id, achievement);
				messageAchievementMap.Add(achievement.title + '|'+ achievement.message, achievement.id);
			} catch(System.ArgumentException) {
				Debug.LogWarning("AchievementManager: Error while inserting achievement to dictionary: "+achievement.id + " " + achievement.title + '|' + achievement.message);
				continue;
			}
		}
	}

	//Get all achievements from list
	public static void ObtainAchievementsInJSON(JSONNode achievementJson) {
		if(achievementJson == null) {
			Debug.LogWarning("[AchievementManager] ObtainAchievementsInJSON received NULL JSON. Ignoring.");
			return;
		}
		// Each entry is read through its "obtained" and "ID" fields; unobtained entries and ids
		// missing from the map are skipped.
		for(var i = 0; i < achievementJson.Count; i++) {
			if(!achievementJson[i]["obtained"].AsBool) {
				continue;
			}
			int id = achievementJson[i]["ID"].AsInt;
			if(!achievementMap.ContainsKey(id)) {
				Debug.LogWarning("AchievementManager: Error in getting achievement by List, ID: " + id + " was not found.");
				continue;
			}
			// Prerequisites are ignored, so saved entries apply in any order. The id is known to
			// exist here, which ObtainAchievementById needs when it ignores requirements.
			// Achievements that are already obtained change nothing and raise no event.
			ObtainAchievementById(id, true);
		}
	}

	//Get providing-achievements-only data for Storage
	public static JSONNode GenerateSimpleAchievementJSON() {
		// Starts from an empty JSON array and appends each achievement's simplified form in
		// dictionary enumeration order.
		JSONNode achievementStorageData = JSON.Parse("[]");
		foreach(KeyValuePair<int, Achievement> data in achievementMap) {
			achievementStorageData.Add(data.Value.ToSimplifiedJSON());
		}
		return achievementStorageData;
	}

	//Get the amount of achievements
	public static int Count() {
		return achievementMap.Count;
	}
	#endregion

	#region Validation
	/// <summary>
	/// Checks every requirement of every achievement rather than stopping at the first gap, so each
	/// dangling id gets its own warning; returns false if any was missing.
	/// </summary>
	public static bool ValidateRequirementLists() {
		bool valid = true;
		foreach(KeyValuePair<int,Achievement> data in achievementMap) {
			foreach(int requirement in data.Value.requirements) {
				if(!achievementMap.ContainsKey(requirement)) {
					valid = false;
					Debug.LogWarning("AchievementManager: Validation of Achievement "+data.Value.id+" includes required achievement "+requirement+", that was not found.");
					continue;
				}
			}
		}
		return valid;
	}
	#endregion

	#region Obtain and check achievements
	//Return an achievement id from a combination of title and message
	public static int AchievementIDbyMessage(string titleKey, string messageKey) {
		string key = titleKey + '|' + messageKey;
		int id = 0;
		// On a miss this returns -1, and every by-message caller below checks for -1 before
		// indexing achievementMap.
		if(!messageAchievementMap.TryGetValue(key,out id)) {
			Debug.LogError("AchievementManager: Tried to get NONEXISTENT achievement by title|message ["+titleKey+"|"+messageKey+"]");
			return -1;
		}
		return id;
	}

	//Hidden achievements won't be obtained with this function
	//Obtain an achievement
	public static void ObtainAchievementById(int id, bool ignoreRequirements = false) {
		// When requirements are checked, an unknown id fails RequirementsMet and returns here.
		// When ignoreRequirements is true, the id must already be in the map, because the indexer
		// below would throw.
		if( !ignoreRequirements && !RequirementsMet(id)) {
			return;
		}
		//We're making sure that an achievement cannot be obtained multiple times
		if(achievementMap[id].obtained) {
			return;
		}
		achievementMap[id].obtained = true;
		obtainedCount++;
		if(AchievementObtained != null) {
			AchievementObtained.Invoke(obtainedCount,Count());
		}
		if(EnoughAchievementsObtained != null && obtainedCount == Count()) {
			EnoughAchievementsObtained.Invoke(obtainedCount, Count());
		}
	}

	public static void ObtainAchievementByMessage(string titleKey, string messageKey) {
		int id = AchievementIDbyMessage(titleKey, messageKey);
		if(id == -1) {
			return;
		}
		// Goes through the prerequisite check, unlike loading from JSON.
		ObtainAchievementById(id);
	}

	//Checks if prerrequisites are met
	public static bool RequirementsMetByMessage(string titleKey, string messageKey) {
		int id = AchievementIDbyMessage(titleKey, messageKey);
		if(id == -1) {
			return false;
		}
		return RequirementsMet(id);
	}

	//Checks if prerrequisites are met
	public static bool RequirementsMet(int id) {
		if(!achievementMap.ContainsKey(id)) {
			Debug.LogWarning("AchievementManager: Tried to get prerrequisites for a nonexistant Achievement with ID " + id);
			return false;
		}
		// An empty requirement list leaves this true. The loop stops at the first unobtained
		// prerequisite. Requirement ids absent from the map are logged and do not block.
		bool requirementsMet = true;
		foreach(int reqId in achievementMap[id].requirements) {
			if(!achievementMap.ContainsKey(reqId)) {
				Debug.LogError("AchievementManager: Tried to get NONEXISTENT achievement " + reqId + " as requirement to achievement " + id);
				continue;
			}
			if(!achievementMap[reqId].obtained) {
				requirementsMet = false;
				break;
			}
		}
		return requirementsMet;
	}
	#endregion

	#region Check if an achievement is already obtained.
	//Check if an achievement is obtained
	public static bool CheckAchievementByMessage(string titleKey, string messageKey) {
		int id = AchievementIDbyMessage(titleKey, messageKey);
		if(id == -1) {
			return false;
		}
		// The id came from messageAchievementMap, which only receives ids already inserted into
		// achievementMap, so the indexer finds it.
		return achievementMap[id].obtained;
	}

	//Check if an achievement is obtained
	public static bool CheckAchievementById(int id) {
		// Unknown ids report false instead of throwing.
		if(achievementMap.ContainsKey(id)) {
			return achievementMap[id].obtained;
		}
		return false;
	}
	#endregion
}
