/*
 * A test entry point that reads a level number from an input field and posts a get_data select on
 * spec_game for that gid. When the response arrives, it stores the parsed LevelData in the global
 * storage, sets the current level and switches to the Ingame scene. The request is asynchronous,
 * so OnLoadComplete runs later through the callback passed to HTTPRequest.
 */
using UnityEngine;
using BestHTTP;
using EvraDor.HomeStory;
using EvraDor.HomeStory.DataTable;
using System;
using UnityEngine.UI;

public class TestIntro : MonoBehaviour {

	[SerializeField] private InputField _inputLevel;
	

	// Use this for initialization
	void Start () {
		_inputLevel.onEndEdit.AddListener(EndInputLevel);
	}

	private void EndInputLevel(string level) {
		DebugX.Log(level);
		// int.Parse throws on empty or non-numeric text, and zero becomes level 1.
		int iLevel = int.Parse(level);
		if (iLevel == 0) {
			iLevel = 1;
		}

		LoadGameData(iLevel);
	}

	public void SetStartItem(string iid) {
	}

	public void LoadGameData(int level) {
		// GAME_SERVER_URL points the test at another server, as NetworkManager does.
		string url = Environment.GetEnvironmentVariable("GAME_SERVER_URL") ?? "http://game-api.example/homestory/api.php";
		var req = new HTTPRequest(new Uri(url), HTTPMethods.Post, OnLoadComplete);

		var root_obj = new JSONObject();
		root_obj.AddField("cmd", "get_data");
		root_obj.AddField("id", 0);
		root_obj.AddField("sandbox", true);

		var param_obj = new JSONObject();
		param_obj.AddField("op", "select");
		param_obj.AddField("from", "spec_game");

		var where = new JSONObject();
		where.AddField("gid", level.ToString());

		param_obj.AddField("where", where);

		root_obj.AddField("params", param_obj);

		string commands = root_obj.ToString();
		req.AddField("commands", commands);
		req.Send();
	}
		

	private void OnLoadComplete(HTTPRequest req, HTTPResponse resp) {
		Debug.Log(resp.DataAsText);
		var json = new JSONObject(resp.DataAsText);
		// Takes the result field of the response's first element as text and parses it again as
		// LevelData.
		var data_string = json [0] [ "result" ].ToString ();
		var loadLevelData = JsonUtility.FromJson<LevelData> (data_string);
		Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData = loadLevelData;
		// Ingame plays NowPlayLevel's level, so it is set to the level loaded.
		GameGlobalData.NowPlayLevel = loadLevelData.gid;
		Debug.Log (loadLevelData);
		CustomSceneManager.ChangeScene ("Ingame");
	}
}
