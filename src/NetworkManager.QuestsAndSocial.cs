/*
 * Sends quest, share-reward, world-ranking, challenge and GDPR requests to the game server, and
 * loads user portraits, as part of the NetworkManager singleton. Most server calls build a JSON
 * array of command objects. Each object has a cmd name, an id equal to its array position, and a
 * params object that carries device, version and CAUID fields when a CAUID is set. The array is
 * posted through ServerProxy.SendMessage. Reply handlers match each entry by that position and
 * route it to SetUserInfo, item updates or quest parsing, then run the shared QuestActionDelegate
 * once and hide the loading animation. Portraits come from an in-memory dictionary, then from
 * files under persistentDataPath, then from a remote download, and subscribers hear of each
 * through NotifierPortraitReady.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BestHTTP;
using DG.Tweening;
using UniRx;


public partial class NetworkManager : Singleton<NetworkManager>
{
	#region Quest

	/// <summary>
	/// Posts an already built batch and reads only reply entry 0 as quest data. It does not show
	/// the loading animation itself but hides it on reply and on error, and it refreshes the quest
	/// popup when that popup is open in the lobby.
	/// </summary>
	void AskQuestByBestHTTP(string message)
	{
		// A new ServerProxy is made per request and gets the retry count and both timeouts from
		// the singleton.
		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				// The reply is expected to be a JSON array with one entry per command sent. A null
				// result, or one with no list, is reported through SendJsonError or
				// SendJsonListError with the cmd and retry values ServerProxy passed in, and no
				// entry is parsed.
				var result = new JSONObject(response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					for (int i = 0; i < result.list.Count; i++)
					{
						// An entry is used only if it has a result key and its id equals its
						// position. For example, an entry with id 0 at index 0 passes, while one
						// with id 1 at index 0 is skipped, so a reply missing an earlier entry
						// loses the later ones too.
						if (result.list[i].keys.Contains("result") && result.list[i]["id"].i == i)
						{
							if (i == 0)
							{
								DataParseForUnity_GameResultForQuest(result.list[i].ToString());
							}
						}
					}
				}

				// The popup is rebuilt only when the lobby scene is active and the quest popup is
				// the one in POPUP_STATE, so it shows the data parsed above.
				if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE && POPUP_DEFINE.POPUP_STATE == QuestPopup.QUEST_POPUP)
				{
					PopupSingleton<QuestPopup>.Instance.InitPopup();
				}
				ShowLoadingAnimation(false);

			},
			errorCode =>
			{
				Debug.Log("error");
				ShowLoadingAnimation(false);
			}
		);

	}

	/// <summary>
	/// Stores questAction in the shared QuestActionDelegate, which the reply handler runs once and
	/// clears; a second quest call made before the first reply overwrites it. The batch is
	/// quest_claim (id 0), user_info (1) and quest_process (2). With isDouble it also carries
	/// honor_double_view_ad (3) and an ad_watch flag on the claim, so isDouble false sends three
	/// commands and true sends four.
	/// </summary>
	public void ClaimQuestForNetwork(string qid, Action questAction, bool isDouble = false)
	{
		QuestActionDelegate = questAction;
		ShowLoadingAnimation(true, true);

		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "quest_claim");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		// Device, version and CAUID fields are added only when the stored CAUID is neither none
		// nor off; otherwise params holds only the command's own fields, here qid.
		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}

		dummy1.AddField("qid", qid);

		if (isDouble)
		{
			dummy1.AddField("ad_watch", 1);
		}


		root1.AddField("params", dummy1);

		JSONObject root2 = new JSONObject();

		root2.AddField("cmd", "user_info");
		root2.AddField("id", 1);

		JSONObject dummy2 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy2);

		}

		root2.AddField("params", dummy2);


		JSONObject root3 = new JSONObject();

		root3.AddField("cmd", "quest_process");
		root3.AddField("id", 2);

		JSONObject dummy3 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy3);

		}

		root3.AddField("params", dummy3);


		// root4 is always created but is filled and appended only when isDouble is true, which
		// keeps id 3 at the last array position.
		JSONObject root4 = new JSONObject();
		if (isDouble)
		{
			root4.AddField("cmd", "honor_double_view_ad");
			root4.AddField("id", 3);

			JSONObject dummy4 = new JSONObject();

			if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
			{


				AddDeviceAndVersionAndCAUID(ref dummy4);
			}

			root4.AddField("params", dummy4);
		}

		// The order of Add calls must match the ids set above, because the reply handler picks
		// entries by position.
		JSONObject root5 = new JSONObject();
		root5.Add(root1);
		root5.Add(root2);
		root5.Add(root3);
		if (isDouble)
		{
			root5.Add(root4);

		}

		CallforClaimQuestByBestHTTP(root5.ToString());
	}

	/// <summary>
	/// Only reply index 1 (user_info, applied with SetUserInfo) and index 2 (quest_process, parsed
	/// as quest data) are used; the claim and ad entries are not read.
	/// </summary>
	void CallforClaimQuestByBestHTTP(string message)
	{
		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				var result = new JSONObject(response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					for (int i = 0; i < result.list.Count; i++)
					{
						if (result.list[i].keys.Contains("result") && result.list[i]["id"].i == i)
						{
							if (i == 1)
							{
								SetUserInfo(result.list[i]["result"]);
							}
							else if (i == 2)
							{
								DataParseForUnity_GameResultForQuest(result.list[i].ToString());
							}
						}
					}
				}

				// The callback runs after user and quest data are applied, so it sees the updated
				// state. Clearing it stops a later reply from running it again. The error branch
				// neither runs nor clears it.
				if (QuestActionDelegate != null)
				{
					QuestActionDelegate();
					QuestActionDelegate = null;
				}


				ShowLoadingAnimation(false);
			},
			errorCode =>
			{
				Debug.Log("error");
				ShowLoadingAnimation(false);
			},
			"8888_CLAIM_QUEST"
		);
	}

	/// <summary>
	/// Sends quest_cancel (id 0) with the qid, then quest_process (id 1), through the same shared
	/// callback as a claim. No user_info is requested, so only quest data is refreshed.
	/// </summary>
	public void CancelQuestForNetwork(string qid, Action questAction)
	{
		QuestActionDelegate = questAction;
		ShowLoadingAnimation(true, true);

		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "quest_cancel");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}

		dummy1.AddField("qid", qid);

		root1.AddField("params", dummy1);


		JSONObject root2 = new JSONObject();

		root2.AddField("cmd", "quest_process");
		root2.AddField("id", 1);

		JSONObject dummy2 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy2);

		}

		root2.AddField("params", dummy2);

		JSONObject root3 = new JSONObject();
		root3.Add(root1);
		root3.Add(root2);

		CallforCancelQuestByBestHTTP(root3.ToString());
	}

	/// <summary>
	/// Only reply index 1, the quest_process result, is parsed. The cancel result itself is not
	/// checked before the callback runs.
	/// </summary>
	void CallforCancelQuestByBestHTTP(string message)
	{
		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				var result = new JSONObject(response.DataAsText);

				Debug.Log("ggg : " + response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					for (int i = 0; i < result.list.Count; i++)
					{
						if (result.list[i].keys.Contains("result") && result.list[i]["id"].i == i)
						{
							if (i == 1)
							{
								Debug.Log("gg : " + result.list[i].ToString());
								DataParseForUnity_GameResultForQuest(result.list[i].ToString());
							}
						}
					}
				}


				if (QuestActionDelegate != null)
				{
					QuestActionDelegate();
					QuestActionDelegate = null;
				}

				ShowLoadingAnimation(false);
			},
			errorCode =>
			{
				Debug.Log("error");
				ShowLoadingAnimation(false);
			},
			"8888_CLAIM_QUEST"
		);
	}

	/// <summary>
	/// Takes no qid. The batch is quest_extra_claim (0), user_info (1), user_item (2) and
	/// quest_process (3), which refreshes user, items and quests in one round trip.
	/// </summary>
	public void ExtraClaimQuestForNetwork(Action questAction)
	{
		QuestActionDelegate = questAction;
		ShowLoadingAnimation(true, true);

		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "quest_extra_claim");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}


		root1.AddField("params", dummy1);

		JSONObject root2 = new JSONObject();

		root2.AddField("cmd", "user_info");
		root2.AddField("id", 1);

		JSONObject dummy2 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy2);

		}

		root2.AddField("params", dummy2);


		JSONObject root3 = new JSONObject();

		root3.AddField("cmd", "user_item");
		root3.AddField("id", 2);

		JSONObject dummy3 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy3);

		}

		root3.AddField("params", dummy3);

		JSONObject root4 = new JSONObject();

		root4.AddField("cmd", "quest_process");
		root4.AddField("id", 3);

		JSONObject dummy4 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy4);

		}

		root4.AddField("params", dummy4);

		JSONObject root5 = new JSONObject();
		root5.Add(root1);
		root5.Add(root2);
		root5.Add(root3);
		root5.Add(root4);

		ExtraCallforClaimQuestByBestHTTP(root5.ToString());
	}

	void ExtraCallforClaimQuestByBestHTTP(string message)
	{
		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				var result = new JSONObject(response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					for (int i = 0; i < result.list.Count; i++)
					{
						if (result.list[i].keys.Contains("result") && result.list[i]["id"].i == i)
						{
							if (i == 1)
							{
								SetUserInfo(result.list[i]["result"]);
							}
							else if (i == 2)
							{
								// CheckInGameItem runs right after UpdateMyItems and reads
								// userInfo.myItemList, so this order must be kept.
								JSONObject j = result.list[i]["result"];
								UpdateMyItems(j);
								CheckInGameItem(userInfo.myItemList);
							}
							else if (i == 3)
							{
								DataParseForUnity_GameResultForQuest(result.list[i].ToString());
							}
							else if (i == 0)
							{
								// Index 0, the extra claim, is handed over as its result object
								// only, whereas the quest_process entry is passed whole, with its
								// id and result.
								JSONObject extrajson = result.list[i]["result"];
								DataParseForUnity_ExtraQuestReward(extrajson.ToString());
							}
						}
					}
				}

				if (QuestActionDelegate != null)
				{
					QuestActionDelegate();
					QuestActionDelegate = null;
				}


				ShowLoadingAnimation(false);
			},
			errorCode =>
			{
				Debug.Log("error");
				ShowLoadingAnimation(false);
			},
			"8888_EXTRA_CLAIM"
		);
	}

	/// <summary>
	/// Has the same two-command shape as a cancel, with quest_test instead of quest_cancel. It does
	/// not set QuestActionDelegate, so its reply handler runs whatever callback an earlier quest
	/// call left there, if any.
	/// </summary>
	public void TestQuestNetwork()
	{
		ShowLoadingAnimation(true, true);

		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "quest_test");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}

		root1.AddField("params", dummy1);


		JSONObject root2 = new JSONObject();

		root2.AddField("cmd", "quest_process");
		root2.AddField("id", 1);

		JSONObject dummy2 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{


			AddDeviceAndVersionAndCAUID(ref dummy2);

		}

		root2.AddField("params", dummy2);

		JSONObject root3 = new JSONObject();
		root3.Add(root1);
		root3.Add(root2);

		CallforClaimQuestTestByBestHTTP(root3.ToString());
	}

	void CallforClaimQuestTestByBestHTTP(string message)
	{
		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				var result = new JSONObject(response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					for (int i = 0; i < result.list.Count; i++)
					{
						if (result.list[i].keys.Contains("result") && result.list[i]["id"].i == i)
						{
							if (i == 1)
							{
								Debug.Log("cc : " + result.list[i].ToString());
								DataParseForUnity_GameResultForQuest(result.list[i].ToString());
							}
						}
					}
				}

				if (QuestActionDelegate != null)
				{
					QuestActionDelegate();
					QuestActionDelegate = null;
				}


				ShowLoadingAnimation(false);
			},
			errorCode =>
			{
				Debug.Log("error");
				ShowLoadingAnimation(false);
			},
			string.Empty
		);
	}

	#endregion

	#region Share

	/// <summary>
	/// Sends set_claim_hwshare (id 0) and user_info (id 1) in one batch and handles the reply
	/// inline rather than through a separate sender method. The status_code of the first entry goes
	/// to the caller.
	/// </summary>
	public void ClaimShareReward(Action<int> OnSuccess, Action<int> OnFail)
	{
		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "set_claim_hwshare");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		// Unlike the quest calls, a CAUID of none or off ends the call here with OnFailed(-1),
		// before any request is built or sent.
		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}
		else
		{
			OnFailed(-1);
			return;
		}

		root1.AddField("params", dummy1);


		JSONObject root2 = new JSONObject();

		root2.AddField("cmd", "user_info");
		root2.AddField("id", 1);

		JSONObject dummy2 = new JSONObject();
		// No CAUID check is needed here, because the guard above has already returned when there
		// is none.
		AddDeviceAndVersionAndCAUID(ref dummy2);

		root2.AddField("params", dummy2);


		JSONObject root3 = new JSONObject();
		root3.Add(root1);
		root3.Add(root2);
		var message = root3.ToString();

		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				var result = new JSONObject(response.DataAsText);

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}
				else
				{

					// Entry 0 is read with JsonUtility into ClaimHardwareShare, and its success
					// flag picks the branch. On success, user info from entry 1 is applied before
					// OnSuccess runs. Entries are taken by index here, without the id check the
					// quest handlers use.
					var parseString = result.list[0].ToString();

					ClaimHardwareShare hardshare = JsonUtility.FromJson<ClaimHardwareShare>(parseString);
					if (hardshare.success)
					{
						SetUserInfo(result.list[1]["result"]);

						OnSuccess(hardshare.status_code);
					}
					else
					{
						OnFailed(-5);
						OnFail(hardshare.status_code);
					}
				}

			},
			errorCode =>
			{
				// Transport errors pass the error code to OnFailed and a fixed 9999 to OnFail.
				OnFailed(errorCode);
				OnFail(9999);
			},
			"9999_CLAIM_SHARE_REWARD"
		);
	}
	#endregion

	#region About User Picture

	/// <summary>
	/// Always calls Setter, with either the cached texture or the default picture, and returns
	/// whether the cache had it. A caller can show the placeholder at once and fetch the portrait
	/// when this returns false.
	/// </summary>
	public bool GetPortraitFromCache(string fbuid, Action<Texture> Setter)
	{
		if (userPictureDictionary.ContainsKey(fbuid) == true)
		{
			Setter(userPictureDictionary[fbuid]);
			return true;
		}
		else
		{
			Setter(ImageManager.Instance.textureDefaultPic);
			return false;
		}
	}

	public bool IsPortraitExistInStorage(string fbuid)
	{
		// Portrait files are named by the uid alone, directly under persistentDataPath; the
		// download methods below write to the same path.
		string filePath = Application.persistentDataPath + "/" + fbuid;
		FileInfo fInfo = new FileInfo(filePath);

		return fInfo.Exists;
	}

	/// <summary>
	/// The callback joins NotifierPortraitReady before the file check, so it stays subscribed even
	/// when no load starts (no file, or a file of 100 bytes or less); callers remove it with
	/// UnsubPortraitReady. Every subscriber hears about every portrait that becomes ready, with its
	/// uid, so a handler must compare the uid.
	/// </summary>
	public void GetPortraitFromStorage(string fbuid, Action<string> OnComplete)
	{
		NotifierPortraitReady += OnComplete;

		string filePath = Application.persistentDataPath + "/" + fbuid;
		FileInfo fInfo = new FileInfo(filePath);

		if (fInfo.Exists)
		{
			if (fInfo.Length > 100)
			{
				StartCoroutine(LoadTextureFromStorage(fbuid, filePath));
			}
		}
	}

	IEnumerator LoadTextureFromStorage(string fbuid, string path)
	{
		using (WWW www = new WWW("file:///" + path))
		{
			yield return www;

			// The 4x4 texture is only a starting object; LoadImageIntoTexture resizes it and fills
			// it with the decoded image.
			Texture2D tex = new Texture2D(4, 4, TextureFormat.RGBA32, false);
			www.LoadImageIntoTexture(tex);

			// If the uid is already cached, the earlier texture is kept and this one is not
			// stored, but the ready event still fires.
			if (!userPictureDictionary.ContainsKey(fbuid))
				userPictureDictionary.Add(fbuid, tex);

			if (NotifierPortraitReady != null)
				NotifierPortraitReady(fbuid);
		}
	}

	public void RequestDownLoadPortrait(string fbuid, Action<string> OnComplete)
	{
		// Downloads a 50x50 picture for the uid. On success it writes the raw bytes to the storage
		// path that IsPortraitExistInStorage checks, caches the decoded texture and raises the
		// ready event. A failed response raises no event.
		string StrUrl = "https://graph.facebook.com/" + fbuid + "/picture?width=50&height=50";
		NotifierPortraitReady += OnComplete;

		HTTPRequest LoadImg = new HTTPRequest(new Uri(StrUrl),
			(HTTPRequest req, HTTPResponse res) =>
			{
				if (res.IsSuccess)
				{
					// FileMode.Create overwrites any earlier file for this uid.
					using (BinaryWriter writer = new BinaryWriter(new FileStream(Application.persistentDataPath + "/" + fbuid, FileMode.Create)))
					{
						writer.Write(res.Data);
						writer.Flush();
					}

					if (!userPictureDictionary.ContainsKey(fbuid))
					{
						Texture2D tex = res.DataAsTexture2D;
						userPictureDictionary.Add(fbuid, tex);
					}

					if (NotifierPortraitReady != null)
						NotifierPortraitReady(fbuid);
				}
			});

		LoadImg.Send();
	}

	public void UnsubPortraitReady(Action<string> OnComplete)
	{
		NotifierPortraitReady -= OnComplete;
	}
	#endregion

	#region About Download Image

	public delegate void ResponseImgDelegate(Texture2D _img);

	/// <summary>
	/// Loads a stored image file and answers through the delegate in both branches. It passes the
	/// decoded, non-readable texture on success, or the default picture when the load reports an
	/// error or returns no bytes.
	/// </summary>
	IEnumerator LoadTexture2D(string path, ResponseImgDelegate _mResponseImgDelegate)
	{
		var www = new WWW("file:///" + path);

		yield return www;

		if ((www.error == null) && (0 < www.bytes.Length))
		{
			Texture2D tex = www.textureNonReadable;

			if (null == tex)
			{
				_mResponseImgDelegate(www.textureNonReadable);
			}
			else
			{
				_mResponseImgDelegate(tex);
			}
		}
		else
		{
			_mResponseImgDelegate(ImageManager.Instance.textureDefaultPic);
		}
	}

	/// <summary>
	/// Lookup order: a stored file larger than 100 bytes is loaded; otherwise, when
	/// useDefaultProfile is 1, the default picture is returned at once; otherwise the picture is
	/// downloaded. The in-memory dictionary is not checked here. For example, a 40-byte file is
	/// ignored and, with useDefaultProfile 0, replaced by a fresh download.
	/// </summary>
	public void GetImage(string uid, ResponseImgDelegate _mResponseImgDelegate)
	{
		string filePath = Application.persistentDataPath + "/" + uid;
		FileInfo fInfo = new FileInfo(filePath);

		if (fInfo.Exists)
		{
			if (fInfo.Length > 100)
			{
				StartCoroutine(LoadTexture2D(filePath, _mResponseImgDelegate));

				return;
			}
		}

		if (GameGlobalData.useDefaultProfile == 1)
		{
			_mResponseImgDelegate(ImageManager.Instance.textureDefaultPic);
			return;
		}

		SendRequest(uid, _mResponseImgDelegate);
	}

	/// <summary>
	/// Static, so it can be called without the singleton; on failure the delegate receives the
	/// default picture.
	/// </summary>
	public static void SendRequest(string uid, ResponseImgDelegate _mResponseImgDelegate)
	{
		string StrUrl = "https://graph.facebook.com/" + uid + "/picture?width=50&height=50";

		HTTPRequest LoadImg = new HTTPRequest(new Uri(StrUrl),
			(HTTPRequest req, HTTPResponse res) =>
			{
				// A null response takes the same branch as a failed one, so IsSuccess is never
				// read from null.
				if (res != null && res.IsSuccess)
				{
					using (BinaryWriter writer = new BinaryWriter(new FileStream(Application.persistentDataPath + "/" + uid, FileMode.Create)))
					{
						writer.Write(res.Data);
						writer.Flush();
					}

					// The file is written before the delegate runs, so a later GetImage for the
					// same uid finds it in storage.
					_mResponseImgDelegate(res.DataAsTexture2D);
				}
				else
				{
					_mResponseImgDelegate(ImageManager.Instance.textureDefaultPic);
				}
			});

		LoadImg.Send();
	}

	/// <summary>
	/// Builds the same 50x50 picture URL that the download methods use.
	/// </summary>
	string getUserProfilePicSrc(string __uid)
	{
		return "https://graph.facebook.com/" + __uid + "/picture?width=50&height=50";
	}

	#endregion

	#region About Download FriendPictures

	public void LoadFriendPictures()
	{
		StartCoroutine(LoadingPictures());
	}

	/// <summary>
	/// Loads friend pictures strictly one after another. The tempTexture field shared with SetPhoto
	/// is cleared, GetImage is started, and the coroutine waits until SetPhoto stores a non-null
	/// texture, which it then caches under the friend's uid. Friends without a uid are skipped, and
	/// a uid already cached keeps its earlier texture.
	/// </summary>
	IEnumerator LoadingPictures()
	{

		for (int i = 0; i < friendsList.Count; i++)
		{
			tempTexture = null;
			if (friendsList[i].fb_uid != null)
			{
				GetImage(friendsList[i].fb_uid, SetPhoto);

				// WaitUntil is checked each frame, and the loop does not move to the next friend
				// until a texture arrives, so two loads never write tempTexture at once.
				yield return new WaitUntil(() => tempTexture != null);

				if (!userPictureDictionary.ContainsKey(friendsList[i].fb_uid))
				{
					userPictureDictionary.Add(friendsList[i].fb_uid, tempTexture);
				}
			}
		}
	}

	void SetPhoto(Texture2D texture)
	{
		tempTexture = texture;
	}
	#endregion

	#region About Get World Ranking

	/// <summary>
	/// The three public ranking calls differ only in the rank key they pass to GetWorldRanking.
	/// </summary>
	public void GetWorldRankByLevel(Action<string, string, int> OnSuccessed, Action OnFailed)
	{
		GetWorldRanking("world_rank_game_level", OnSuccessed, OnFailed);
	}

	public void GetWorldRankByGoldTrophy(Action<string, string, int> OnSuccessed, Action OnFailed)
	{
		GetWorldRanking("world_rank_gold_trophy", OnSuccessed, OnFailed);
	}

	public void GetWorldRankByCrystalTrophy(Action<string, string, int> OnSuccessed, Action OnFailed)
	{
		GetWorldRanking("world_rank_crystal_trophy", OnSuccessed, OnFailed);
	}

	/// <summary>
	/// Sends a single get_world_rank command, not an array, with the rank key in params. It passes
	/// the top-100 text, the champion points and the user's own rank to OnSuccessed.
	/// </summary>
	void GetWorldRanking(string rankKey, Action<string, string, int> OnSuccessed, Action OnFailed)
	{
		JSONObject root1 = new JSONObject();

		root1.AddField("cmd", "get_world_rank");
		root1.AddField("id", 0);

		JSONObject dummy1 = new JSONObject();

		if (LocalDataManager.Instance.GetCAUID() != "none" && LocalDataManager.Instance.GetCAUID() != "off")
		{
			AddDeviceAndVersionAndCAUID(ref dummy1);

		}

		dummy1.AddField("rank_key", rankKey);

		root1.AddField("params", dummy1);

		var message = root1.ToString();

		ServerProxy instance = new ServerProxy();
		instance.SendMessage(
			serverURL,
			message,
			NetworkManager.Instance.retry,
			NetworkManager.Instance.connectionTimeout,
			NetworkManager.Instance.timeout,
			(response, cmd, retry) =>
			{
				JSONObject result = new JSONObject(response.DataAsText);
				string ranking100 = string.Empty;
				string champPoint = string.Empty;
				int myRank = -1;

				if (result == null)
				{
					SendJsonError(cmd, retry);
				}
				else if (result.list == null)
				{
					SendJsonListError(cmd, retry);
				}

				if (result != null && result.list != null)
				{
					// Every key of every reply entry is scanned, so the three values may come from
					// any entry, and a key found twice keeps its last value.
					for (int i = 0; i < result.list.Count; i++)
					{
						for(int ii = 0; ii < result.list[i].keys.Count; ii++)
						{
							if (result.list[i].keys[ii] == "rank_top_100")
							{
								ranking100 = result.list[i].list[ii].ToString();
							}

							if (result.list[i].keys[ii] == "rank_my")
							{
								// A rank that cannot be parsed becomes int.MaxValue, and any rank
								// above 1000 is then shown as 999. So 42 stays 42, 1500 becomes
								// 999, and text that is not a number also ends as 999. Without a
								// rank_my key the rank stays -1.
								if (!int.TryParse(result.list[i].list[ii].ToString(), out myRank))
								{
									myRank = int.MaxValue;
								}

								if (myRank > 1000)
								{
									myRank = 999;
								}
							}

							// Champion points are read only for the game-level ranking; for the
							// trophy rankings champPoint stays empty.
							if (rankKey == "world_rank_game_level" && result.list[i].keys[ii] == "rank_champ_point")
							{
								champPoint = result.list[i].list[ii].ToString();
							}
						}
					}
				}

				// Success depends on the top-100 text alone: without it OnFailed runs even when
				// the user's rank was found.
				if (string.IsNullOrEmpty(ranking100))
				{
					OnFailed();
					return;
				}

				OnSuccessed(ranking100, champPoint, myRank);

			},
			errorCode =>
			{
				ShowLoadingAnimation(false);
				OnFailed();
			}
		);
	}
	#endregion

	#region Amazon
	/// <summary>
	/// Returns a cold observable, so each subscription sends a new challenge-info request with
	/// CAUID and group id set on params. It emits true once the first reply entry parses into
	/// ResultAmazonChallengeInfo and is stored in GameGlobalData.awsChallengeInfo, emits false
	/// otherwise, then completes.
	/// </summary>
	public IObservable<bool> ReqAmazonChallengeInfo()
	{
		return Observable.Create<bool>(observer =>
		{
			var root1 = new JSONObject();

			root1.AddField("cmd", "get_ev_amazon_info");
			root1.AddField("id", 1);

			var dummy1 = new JSONObject();

			dummy1.SetCAUID();
			dummy1.SetAWSChallengeGroupID();

			root1.AddField("params", dummy1);

			var result = Instance.Post(root1);

			result.Subscribe(json =>
				{
					// The reply must be non-null, must not be a JSON null and must have a first
					// entry; only that entry is parsed.
					if (json != null && !json.IsNull &&
					    json.list[0] != null)
					{
						var parseString = json.list[0].ToString();

						var info = JsonUtility.FromJson<ResultAmazonChallengeInfo>(parseString);

						if (info != null)
						{
							Debug.LogFormat("[AWS] Rewarded Lv30:{0} Lv100:{1} Trasure:{2}", info.is_reward_level30,
								info.is_reward_level100, info.is_reward_treasurehunt);

							GameGlobalData.awsChallengeInfo.UpdateValue(ref info);

							observer.OnNext(true);
						}
						else
						{
							observer.OnNext(false);
						}
					}
					else
					{
						observer.OnNext(false);
					}

					observer.OnCompleted();
				});

			// The returned disposable does nothing, so unsubscribing does not cancel the request
			// or the inner subscription.
			return Disposable.Create(() => { });
		});
	}

	/// <summary>
	/// Follows the same flow as ReqAmazonChallengeInfo, but parses ResultAmazonProductRemainInfo
	/// into GameGlobalData.awsChallengeReamin. The reward call's failure branch below writes to
	/// that same object.
	/// </summary>
	public IObservable<bool> ReqAmazonProductRemainInfo()
	{
		return Observable.Create<bool>(observer =>
		{
			var root1 = new JSONObject();

			root1.AddField("cmd", "get_ev_amazon_product");
			root1.AddField("id", 1);

			var dummy1 = new JSONObject();

			dummy1.SetCAUID();
			dummy1.SetAWSChallengeGroupID();

			root1.AddField("params", dummy1);

			var result = Instance.Post(root1);

			result.Subscribe(json =>
				{
					if (json != null && !json.IsNull &&
					    json.list[0] != null)
					{
						var parseString = json.list[0].ToString();

						var info = JsonUtility.FromJson<ResultAmazonProductRemainInfo>(parseString);

						if (info != null)
						{
							GameGlobalData.awsChallengeReamin.UpdateValue(ref info);

							observer.OnNext(true);
						}
						else
						{
							observer.OnNext(false);
						}
					}
					else
					{
						observer.OnNext(false);
					}

					observer.OnCompleted();
				});

			return Disposable.Create(() => { });
		});
	}

	/// <summary>
	/// Splits the single Post result into a success stream and a failure stream. On success the
	/// popup's Info is set from the moment and the notification URL before true is emitted, so a
	/// subscriber that reacts to true can open AwsChallengeRewardPopup with it.
	/// </summary>
	public IObservable<bool> ReqAmazonRewardInfo(AWSChallenge.MOMENT_TYPE moment)
	{
		return Observable.Create<bool>(observer =>
		{
			var root = new JSONObject();

			root.AddField("cmd", "set_ev_amazon_reward");
			root.AddField("id", 1);

			var dummy = new JSONObject();

			dummy.SetCAUID();
			dummy.SetAWSChallengeGroupID();

			// The moment is sent as its enum member name, for example level30.
			dummy.AddField("moment_id", moment.ToString());

			root.AddField("params", dummy);

			var result = Instance.Post(root);

			result.WhereSuccess()
				.Subscribe(json =>
				{
					if (!json.IsNull &&
					    json.list[0] != null)
					{
						var parseString = json.list[0].ToString();

						var info = JsonUtility.FromJson<ResultAmazonRewardInfo>(parseString);

						if (info != null)
						{
							PopupSingleton<AwsChallengeRewardPopup>.Instance.Info =
								new AwsChallengeRewardPopup.PopupInfo(moment, info.reward_notification_url);

							observer.OnNext(true);
						}
						else
						{
							observer.OnNext(false);
						}
					}
					else
					{
						observer.OnNext(false);
					}

					observer.OnCompleted();
				});

			result.WhereFailed()
				.Subscribe(_ =>
				{
					// On failure, the remaining value that matches the moment is set to zero
					// before false is emitted; any other moment changes nothing.
					if (moment == AWSChallenge.MOMENT_TYPE.level30)
					{
						GameGlobalData.awsChallengeReamin.level30_remain.Value = 0;
					}
					else if (moment == AWSChallenge.MOMENT_TYPE.level150)
					{
						GameGlobalData.awsChallengeReamin.level100_remain.Value = 0;
					}
					else if (moment == AWSChallenge.MOMENT_TYPE.treasure5)
					{
						GameGlobalData.awsChallengeReamin.treasurehunt_remain.Value = 0;
					}

					observer.OnNext(false);
				});

			return Disposable.Create(() => { });
		});
	}

	#endregion

	#region Firebase

	/// <summary>
	/// Hands initialization to whatever delegate initFirebaseAction holds.
	/// </summary>
	public void InitializeFirebase()
	{
		initFirebaseAction();
	}

	void implInitFirebaseAndroid()
	{

	}

	void implInitFirebaseIos()
	{
		if (LocalDataManager.Instance.GetIosPushAsked() == 0)
		{
			return;
		}
	}

	void OnDestroy()
	{

	}
	#endregion


	#region GDPR

	/// <summary>
	/// With no usable CAUID (empty, none or off), the status is only saved through BackgroundSave.
	/// Otherwise SetGDPR uploads it, and BackgroundSave runs when the upload reports false or
	/// errors, so each failing path ends in a local save.
	/// </summary>
	public void UploadGDPRStatus(Dorteria.GDPR.GDPR_STATUS status)
	{
		if (LocalDataManager.Instance.GetCAUID() == String.Empty ||
		    LocalDataManager.Instance.GetCAUID() == "none" || LocalDataManager.Instance.GetCAUID() == "off")
		{
			BackgroundSave(status);
			return;
		}

		SetGDPR(status)
			.Subscribe(isSuccess =>
				{
					if (!isSuccess)
					{
						BackgroundSave(status);
					}
				},
				e =>
				{
					BackgroundSave(status);
				});
	}
	#endregion
}
