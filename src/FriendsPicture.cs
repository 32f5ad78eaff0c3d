/*
 * Shows a friend's profile picture and league badge on a UI element. SetUserImage reads the
 * uidString property, so callers set it first; it fetches the texture through NetworkManager and
 * caches it in NetworkManager's userPictureDictionary, keyed by uid. SetNPCImage shows a built-in
 * picture from ImageManager instead. Both methods hide all four league objects first, and
 * SetUserImage then turns on at most one of them, chosen by the friend's league_type.
 */
using UnityEngine;

public class FriendsPicture : Singleton<FriendsPicture> {

    public UnityEngine.UI.RawImage userPic;

    public GameObject[] leagueObj;
    public string uidString {get;set;}
    public int leagIdx { get;set; }
    public void SetUserImage()
    {
        if (Singleton<FacebookManager>.Instance.isFBLogin)
        {
            if (uidString != null && uidString != string.Empty && gameObject.activeSelf)
            {
                if (!Singleton<NetworkManager>.Instance.userPictureDictionary.ContainsKey(uidString))
                {
                    // The uid is captured because uidString can change before the download
                    // callback runs. The comparison inside the callback makes sure a late texture
                    // is cached but never shown for a different friend.
                    string requestUid = uidString;
                    Singleton<NetworkManager>.Instance.GetImage(requestUid, texture =>
                    {
                        if (requestUid == uidString)
                        {
                            SetPhoto(texture);
                        }
                        else if (!Singleton<NetworkManager>.Instance.userPictureDictionary.ContainsKey(requestUid))
                        {
                            // A texture for a uid that is no longer displayed is still cached. The
                            // ContainsKey guard is needed because Dictionary.Add throws on a
                            // duplicate key.
                            Singleton<NetworkManager>.Instance.userPictureDictionary.Add(requestUid, texture);
                        }
                    });
                }
                else
                {
                    userPic.texture = Singleton<NetworkManager>.Instance.userPictureDictionary[uidString];
                }
            }
            // leagueObj needs at least four entries. All of them are hidden even when the uid is
            // empty or the object is inactive, so a badge from an earlier call does not stay
            // visible.
            leagueObj[0].SetActive(false);
            leagueObj[1].SetActive(false);
            leagueObj[2].SetActive(false);
            leagueObj[3].SetActive(false);

            // A badge needs all of these: the device is online, league data is included, the
            // player's game_level reaches leagueStartLevel, and the friend is in friendsList with
            // a league_type above 0. friendsList is searched by fb_uid up to three times.
            if (Application.internetReachability != NetworkReachability.NotReachable && Singleton<NetworkManager>.Instance.includeLeague && Singleton<NetworkManager>.Instance.userInfo.game_level >= GameGlobalData.leagueStartLevel && Singleton<NetworkManager>.Instance.friendsList.Find(item => item.fb_uid == uidString) != null && Singleton<NetworkManager>.Instance.friendsList.Find(item => item.fb_uid == uidString).league_type > 0)
            {
                // league_type 1 to 4 maps to leagueObj index 0 to 3, so 3 shows leagueObj[2]. Any
                // other value leaves all badges hidden.
                switch (Singleton<NetworkManager>.Instance.friendsList.Find(item => item.fb_uid == uidString).league_type)
                {
                    case 1:
                        leagueObj[0].SetActive(true);
                        break;
                    case 2:
                        leagueObj[1].SetActive(true);
                        break;
                    case 3:
                        leagueObj[2].SetActive(true);
                        break;
                    case 4:
                        leagueObj[3].SetActive(true);
                        break;
                }
            }
        }
    }

    public void SetNPCImage(int idx)
    {
        leagueObj[0].SetActive(false);
        leagueObj[1].SetActive(false);
        leagueObj[2].SetActive(false);
        leagueObj[3].SetActive(false);

        // idx 0 to 2 selects DummyImage[1] to DummyImage[3]; for example, idx 0 shows
        // DummyImage[1]. Outside that range the previous texture is left in place.
        if (0 <= idx && idx <= 2)
        {
            userPic.texture = Singleton<ImageManager>.Instance.DummyImage[idx + 1];
        }
    }
    /// <summary>
    /// Only called when the requested uid still equals uidString, so the cache key matches the uid
    /// the texture was fetched for.
    /// </summary>
    private void SetPhoto(Texture2D texture)
    {
        userPic.texture = texture;
        if (!Singleton<NetworkManager>.Instance.userPictureDictionary.ContainsKey(uidString))
        {
            Singleton<NetworkManager>.Instance.userPictureDictionary.Add(uidString, texture);
        }
    }
}
