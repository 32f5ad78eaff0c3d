/*
 * Drives one player portrait: its picture, league badge, hat images and hat effects. With a
 * Facebook login and a non-empty uidString, SetUserImage takes the picture from the network
 * manager's texture cache or requests it, and SetPhoto stores the result. Both that path and the
 * guest path hide all four league badges, then show the one matching league_type when the player
 * is online, leagues are included and the level is high enough. SetActiveHatImage and
 * SetActiveHatFX show the single child that matches a 1-based step.
 */
using JsonFx.Json;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

using System;

using DG.Tweening;
using UniRx;

using Random = UnityEngine.Random;
using ICSharpCode.SharpZipLib.GZip;


public class UserPicture : Singleton<UserPicture>
{
    public RawImage  userPic;
    public GameObject TreasureIcon;
    /// <summary>
    /// Four badges, indexed by league_type minus one: type 1 uses element 0 and type 4 uses element
    /// 3.
    /// </summary>
    public GameObject[] leagueObj;

    [Header("OneClear")]
    public GameObject goPivotHatImage;
    public GameObject[] aryHatImages;

    public GameObject goPivotHatFX;
    public GameObject[] aryHatFXs;

    /// <summary>
    /// Key for the picture cache and the image request. In the Facebook case, SetUserImage changes
    /// nothing while this is null or empty.
    /// </summary>
    public string uidString { get; set; }

    protected UserPicture()
    {
    }

    /// <summary>
    /// Shared by every instance; plays the hat effect sound when SetActiveHatFX's timer fires.
    /// </summary>
    static System.Action<long> playHatFXSound = _ =>
       {
           AudioManager.PlayEffect(SoundCommon.ONE_CELAR_LEVEL_BALL);
       };
    public bool isFirstInit = true;

    public void SetActiveHitImagePivot(bool bActive)
    {
        goPivotHatImage.SetActive(bActive);
    }

    /// <summary>
    /// Steps are 1-based: step 2 shows element 1 and hides the rest, while step 0 or any step past
    /// the array length hides them all.
    /// </summary>
    public void SetActiveHatImage(int step)
    {
        for (int i = 0; i < aryHatImages.Length; i++)
        {
                aryHatImages[i].SetActive(i == (step - 1) ? true : false);
        }
    }

    public void SetActiveHitFXPivot(bool bActive)
    {
        goPivotHatFX.SetActive(bActive);
    }

    public void SetActiveHatFX(int step)
    {
        for (int i = 0; i < aryHatFXs.Length; i++)
        {
            aryHatFXs[i].SetActive(i == (step - 1) ? true : false);
        }

        // The sound plays only for a non-zero step. The zero-second timer defers it to a later
        // tick, and AddTo ties the subscription to this object so it is disposed if the object is
        // destroyed first.
        if (step != 0)
        {
            Observable.Timer(TimeSpan.FromSeconds(0)).Subscribe(playHatFXSound)
                                                     .AddTo(gameObject);
        }
    }

    public void SetUserImage()
    {
        if (Singleton<FacebookManager>.Instance.isFBLogin){
            if (uidString != null && uidString != string.Empty)
            {
                // A cached texture is used directly; otherwise GetImage is asked for it, with
                // SetPhoto as the callback.
                if (!Singleton<NetworkManager>.Instance.userPictureDictionary.ContainsKey(uidString))
                {
                    Singleton<NetworkManager>.Instance.GetImage(uidString, SetPhoto);
                }
                else
                {
                    userPic.texture = Singleton<NetworkManager>.Instance.userPictureDictionary[uidString];
                }

                leagueObj[0].gameObject.SetActive(false);
                leagueObj[1].gameObject.SetActive(false);
                leagueObj[2].gameObject.SetActive(false);
                leagueObj[3].gameObject.SetActive(false);

                //////////////////////// LEAGUE ////////////////////////
                if (Application.internetReachability != NetworkReachability.NotReachable && Singleton<NetworkManager>.Instance.includeLeague &&
                 (Singleton<NetworkManager>.Instance.userInfo.game_level >= GameGlobalData.leagueStartLevel) &&
                 Singleton<NetworkManager>.Instance.userInfo.league_type != -1)
                {
                    if (Singleton<NetworkManager>.Instance.userInfo.league_type != -1)
                    {
                        switch (Singleton<NetworkManager>.Instance.userInfo.league_type)
                        {
                            case 1:
                                leagueObj[0].gameObject.SetActive(true);
                                break;
                            case 2:
                                leagueObj[1].gameObject.SetActive(true);
                                break;
                            case 3:
                                leagueObj[2].gameObject.SetActive(true);
                                break;
                            case 4:
                                leagueObj[3].gameObject.SetActive(true);
                                break;
                            default:
                                break;
                        }
                    }
                }
                //////////////////////// LEAGUE ////////////////////////
            }
        }
        else{
            // On the guest path no picture is loaded, but the badge follows the same rules as on
            // the Facebook path.
            leagueObj[0].gameObject.SetActive(false);
            leagueObj[1].gameObject.SetActive(false);
            leagueObj[2].gameObject.SetActive(false);
            leagueObj[3].gameObject.SetActive(false);

            //////////////////////// LEAGUE ////////////////////////
            if (Application.internetReachability != NetworkReachability.NotReachable && Singleton<NetworkManager>.Instance.includeLeague &&
             (Singleton<NetworkManager>.Instance.userInfo.game_level >= GameGlobalData.leagueStartLevel) &&
             Singleton<NetworkManager>.Instance.userInfo.league_type != -1)
            {
                if (Singleton<NetworkManager>.Instance.userInfo.league_type != -1)
                {
                    switch (Singleton<NetworkManager>.Instance.userInfo.league_type)
                    {
                        case 1:
                            leagueObj[0].gameObject.SetActive(true);
                            break;
                        case 2:
                            leagueObj[1].gameObject.SetActive(true);
                            break;
                        case 3:
                            leagueObj[2].gameObject.SetActive(true);
                            break;
                        case 4:
                            leagueObj[3].gameObject.SetActive(true);
                            break;
                        default:
                            break;
                    }
                }
            }
            //////////////////////// LEAGUE ////////////////////////
        }
    }

    private void SetPhoto(Texture2D texture)
    {
        userPic.texture = texture;
        // An existing entry is kept, so a second response for the same uid does not make
        // Dictionary.Add throw on a duplicate key.
        if (!Singleton<NetworkManager>.Instance.userPictureDictionary.ContainsKey(uidString))
        {
            Singleton<NetworkManager>.Instance.userPictureDictionary.Add(uidString, texture);
        }
    }
}
