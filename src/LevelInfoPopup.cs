/*
 * Drives the pre-level popup. It shows a level's goals, challenge mode, friend ranking and three
 * start boosters, and from there the player can toggle boosters, watch a rewarded ad or start the
 * level; when stock or lives are missing it routes to the shop or life popups instead. ShowPopup
 * wires the button handlers and then takes a lobby or in-game path. Both paths call InitPopup,
 * which redraws every booster slot from the shared item lists, the buffs and levelStartItems; on
 * the lobby path CheckTutorial then overrides that drawing. The isTween flag blocks re-entry from
 * the start of an open or close until a PopupTween callback clears it, and every close variant
 * ends in BaseClosePopupCompleted. Booster choices live in GameGlobalData flags and in
 * HomeStoryGlobalDataStorage.levelStartItems; Close wipes them, while CloseToPlay, CloseAfterAD
 * and Close2 keep them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UniRx;
using ToyParty.UI;
using UnityEngine;
using UnityEngine.UI;

public class LevelInfoPopup : PopupSingleton<LevelInfoPopup>
{
  /// <summary>
  /// Number of goal slots InitGoal hides before filling; only as many as the parsed goal dictionary
  /// has keys are shown again.
  /// </summary>
  private readonly static int MAX_GOAL_COUNT = 4;
  [Header("Default Variables")]
  public GameObject Switch;
  public GameObject Main;
  public UILevelInfo uiLevelInfo;
  /// <summary>
  /// True while an open or close tween is running. ShowPopup, every close method, the booster
  /// buttons and the start buttons return early while it is set, so only one transition runs at a
  /// time. TweenComp and BaseClosePopupCompleted clear it.
  /// </summary>
  private bool isTween = false;
  public ScrollFriendRankView friendRankView;
  /// <summary>
  /// Set in ShowPopup from whether HardLevelManager returns info for the level. It chooses the
  /// normal or hard header, the loader type in TweenCompCloseToPlay, and whether TweenComp marks a
  /// best item.
  /// </summary>
  private bool isHardLevel;
  private HardLevelInfo hardLevelInfo;
  public GameObject NoneButtonObject;
  [SerializeField]
  private Text txtRocketUnlock;
  [SerializeField]
  private Text txtTNTUnlock;
  [SerializeField]
  private Text txtUFOUnlock;
  /// <summary>
  /// Only affects the best-item badge scale in TweenComp, which is 0.9 when set; ShowPopup resets
  /// it to false.
  /// </summary>
  private bool isADFrame;
  /// <summary>
  /// Handle of the free-turtle effect that InitPopup starts, kept so CheckTutorial can stop it when
  /// a TNT tutorial overrides the buff.
  /// </summary>
  private Coroutine coroutineShowFreeTurtleFX;
  /// <summary>
  /// Level the popup was last opened for; Update uses it to redraw the slots when a buff expires.
  /// </summary>
  private int nowLevel;
  /// <summary>
  /// Set while a rewarded ad is being shown and cleared two seconds later by TweenComple, so
  /// repeated taps do not start a second ad.
  /// </summary>
  private bool isShowAd;
  /// <summary>
  /// Makes InitOneClearBoosterAtInGame run once per in-game opening; implShowPopupIngame clears it.
  /// </summary>
  private bool initInGameFinished;
  /// <summary>
  /// ShowPopup clears all four tutorial flags and only CheckTutorial sets them. CheckTutorial runs
  /// only on the lobby path, so in-game the flags stay false.
  /// </summary>
  private bool isTuto;
  private bool isTutoMove3;
  private bool isTutoUFO;
  private bool isTutoTurtle;
  private TutorialInfo_Json currentTuto;
  /// <summary>
  /// Full booster button size; the AD frame uses 90 percent of it, which is 117 x 117.9.
  /// </summary>
  private readonly Vector2 defaultButtonSize = new Vector2(130f, 131f);
  /// <summary>
  /// Seconds before the hat-off sound plays in InitOneClearBoosterAtInGame.
  /// </summary>
  private float hatOffSoundDelay = 0.8f;

  protected LevelInfoPopup()
  {
  }

  /// <summary>
  /// True from the moment an open or close starts until its tween callback runs.
  /// </summary>
  public bool IsTweening
  {
    get
    {
      return this.isTween;
    }
  }

  /// <summary>
  /// The three delegates are assigned, not added, so each ShowPopup replaces the previous handlers.
  /// The booster buttons are cleared with RemoveAllListeners first for the same reason; without
  /// that, reopening would stack listeners and one tap would toggle a booster several times.
  /// </summary>
  private void SubscribeButtonEvents()
  {
    this.uiLevelInfo.OnCloseClicked = this.OnCloseClick;
    this.uiLevelInfo.OnPlayClicked = this.OnPlayClick;
    this.uiLevelInfo.OnPlayChallengeClicked = this.OnChallengeClick;
    this.uiLevelInfo.uiBoosterMove3.ItemButton.onClick.RemoveAllListeners();
    this.uiLevelInfo.uiBoosterMove3.ItemButton.onClick.AddListener(() => this.AddMoveButton());
    this.uiLevelInfo.uiBoosterUFO.ItemButton.onClick.RemoveAllListeners();
    this.uiLevelInfo.uiBoosterUFO.ItemButton.onClick.AddListener(() => this.AddWildButton());
    this.uiLevelInfo.uiBoosterTurtle.ItemButton.onClick.RemoveAllListeners();
    this.uiLevelInfo.uiBoosterTurtle.ItemButton.onClick.AddListener(() => this.AddTurtleButton());
  }

  /// <summary>
  /// Clears only the close, play and challenge delegates. The three booster listeners stay
  /// attached, but they return early on isTween while the close tween runs.
  /// </summary>
  private void UnsubButtonEvents()
  {
    this.uiLevelInfo.OnCloseClicked = null;
    this.uiLevelInfo.OnPlayClicked = null;
    this.uiLevelInfo.OnPlayChallengeClicked = null;
  }

  /// <summary>
  /// Hides every slot and the score text, then fills one slot per parsed goal in the dictionary's
  /// key order. It also stores the level's LevelData in HomeStoryGlobalDataStorage as
  /// loadLevelData. Levels are 1-based, so level 1 reads levelInfoList[0].
  /// </summary>
  private void InitGoal(int level)
  {
    for (int index = 0; index < LevelInfoPopup.MAX_GOAL_COUNT; ++index)
      this.uiLevelInfo.listGoals[index].SetActive(false);
    this.uiLevelInfo.txtGoalScore.gameObject.SetActive(false);
    LevelData levelData = Singleton<NetworkManager>.Instance.levelInfoList[level - 1];
    Singleton<HomeStoryGlobalDataStorage>.Instance.loadLevelData = levelData;
    Dictionary<string, int> dictionary = this.ParseGoalDatas(level);
    if (dictionary == null)
      return;
    // Copies the keys into an indexable collection so that slot i gets the i-th key; the key count
    // must not exceed the number of entries in listGoals.
    ReactiveCollection<string> reactiveCollection = dictionary.Keys.ToReactiveCollection<string>();
    for (int index = 0; index < reactiveCollection.Count; ++index)
    {
      string code = reactiveCollection[index];
      int count = dictionary[code];
      UILevelInfoGoal listGoal = this.uiLevelInfo.listGoals[index];
      listGoal.SetActive(true);
      listGoal.SetIcon(code);
      listGoal.SetCount(count);
    }
  }

  /// <summary>
  /// Turns goal_data, a '/'-separated list of code_count pairs, into a map from code to count.
  /// Example: "opb2_5/opc1_3/oj_4/" yields opb=5, opc=3, ojg=4, and the trailing empty segment ends
  /// the loop. Segments without '_' are skipped, and a non-numeric count makes int.Parse throw. Two
  /// codes that fold to the same key keep the later count rather than the sum.
  /// </summary>
  private Dictionary<string, int> ParseGoalDatas(int level)
  {
    Dictionary<string, int> dictionary = new Dictionary<string, int>();
    LevelData levelInfo = Singleton<NetworkManager>.Instance.levelInfoList[level - 1];
    string[] segments = levelInfo.goal_data.Split('/');
    // The loop stops at the first empty segment, so a trailing '/' is harmless but anything after
    // a '//' is ignored.
    for (int index = 0; index < segments.Length && segments[index].Length != 0; ++index)
    {
      string[] pair = segments[index].Split('_');
      if (pair.Length >= 2)
      {
        string key = pair[0];
        string count = pair[1];
        // Variant codes are folded into one key per family so they share a single goal slot. The
        // checks run in this order and only the first match applies.
        if (this.CheckColorBalloon(key))
          key = "opb";
        else if (this.CheckPopCorn(key))
          key = "opc";
        else if (this.CheckJack(key))
          key = "ojg";
        dictionary[key] = int.Parse(count);
      }
    }
    return dictionary;
  }

  /// <summary>
  /// Requires more than three characters, so "opb" on its own does not match and passes through
  /// unchanged.
  /// </summary>
  private bool CheckColorBalloon(string code)
  {
    return code.Length > 3 && code.Substring(0, 3).Equals("opb");
  }

  /// <summary>
  /// With three or more characters, any code starting with "opc", including "opc" itself, maps to
  /// "opc".
  /// </summary>
  private bool CheckPopCorn(string code)
  {
    return code.Length > 2 && code.Substring(0, 3).Equals("opc");
  }

  /// <summary>
  /// Exact match only: "oj" becomes "ojg", while longer codes starting with "oj" are kept as they
  /// are.
  /// </summary>
  private bool CheckJack(string code)
  {
    return code.Equals("oj");
  }

  /// <summary>
  /// Shows the AD panel and shrinks the three booster buttons to 90 percent of defaultButtonSize;
  /// SetNoADButtonFrame undoes both changes.
  /// </summary>
  private void SetADButtonFrame()
  {
    this.isADFrame = true;
    this.uiLevelInfo.uiAD.SetActive(true);
    int num = 0;
    GameGlobalData.dicFailedBoosterID.TryGetValue(GameGlobalData.NowPlayLevel, out num);
    this.uiLevelInfo.uiBoosterMove3.Pivot.sizeDelta = this.defaultButtonSize * 0.9f;
    this.uiLevelInfo.uiBoosterUFO.Pivot.sizeDelta = this.defaultButtonSize * 0.9f;
    this.uiLevelInfo.uiBoosterTurtle.Pivot.sizeDelta = this.defaultButtonSize * 0.9f;
  }

  private void SetNoADButtonFrame()
  {
    this.isADFrame = false;
    this.uiLevelInfo.uiAD.SetActive(false);
    this.uiLevelInfo.uiBoosterMove3.Pivot.sizeDelta = this.defaultButtonSize;
    this.uiLevelInfo.uiBoosterUFO.Pivot.sizeDelta = this.defaultButtonSize;
    this.uiLevelInfo.uiBoosterTurtle.Pivot.sizeDelta = this.defaultButtonSize;
  }

  /// <summary>
  /// Coroutine: sets the AD button to scale 0.001, waits half a second, then bounce-eases it to
  /// half scale over 0.3 seconds with DOTween.
  /// </summary>
  private IEnumerator bouncingButton(Transform button)
  {
    this.uiLevelInfo.uiAD.ADBtnTransform.localScale = Vector3.one * 0.001f;
    yield return new WaitForSeconds(0.5f);
    this.uiLevelInfo.uiAD.ADBtnTransform.DOScale(Vector3.one * 0.5f, 0.3f).SetEase<Tweener>(Ease.OutBounce);
  }

  private bool IsLobbyScene()
  {
    return GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE;
  }

  private bool IsInGameScene()
  {
    return GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE;
  }

  /// <summary>
  /// Redraws every booster slot from scratch. It runs the scene-specific init first, then resets
  /// all check, free, lock, FX, color and lock-text states, then draws the goals. For each owned
  /// item matching a start booster, it finds the catalog entry with the same iid and picks one of
  /// three looks. Unlocked with stock shows the count and is preselected if a flag or
  /// levelStartItems says so; unlocked without stock shows the add-item button; locked shows the
  /// unlock level. A booster the player does not own keeps its reset state.
  /// </summary>
  private void InitPopup(int level)
  {
    if (this.IsLobbyScene())
      this.implInitPopupLobby();
    else if (this.IsInGameScene())
      this.implInitPopupIngame();
    int num = 0;
    GameGlobalData.dicFailedBoosterID.TryGetValue(GameGlobalData.NowPlayLevel, out num);
    // The localized title is a format string, and the level number fills its first placeholder.
    this.uiLevelInfo.SetLevelText(string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Title_Level_Info"), level.ToString()));
    this.uiLevelInfo.uiBoosterMove3.SetActiveCheck(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveLocked(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveLocked(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveLocked(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveSelectFX(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveIcon(true);
    this.uiLevelInfo.uiBoosterUFO.SetActiveIcon(true);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(true);
    this.uiLevelInfo.FXTurtleBuff.SetActive(false);
    this.uiLevelInfo.uiBoosterMove3.SetBGColor(Color.white);
    this.uiLevelInfo.uiBoosterUFO.SetBGColor(Color.white);
    this.uiLevelInfo.uiBoosterTurtle.SetBGColor(Color.white);
    this.uiLevelInfo.uiBoosterMove3.SetActiveLevelLockText(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveLevelLockText(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveLevelLockText(false);
    this.InitGoal(level);
    // Outer loop over owned items, inner loop over the catalog. A slot is redrawn once for every
    // catalog entry whose iid matches.
    for (int index1 = 0; index1 < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; ++index1)
    {
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == GameDefine.START_ITEM_ROCKET_IID)
      {
        for (int index2 = 0; index2 < Singleton<NetworkManager>.Instance.itemList.Count; ++index2)
        {
          if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == Singleton<NetworkManager>.Instance.itemList[index2].iid)
          {
            if (Singleton<NetworkManager>.Instance.userInfo.game_level >= Singleton<NetworkManager>.Instance.itemList[index2].unlock_level)
            {
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 0)
              {
                this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterMove3.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt);
                this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
                // Three sources can preselect the rocket: is_use_move_item, UseStartItemRocket, or
                // the iid already being in levelStartItems. Whichever one fires, both the flag and
                // the list are then set so they agree.
                if (GameGlobalData.is_use_move_item || GameGlobalData.UseStartItemRocket || this.IsUseStartItem(GameDefine.START_ITEM_ROCKET_IID))
                {
                  this.uiLevelInfo.uiBoosterMove3.SetActiveCheck(true);
                  this.uiLevelInfo.uiBoosterMove3.SetBGColor(new Color(0.0f, 1f, 0.709f));
                  this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
                  this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
                  this.uiLevelInfo.uiBoosterMove3.SetActiveSelectFX(true);
                  GameGlobalData.UseStartItemRocket = true;
                  this.AddUseStartItemIID(GameDefine.START_ITEM_ROCKET_IID);
                }
              }
              else
              {
                this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
                this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(true);
              }
            }
            else
            {
              // Locked because game_level is below the catalog unlock_level; the slot shows the
              // lock image and the unlock level.
              this.uiLevelInfo.uiBoosterMove3.SetActiveIcon(false);
              this.uiLevelInfo.uiBoosterMove3.SetActiveLocked(true);
              this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
              this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
              this.uiLevelInfo.uiBoosterMove3.SetActiveLockedImage(true);
              this.uiLevelInfo.uiBoosterMove3.SetActiveLevelLockText(true);
              this.uiLevelInfo.uiBoosterMove3.SetLevelUnlockText(Singleton<NetworkManager>.Instance.itemList[index2].unlock_level);
              // A locked slot shows a count only when item_cnt is above 3, and shows it reduced by
              // 3. An item_cnt of 5 displays 2; an item_cnt of 3 displays nothing.
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 3)
              {
                this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterMove3.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt - 3);
              }
            }
          }
        }
      }
      // UFO slot: same three looks as the rocket block, plus the buff override below.
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == GameDefine.START_ITEM_UFO_IID)
      {
        for (int index2 = 0; index2 < Singleton<NetworkManager>.Instance.itemList.Count; ++index2)
        {
          if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == Singleton<NetworkManager>.Instance.itemList[index2].iid)
          {
            if (Singleton<NetworkManager>.Instance.userInfo.game_level >= Singleton<NetworkManager>.Instance.itemList[index2].unlock_level)
            {
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 0)
              {
                this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterUFO.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt);
                this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
                // Same three-source preselection as the rocket slot.
                if (GameGlobalData.is_use_ufo_item || GameGlobalData.UseStartItemUFO || this.IsUseStartItem(GameDefine.START_ITEM_UFO_IID))
                {
                  this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(true);
                  this.uiLevelInfo.uiBoosterUFO.SetBGColor(new Color(0.0f, 1f, 0.709f));
                  this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
                  this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
                  GameGlobalData.UseStartItemUFO = true;
                  this.AddUseStartItemIID(GameDefine.START_ITEM_UFO_IID);
                  this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(true);
                }
              }
              else
              {
                this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
                this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(true);
              }
              // An active UFO buff forces the slot to selected even with zero stock, unless the
              // UFO tutorial is running. On the lobby path isTuto is still false at this point, so
              // CheckTutorial reverses this later for a UFO tutorial.
              if (Singleton<LifeManager>.Instance.isUFOBuff == 1 && !this.IsUFOTutorial)
              {
                this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(true);
                this.uiLevelInfo.uiBoosterUFO.SetActiveFree(false);
                this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
                this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
                this.uiLevelInfo.uiBoosterUFO.SetBGColor(new Color(0.0f, 1f, 0.709f));
                GameGlobalData.UseStartItemUFO = true;
                this.AddUseStartItemIID(GameDefine.START_ITEM_UFO_IID);
                this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(true);
              }
            }
            else
            {
              this.uiLevelInfo.uiBoosterUFO.SetActiveIcon(false);
              this.uiLevelInfo.uiBoosterUFO.SetActiveLocked(true);
              this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
              this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
              this.uiLevelInfo.uiBoosterUFO.SetActiveLockedImage(true);
              this.uiLevelInfo.uiBoosterUFO.SetActiveLevelLockText(true);
              this.uiLevelInfo.uiBoosterUFO.SetLevelUnlockText(Singleton<NetworkManager>.Instance.itemList[index2].unlock_level);
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 3)
              {
                this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterUFO.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt - 3);
              }
            }
          }
        }
      }
      // The TNT item drives the slot named Turtle.
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == GameDefine.START_ITEM_TNT_IID)
      {
        for (int index2 = 0; index2 < Singleton<NetworkManager>.Instance.itemList.Count; ++index2)
        {
          if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].iid == Singleton<NetworkManager>.Instance.itemList[index2].iid)
          {
            if (Singleton<NetworkManager>.Instance.userInfo.game_level >= Singleton<NetworkManager>.Instance.itemList[index2].unlock_level)
            {
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 0)
              {
                this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterTurtle.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
                if (GameGlobalData.is_use_turtle_item || GameGlobalData.UseStartItemTNT || this.IsUseStartItem(GameDefine.START_ITEM_TNT_IID))
                {
                  this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(true);
                  this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
                  this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
                  this.uiLevelInfo.uiBoosterTurtle.SetBGColor(new Color(0.0f, 1f, 0.709f));
                  GameGlobalData.UseStartItemTNT = true;
                  this.AddUseStartItemIID(GameDefine.START_ITEM_TNT_IID);
                  this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(true);
                }
              }
              else
              {
                this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(true);
              }
              // Same buff rule for the turtle slot. It also starts the free-turtle effect and
              // stores the coroutine handle so CheckTutorial can stop it.
              if (Singleton<LifeManager>.Instance.isTurtleBuff == 1 && !this.IsTurtleTutorial)
              {
                this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(true);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveFree(false);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
                this.uiLevelInfo.uiBoosterTurtle.SetBGColor(new Color(0.0f, 1f, 0.709f));
                GameGlobalData.UseStartItemTNT = true;
                this.AddUseStartItemIID(GameDefine.START_ITEM_TNT_IID);
                this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(true);
                this.coroutineShowFreeTurtleFX = this.StartCoroutine(this.ShowFreeTurtleFX());
              }
            }
            else
            {
              this.uiLevelInfo.uiBoosterTurtle.SetActiveLocked(true);
              this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(false);
              this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
              this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
              this.uiLevelInfo.uiBoosterTurtle.SetActiveLockedImage(true);
              this.uiLevelInfo.uiBoosterTurtle.SetActiveLevelLockText(true);
              this.uiLevelInfo.uiBoosterTurtle.SetLevelUnlockText(Singleton<NetworkManager>.Instance.itemList[index2].unlock_level);
              if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt > 3)
              {
                this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(true);
                this.uiLevelInfo.uiBoosterTurtle.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index1].item_cnt - 3);
              }
            }
          }
        }
      }
    }
    // Challenge mode and the friend ranking are set after the booster slots. The ranking view is
    // optional and is skipped when it is unassigned.
    this.InitChallengeMode(level);
    if (this.friendRankView != null)
    {
      this.friendRankView.gameObject.SetActive(true);
      this.friendRankView.SetLevel(level);
    }
    // When the level's in-game tutorial matches the player's current level, all three slots are
    // drawn locked regardless of stock or buffs. The unlock labels are hidden only when game_level
    // is above 6; at 6 or below they keep their previous state. On every other level all three
    // labels are shown.
    if (this.IsTutorialInIngame(level))
    {
      this.uiLevelInfo.uiBoosterMove3.SetActiveIcon(false);
      this.uiLevelInfo.uiBoosterMove3.SetActiveLocked(true);
      this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
      this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
      this.uiLevelInfo.uiBoosterMove3.SetActiveLockedImage(true);
      this.uiLevelInfo.uiBoosterMove3.SetActiveLevelLockText(true);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveLocked(true);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(false);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveLockedImage(true);
      this.uiLevelInfo.uiBoosterTurtle.SetActiveLevelLockText(true);
      this.uiLevelInfo.uiBoosterUFO.SetActiveIcon(false);
      this.uiLevelInfo.uiBoosterUFO.SetActiveLocked(true);
      this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
      this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
      this.uiLevelInfo.uiBoosterUFO.SetActiveLockedImage(true);
      this.uiLevelInfo.uiBoosterUFO.SetActiveLevelLockText(true);
      if (Singleton<NetworkManager>.Instance.userInfo.game_level > 6)
      {
        this.txtRocketUnlock.gameObject.SetActive(false);
        this.txtTNTUnlock.gameObject.SetActive(false);
        this.txtUFOUnlock.gameObject.SetActive(false);
      }
    }
    else
    {
      this.txtRocketUnlock.gameObject.SetActive(true);
      this.txtTNTUnlock.gameObject.SetActive(true);
      this.txtUFOUnlock.gameObject.SetActive(true);
    }
  }

  /// <summary>
  /// levelStartItems in HomeStoryGlobalDataStorage is the shared list of chosen start boosters. It
  /// is added to through CollectionUtil.AddUnique, InitPopup reads it through IsUseStartItem to
  /// preselect slots, and Close clears it.
  /// </summary>
  public void AddUseStartItemIID(int iid)
  {
    CollectionUtil.AddUnique<int>(Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems, iid);
  }

  public void RemoveUseStartItemIID(int iid)
  {
    Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Remove(iid);
  }

  public void ClearUseStartItem()
  {
    Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Clear();
  }

  public bool IsUseStartItem(int iid)
  {
    return Singleton<HomeStoryGlobalDataStorage>.Instance.levelStartItems.Contains(iid);
  }

  /// <summary>
  /// Coroutine timeline after InitPopup starts it: a 1 s wait, then the effect turns on and the
  /// turtle icon hides; the icon returns at 1.6 s and the effect turns off at 3.1 s. In-game, every
  /// transform under FXTurtleBuff except those named like the root is first reset to scale one.
  /// </summary>
  private IEnumerator ShowFreeTurtleFX()
  {
    yield return new WaitForSeconds(1f);
    if (GameGlobalData.CURRENT_SCENE == GameGlobalData.INGAME_SCENE)
    {
      foreach (Transform componentsInChild in this.uiLevelInfo.FXTurtleBuff.GetComponentsInChildren<Transform>())
      {
        if (!(componentsInChild.name == this.uiLevelInfo.FXTurtleBuff.name))
          componentsInChild.localScale = Vector3.one;
      }
    }
    this.uiLevelInfo.FXTurtleBuff.SetActive(true);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(false);
    yield return new WaitForSeconds(0.6f);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(true);
    yield return new WaitForSeconds(1.5f);
    this.uiLevelInfo.FXTurtleBuff.SetActive(false);
  }

  /// <summary>
  /// The challenge button is enabled only with 3 or more stars on the level: 3 stars enables it, 2
  /// stars disables it. isHardLevel is passed along in both cases.
  /// </summary>
  private void InitChallengeMode(int level)
  {
    if (Singleton<GameDataManager>.Instance.GetStarPoint(level) >= 3)
    {
      this.uiLevelInfo.SetChallengeMode(true, this.isHardLevel);
    }
    else
    {
      bool isActiveChallenge = false;
      this.uiLevelInfo.SetChallengeMode(isActiveChallenge, this.isHardLevel);
    }
  }

  public int GetCurrentLevel()
  {
    return this.nowLevel;
  }

  /// <summary>
  /// In the lobby, a QUEST crystal-access mark drops to NONE when the player backs out; other
  /// values are left unchanged.
  /// </summary>
  private void OnCloseClick()
  {
    if (this.IsLobbyScene() && GameGlobalData.crystalAccess == GameGlobalData.CrystalAccess.QUEST)
      GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.NONE;
    this.Close();
  }

  /// <summary>
  /// Normal play clears the challenge flag, the crystal-earn display and crystal access before
  /// starting.
  /// </summary>
  private void OnPlayClick()
  {
    GameGlobalData.isChallenge = false;
    GameGlobalData.showCrystalEarn = false;
    GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.NONE;
    this.Play();
  }

  /// <summary>
  /// Records how challenge mode was reached before starting. In-game: if not already a challenge,
  /// access becomes CHALLENGE, and only an existing challenge with NONE becomes ETC. Lobby: NONE
  /// becomes LOBBY. CONTEST becomes LOBBY when crystalMiniMapStage differs from the stage of
  /// NowPlayLevel, and crystalMiniMapStage is reset to -1 either way. Other values stay as they
  /// are.
  /// </summary>
  private void OnChallengeClick()
  {
    if (this.IsInGameScene())
    {
      if (!GameGlobalData.isChallenge)
        GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.CHALLENGE;
      if (GameGlobalData.crystalAccess == GameGlobalData.CrystalAccess.NONE)
        GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.ETC;
    }
    else if (this.IsLobbyScene())
    {
      if (GameGlobalData.crystalAccess == GameGlobalData.CrystalAccess.NONE)
      {
        GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.LOBBY;
      }
      else
      {
        if (GameGlobalData.crystalAccess == GameGlobalData.CrystalAccess.CONTEST)
        {
          if (GameGlobalData.crystalMiniMapStage != GameUtils.LevelToStage(GameGlobalData.NowPlayLevel))
            GameGlobalData.crystalAccess = GameGlobalData.CrystalAccess.LOBBY;
          GameGlobalData.crystalMiniMapStage = -1;
        }
      }
    }
    GameGlobalData.isChallenge = true;
    GameGlobalData.showCrystalEarn = false;
    this.Play();
  }

  /// <summary>
  /// Any scene other than the lobby takes the in-game start path.
  /// </summary>
  private void Play()
  {
    if (this.IsLobbyScene())
      this.GameStartButton_Lobby();
    else
      this.GameStartButton_InGame();
  }

  /// <summary>
  /// Ignored while a tween runs. It resets badges, buff panels and tutorial flags before the
  /// scene-specific setup, because on the lobby path CheckTutorial sets the tutorial flags after
  /// InitPopup has drawn the slots. The opening tween's callback, TweenComp, clears isTween.
  /// </summary>
  public void ShowPopup(int level)
  {
    if (this.isTween)
      return;
    this.isADFrame = false;
    GameGlobalData.autoLevelStartPopup = false;
    this.isTween = true;
    this.SubscribeButtonEvents();
    this.hardLevelInfo = Singleton<HardLevelManager>.Instance.GetHardLevelInfo(level);
    this.isHardLevel = this.hardLevelInfo != null;
    this.uiLevelInfo.CrownLevelPivot.SetActive(false);
    this.uiLevelInfo.NormalLevelPivot.SetActive(!this.isHardLevel);
    this.uiLevelInfo.HardLevelPivot.SetActive(this.isHardLevel);
    this.uiLevelInfo.uiBoosterMove3.SetActiveBestItem(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveTalkBubble(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveBestItem(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveTalkBubble(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveBestItem(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveTalkBubble(false);
    this.isTuto = false;
    this.isTutoUFO = false;
    this.isTutoMove3 = false;
    this.isTutoTurtle = false;
    this.uiLevelInfo.UFOBuff.SetActive(false);
    this.uiLevelInfo.TurtleBuff.SetActive(false);
    if (this.IsLobbyScene())
      this.implShowPopupLobby(level);
    else if (this.IsInGameScene())
      this.implShowPopupIngame(level);
    this.Switch.SetActive(true);
    this.GetComponent<PopupTween>().ShowPopup(this.TweenComp);
  }

  /// <summary>
  /// Open-tween callback. It re-enables input, then gives each slot's ItemMoveToPosition to the
  /// shop popup of the current scene.
  /// </summary>
  public void TweenComp()
  {
    this.isTween = false;
    if (GameGlobalData.CURRENT_SCENE == GameGlobalData.LOBBY_SCENE)
    {
      PopupSingleton<LobbyItemShopPopup>.Instance.move3Pos = this.uiLevelInfo.uiBoosterMove3.ItemMoveToPosition;
      PopupSingleton<LobbyItemShopPopup>.Instance.ufoPos = this.uiLevelInfo.uiBoosterUFO.ItemMoveToPosition;
      PopupSingleton<LobbyItemShopPopup>.Instance.turtlePos = this.uiLevelInfo.uiBoosterTurtle.ItemMoveToPosition;
    }
    else
    {
      PopupSingleton<ItemShopPopup>.Instance.move3Pos = this.uiLevelInfo.uiBoosterMove3.ItemMoveToPosition;
      PopupSingleton<ItemShopPopup>.Instance.ufoPos = this.uiLevelInfo.uiBoosterUFO.ItemMoveToPosition;
      PopupSingleton<ItemShopPopup>.Instance.turtlePos = this.uiLevelInfo.uiBoosterTurtle.ItemMoveToPosition;
    }
    if (this.IsLobbyScene())
    {
      // In the lobby, the one-clear booster display replaces the play-button animation when
      // one-clear is valid, available and its step is above 0.
      if (GameGlobalData.oneClearInfo.IsValidLevel() && GameGlobalData.oneClearInfo.IsAvailable && GameGlobalData.oneClearInfo.step.Value > 0)
        this.uiLevelInfo.SetOneClearBooster();
      else
        this.uiLevelInfo.PlayPlayButtonAnim();
    }
    // Hard levels mark the catalog's best item. Only the slot whose iid equals best_iid gets the
    // badge and talk bubble, scaled to 0.9 in the AD frame.
    if (!this.isHardLevel)
      return;
    float scale = !this.isADFrame ? 1f : 0.9f;
    this.uiLevelInfo.uiBoosterMove3.SetActiveBestItem(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_ROCKET_IID, scale);
    this.uiLevelInfo.uiBoosterMove3.SetActiveTalkBubble(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_ROCKET_IID);
    this.uiLevelInfo.uiBoosterUFO.SetActiveBestItem(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_UFO_IID, scale);
    this.uiLevelInfo.uiBoosterUFO.SetActiveTalkBubble(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_UFO_IID);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveBestItem(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_TNT_IID, scale);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveTalkBubble(this.hardLevelInfo.best_iid == GameDefine.START_ITEM_TNT_IID);
  }

  /// <summary>
  /// Plain close. Besides starting the tween, it clears every start-item flag and levelStartItems,
  /// so a reopened popup starts with nothing selected.
  /// </summary>
  public void Close()
  {
    if (this.isTween)
      return;
    this.isTween = true;
    this.UnregisterAdEvent();
    this.UnsubButtonEvents();
    this.GetComponent<PopupTween>().ClosePopup(this.TweenCompClose);
    GameGlobalData.UseStartItemRocket = false;
    GameGlobalData.UseStartItemUFO = false;
    GameGlobalData.UseStartItemTNT = false;
    GameGlobalData.is_use_move_item = false;
    GameGlobalData.is_use_ufo_item = false;
    GameGlobalData.is_use_turtle_item = false;
    this.ClearUseStartItem();
  }

  /// <summary>
  /// Close callback; the scene-specific cleanup runs after the shared reset.
  /// </summary>
  public void TweenCompClose()
  {
    this.BaseClosePopupCompleted();
    if (this.IsLobbyScene())
      this.implTweenCloseLobby();
    else if (this.IsInGameScene())
      this.implTweenCloseInGame();
  }

  /// <summary>
  /// Shared end of every close: resets the popup state, re-enables input and hides the root. The
  /// friend ranking view is told to close when it is present.
  /// </summary>
  private void BaseClosePopupCompleted()
  {
    POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.POPUP_NONE;
    this.isTween = false;
    this.Switch.SetActive(false);
    if (!(this.friendRankView != null))
      return;
    this.friendRankView.OnClose();
  }

  /// <summary>
  /// Close before play. The start-item flags and levelStartItems are kept so the chosen boosters
  /// carry into the level. It sends one spend event per selected booster, with the event name
  /// chosen by whether the run is a challenge.
  /// </summary>
  public void CloseToPlay()
  {
    if (this.isTween)
      return;
    this.isTween = true;
    this.UnregisterAdEvent();
    string flurryEventName = !GameGlobalData.isChallenge ? "GOLD_TROPHY_CHALLENGE" : "CRYSTAL_TROPHY_CHALLENGE";
    if (GameGlobalData.UseStartItemUFO)
      Singleton<FacebookManager>.Instance.SendAppEventItemSpend(GameGlobalData.NowPlayLevel, flurryEventName, GameDefine.START_ITEM_UFO_IID);
    if (GameGlobalData.UseStartItemTNT)
      Singleton<FacebookManager>.Instance.SendAppEventItemSpend(GameGlobalData.NowPlayLevel, flurryEventName, GameDefine.START_ITEM_TNT_IID);
    if (GameGlobalData.UseStartItemRocket)
      Singleton<FacebookManager>.Instance.SendAppEventItemSpend(GameGlobalData.NowPlayLevel, flurryEventName, GameDefine.START_ITEM_ROCKET_IID);
    this.GetComponent<PopupTween>().ClosePopup(this.TweenCompCloseToPlay);
  }

  /// <summary>
  /// Runs after the close tween. It sets the hard-level loader type, spends one life and shows the
  /// loading popup. In the lobby it also clears the treasure-level flag and drops the lobby
  /// blocker. Elsewhere it drops the game blocker if no popup is queued and, in the in-game scene,
  /// restarts the level.
  /// </summary>
  public void TweenCompCloseToPlay()
  {
    this.BaseClosePopupCompleted();
    if (this.isHardLevel)
      GameGlobalData.SetHardLevelLoaderType(HardLevelLoaderType.ENTERING);
    else
      GameGlobalData.SetHardLevelLoaderType(HardLevelLoaderType.NONE);
    if (this.IsLobbyScene())
    {
      GameGlobalData.isTreauseLevel = false;
      Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
      Singleton<Lobby>.Instance.SetTopUIDepth(1);
      Singleton<LifeManager>.Instance.RemoveOneLife();
      PopupSingleton<LoadingPopup>.Instance.ShowPopup(false, false, false);
    }
    else
    {
      if (POPUP_DEFINE.IsEmpty())
        Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
      Singleton<LifeManager>.Instance.RemoveOneLife();
      PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(true, false, false);
      if (!this.IsInGameScene())
        return;
      Singleton<GameManager>.Instance.OnClickLevelRestart();
    }
  }

  /// <summary>
  /// Rocket slot toggle, ignored while tweening or while the slot is locked. With stock, or during
  /// the rocket tutorial, it selects or deselects the booster; during the tutorial a selected slot
  /// cannot be deselected. With no stock it queues the level info popup and the item shop with the
  /// rocket as current item, then closes without clearing selections.
  /// </summary>
  public void AddMoveButton()
  {
    if (this.isTween || this.uiLevelInfo.uiBoosterMove3.IsLocked)
      return;
    AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    for (int index = 0; index < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; ++index)
    {
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].iid == GameDefine.START_ITEM_ROCKET_IID)
      {
        if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].item_cnt > 0 || this.isTutoMove3)
        {
          if (!this.uiLevelInfo.uiBoosterMove3.IsChecked)
          {
            this.uiLevelInfo.uiBoosterMove3.SetActiveCheck(true);
            this.uiLevelInfo.uiBoosterMove3.SetBGColor(new Color(0.0f, 1f, 0.709f));
            this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
            this.uiLevelInfo.uiBoosterMove3.SetActiveFree(false);
            this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
            // Selecting during the tutorial ends it: the overlay is hidden and the pivot goes back
            // to first sibling, undoing the SetAsLastSibling from CheckTutorial.
            if (this.uiLevelInfo.IsActiveTutorial)
            {
              Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("7 Level Tutorial_Start Booster Rocket");
              this.ActiveTutorialObject(false);
              this.uiLevelInfo.uiBoosterMove3.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterMove3.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterMove3.Pivot.SetAsFirstSibling();
            }
            this.uiLevelInfo.uiBoosterMove3.SetActiveSelectFX(true);
            GameGlobalData.UseStartItemRocket = true;
            this.AddUseStartItemIID(GameDefine.START_ITEM_ROCKET_IID);
          }
          else
          {
            if (this.isTutoMove3)
              return;
            this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(true);
            this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
            this.uiLevelInfo.uiBoosterMove3.SetActiveCheck(false);
            this.uiLevelInfo.uiBoosterMove3.SetBGColor(Color.white);
            GameGlobalData.UseStartItemRocket = false;
            this.RemoveUseStartItemIID(GameDefine.START_ITEM_ROCKET_IID);
            GameGlobalData.is_use_move_item = false;
            this.uiLevelInfo.uiBoosterMove3.SetActiveSelectFX(false);
          }
        }
        else if (this.IsLobbyScene())
        {
          // In the lobby the close starts first and the queue entries are added after.
          // TweenCompCloseAfterAD checks POPUP_DEFINE.IsEmpty, so any entries still queued when it
          // runs keep the blocker up.
          this.CloseAfterAD();
          PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_ROCKET_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_LOBBY_ITEM_SHOP);
        }
        else
        {
          this.Close2();
          PopupSingleton<ItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_ROCKET_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
        }
      }
    }
  }

  /// <summary>
  /// UFO slot toggle with the same rules as AddMoveButton. It is also ignored while the UFO buff
  /// holds the slot selected, except during the UFO tutorial. Because &amp;&amp; binds tighter than
  /// ||, the buff test forms a single clause.
  /// </summary>
  public void AddWildButton()
  {
    if (this.isTween || Singleton<LifeManager>.Instance.isUFOBuff == 1 && !this.IsUFOTutorial || this.uiLevelInfo.uiBoosterUFO.IsLocked)
      return;
    AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    for (int index = 0; index < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; ++index)
    {
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].iid == GameDefine.START_ITEM_UFO_IID)
      {
        if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].item_cnt > 0 || this.isTutoUFO)
        {
          if (!this.uiLevelInfo.uiBoosterUFO.IsChecked)
          {
            this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(true);
            this.uiLevelInfo.uiBoosterUFO.SetBGColor(new Color(0.0f, 1f, 0.709f));
            this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
            this.uiLevelInfo.uiBoosterUFO.SetActiveFree(false);
            this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
            GameGlobalData.UseStartItemUFO = true;
            this.AddUseStartItemIID(GameDefine.START_ITEM_UFO_IID);
            if (this.uiLevelInfo.IsActiveTutorial)
            {
              Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("11 Level Tutorial_Start Booster UFO");
              this.ActiveTutorialObject(false);
              this.uiLevelInfo.uiBoosterUFO.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterUFO.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterUFO.Pivot.SetAsFirstSibling();
            }
            this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(true);
          }
          else
          {
            if (this.isTutoUFO)
              return;
            this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(true);
            this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
            this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(false);
            this.uiLevelInfo.uiBoosterUFO.SetBGColor(Color.white);
            GameGlobalData.UseStartItemUFO = false;
            this.RemoveUseStartItemIID(GameDefine.START_ITEM_UFO_IID);
            GameGlobalData.is_use_ufo_item = false;
            this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(false);
            this.RemoveUseStartItemIID(GameDefine.START_ITEM_UFO_IID);
          }
        }
        else if (this.IsLobbyScene())
        {
          this.CloseAfterAD();
          PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_UFO_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_LOBBY_ITEM_SHOP);
        }
        else
        {
          this.Close2();
          PopupSingleton<ItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_UFO_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
        }
      }
    }
  }

  private void SaveLevelStartItem(string iid)
  {
  }

  /// <summary>
  /// Turtle slot toggle using the TNT iid, with the same rules as AddWildButton. On deselect it
  /// also restores the shown count from item_cnt.
  /// </summary>
  public void AddTurtleButton()
  {
    if (this.isTween || this.uiLevelInfo.uiBoosterTurtle.IsLocked || Singleton<LifeManager>.Instance.isTurtleBuff == 1 && !this.IsTurtleTutorial)
      return;
    AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    for (int index = 0; index < Singleton<NetworkManager>.Instance.userInfo.myItemList.Count; ++index)
    {
      if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].iid == GameDefine.START_ITEM_TNT_IID)
      {
        if (Singleton<NetworkManager>.Instance.userInfo.myItemList[index].item_cnt > 0 || this.isTutoTurtle)
        {
          if (!this.uiLevelInfo.uiBoosterTurtle.IsChecked)
          {
            this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(true);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveFree(false);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
            this.uiLevelInfo.uiBoosterTurtle.SetBGColor(new Color(0.0f, 1f, 0.709f));
            GameGlobalData.UseStartItemTNT = true;
            this.AddUseStartItemIID(GameDefine.START_ITEM_TNT_IID);
            if (this.uiLevelInfo.IsActiveTutorial)
            {
              Singleton<FacebookManager>.Instance.INITIAL_LAUNCH_FUNNEL_M("9 Level Tutorial_Start Booster TNT");
              this.ActiveTutorialObject(false);
              this.uiLevelInfo.uiBoosterTurtle.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterTurtle.Pivot.SetAsFirstSibling();
              this.uiLevelInfo.uiBoosterTurtle.Pivot.SetAsFirstSibling();
            }
            this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(true);
          }
          else
          {
            if (this.isTutoTurtle)
              return;
            this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(true);
            this.uiLevelInfo.uiBoosterTurtle.SetRemainCount(Singleton<NetworkManager>.Instance.userInfo.myItemList[index].item_cnt);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(false);
            this.uiLevelInfo.uiBoosterTurtle.SetBGColor(Color.white);
            GameGlobalData.UseStartItemTNT = false;
            this.RemoveUseStartItemIID(GameDefine.START_ITEM_TNT_IID);
            GameGlobalData.is_use_turtle_item = false;
            this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(false);
          }
        }
        else if (this.IsLobbyScene())
        {
          this.CloseAfterAD();
          PopupSingleton<LobbyItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_TNT_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.POPUP_LOBBY_ITEM_SHOP);
        }
        else
        {
          this.Close2();
          PopupSingleton<ItemShopPopup>.Instance.CurrentItem = GameDefine.START_ITEM_TNT_IID;
          POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
          POPUP_DEFINE.Add(POPUP_DEFINE.ITEM_SHOP_POPUP);
        }
      }
    }
  }

  /// <summary>
  /// True when a location-0 tutorial exists for this level and the player's game_level equals that
  /// level, so replaying an older level never matches. Sorting by order does not change the count.
  /// </summary>
  private bool IsTutorialInIngame(int level)
  {
    int myLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
    IEnumerable<TutorialInfo_Json> source = Singleton<NetworkManager>.Instance.tutorialList.Where<TutorialInfo_Json>(t => myLevel == t.gid && t.gid == level && t.location == 0);
    Func<TutorialInfo_Json, int> keySelector = t => t.order;
    return source.OrderBy<TutorialInfo_Json, int>(keySelector).ToList<TutorialInfo_Json>().Count > 0;
  }

  private void RegisterAdEvent()
  {
    if (Application.internetReachability == NetworkReachability.NotReachable)
      return;
  }

  private void UnregisterAdEvent()
  {
  }

  /// <summary>
  /// Rewarded-ad button, ignored while tweening or while an ad was started in the last two seconds.
  /// A blocked ad routes to the exhausted popup, and an ad that has not loaded is ignored.
  /// Otherwise it logs the start, subscribes RewardVideoResult, shows the ad and starts the
  /// two-second isShowAd timer.
  /// </summary>
  public void OnShowAdButtonClick()
  {
    if (this.isTween)
      return;
    if (this.isShowAd)
      return;
    if (Singleton<AdManager>.Instance.IsAdBlocked())
    {
      this.OnAdBlocked();
    }
    else
    {
      if (!Singleton<AdManager>.Instance.IsAdLoaded())
        return;
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      dictionary.Add("ca_scene", "Level Start Popup");
      Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_initiated", dictionary);
      Singleton<AdManager>.Instance.OnAdResult += this.RewardVideoResult;
      Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_BOOSTER, GameConstant.ADActionType.START, GameGlobalData.NowPlayLevel);
      this.isShowAd = true;
      Singleton<AdManager>.Instance.ShowAd();
      // Started by name, so the string must match the coroutine's method name.
      this.StartCoroutine("TweenComple");
    }
  }

  private IEnumerator TweenComple()
  {
    yield return new WaitForSeconds(2f);
    this.isShowAd = false;
  }

  /// <summary>
  /// Unsubscribes first, so it handles exactly one result per ShowAd. On success it picks a random
  /// booster, falling back to 2 when the table returns -1. It stores that booster per level in
  /// dicFailedBoosterID and as adRewardBooster, reports to the server, queues the reward popup and
  /// closes. lastFailedCount is reset unless ad_failBoost_unlimit is set. On failure it only makes
  /// a statistics call.
  /// </summary>
  private void RewardVideoResult(bool result)
  {
    Singleton<AdManager>.Instance.OnAdResult -= this.RewardVideoResult;
    if (result)
    {
      Dictionary<string, string> dictionary = new Dictionary<string, string>();
      dictionary.Add("ca_scene", "Level Start Popup");
      Singleton<AppEventManager>.Instance.LogAdTrackerEvent("ca_ad_rv_completed", dictionary);
      int randomBooster = GameGlobalData.adRewardTableForContinueFail.GetRandomBooster();
      if (randomBooster == -1)
        randomBooster = 2;
      if (!GameGlobalData.ad_failBoost_unlimit)
        GameGlobalData.lastFailedCount = 0;
      // The booster number is cast directly to RewardType, so both must use the same numbering.
      PopupSingleton<AdRewardPopup>.Instance.reward = (AdRewardPopup.RewardType) randomBooster;
      if (GameGlobalData.dicFailedBoosterID.ContainsKey(GameGlobalData.NowPlayLevel))
        GameGlobalData.dicFailedBoosterID[GameGlobalData.NowPlayLevel] = randomBooster;
      else
        GameGlobalData.dicFailedBoosterID.Add(GameGlobalData.NowPlayLevel, randomBooster);
      GameGlobalData.adRewardBooster = (AdRewardPopup.RewardType) randomBooster;
      // The queueing and close below run right away without waiting for the server; only a failed
      // report adds a network error popup through OnReportToServerFail.
      Singleton<NetworkManager>.Instance.WatchingAdForBooster(randomBooster, null, this.OnReportToServerFail);
      POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
      POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
      if (this.IsLobbyScene())
        this.CloseAfterAD();
      else
        this.Close2();
    }
    else
      Singleton<NetworkManager>.Instance.Statistics_WatchingAD(GameConstant.ADType.R_BOOSTER, GameConstant.ADActionType.FAILED, GameGlobalData.NowPlayLevel);
  }

  /// <summary>
  /// Acts only when the ad manager reports ads as blocked; other load failures are ignored.
  /// </summary>
  private void AdLoadFailed(GoogleMobileAds.Api.AdFailedToLoadEventArgs args)
  {
    if (!Singleton<AdManager>.Instance.IsAdBlocked())
      return;
    this.OnAdBlocked();
  }

  private void OnReportToServerSuccess()
  {
    POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
    POPUP_DEFINE.Add(POPUP_DEFINE.AD_REWARD_POPUP);
    if (this.IsLobbyScene())
      this.CloseAfterAD();
    else
      this.Close2();
  }

  /// <summary>
  /// Queues a network error popup after the level info popup and closes with the close variant for
  /// the current scene.
  /// </summary>
  private void OnReportToServerFail()
  {
    POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
    POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
    if (this.IsLobbyScene())
      this.CloseAfterAD();
    else
      this.Close2();
  }

  /// <summary>
  /// Queues the ads-exhausted popup after the level info popup and closes.
  /// </summary>
  private void OnAdBlocked()
  {
    POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
    POPUP_DEFINE.Add(POPUP_DEFINE.AD_EXHAUSTED_POPUP);
    if (this.IsLobbyScene())
      this.CloseAfterAD();
    else
      this.Close2();
  }

  /// <summary>
  /// Close that keeps the booster selections; its callback also resets the lobby UI depth.
  /// </summary>
  public void CloseAfterAD()
  {
    if (this.isTween)
      return;
    this.isTween = true;
    this.UnregisterAdEvent();
    this.GetComponent<PopupTween>().ClosePopup(this.TweenCompCloseAfterAD);
  }

  /// <summary>
  /// Lobby-side completion of CloseAfterAD; the lobby blocker stays up while popups are queued.
  /// </summary>
  public void TweenCompCloseAfterAD()
  {
    this.BaseClosePopupCompleted();
    Singleton<Lobby>.Instance.SetTopUIDepth(1);
    if (POPUP_DEFINE.IsEmpty())
      Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
    this.Switch.SetActive(false);
  }

  /// <summary>
  /// While the popup is open, keeps the buff timers live every frame. An active buff shows its
  /// panel and remaining time. When a buff ends while its panel is visible, the panel is hidden and
  /// InitPopup redraws all slots for nowLevel from current stock and selections.
  /// </summary>
  private void Update()
  {
    if (!this.Switch.activeSelf)
      return;
    if (Singleton<LifeManager>.Instance.isTurtleBuff == 1 && !this.IsTurtleTutorial)
    {
      if (!this.uiLevelInfo.TurtleBuff.activeSelf)
        this.uiLevelInfo.TurtleBuff.SetActive(true);
      this.uiLevelInfo.SetTurtleBuffTime(Singleton<LifeManager>.Instance.RefreshTurtleTime());
    }
    else if (this.uiLevelInfo.TurtleBuff.activeSelf)
    {
      this.uiLevelInfo.TurtleBuff.SetActive(false);
      this.InitPopup(this.nowLevel);
    }
    if (Singleton<LifeManager>.Instance.isUFOBuff == 1 && !this.IsUFOTutorial)
    {
      if (!this.uiLevelInfo.UFOBuff.activeSelf)
        this.uiLevelInfo.UFOBuff.SetActive(true);
      this.uiLevelInfo.SetUFOBuffTime(Singleton<LifeManager>.Instance.RefreshUFOTime());
    }
    else
    {
      // Returning here ends Update, so any code added below would be skipped on this path.
      if (!this.uiLevelInfo.UFOBuff.activeSelf)
        return;
      this.uiLevelInfo.UFOBuff.SetActive(false);
      this.InitPopup(this.nowLevel);
    }
  }

  /// <summary>
  /// In-game open: records the level, hides the tutorial overlay, raises the game blocker, marks
  /// the popup state, then draws the slots. CheckTutorial is not called on this path.
  /// </summary>
  private void implShowPopupIngame(int level)
  {
    this.initInGameFinished = false;
    this.nowLevel = level;
    this.ActiveTutorialObject(false);
    Singleton<GameManager>.Instance.popUpBlocker.SetActive(true);
    POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.LEVEL_INFO_POPUP;
    this.InitPopup(level);
  }

  private void implInitPopupIngame()
  {
    this.InitOneClearBoosterAtInGame();
  }

  /// <summary>
  /// After a plain in-game close, drops the game blocker if nothing is queued and shows the in-game
  /// loading popup.
  /// </summary>
  private void implTweenCloseInGame()
  {
    if (POPUP_DEFINE.IsEmpty())
      Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
    PopupSingleton<InGameLoadingPopup>.Instance.ShowPopup(false, false, false);
  }

  /// <summary>
  /// Runs once per in-game opening. The hat pivot shows only when boosterFailedStep is nonzero.
  /// With showHatFX set, the hat-off sound plays after 0.8 s and the play animation starts after 2
  /// s; both are UniRx timers disposed with this GameObject. The step is zeroed at the end, so the
  /// hat appears for one opening only.
  /// </summary>
  private void InitOneClearBoosterAtInGame()
  {
    if (GameGlobalData.CURRENT_SCENE != GameGlobalData.INGAME_SCENE || this.initInGameFinished)
      return;
    this.initInGameFinished = true;
    this.uiLevelInfo.SetActivePivotHat(false);
    if (GameGlobalData.oneClearInfo.boosterFailedStep == 0)
      return;
    this.uiLevelInfo.StopPlayButtonAnim();
    this.uiLevelInfo.SetActivePivotHat(true);
    if (GameGlobalData.oneClearInfo.showHatFX)
    {
      this.uiLevelInfo.SetActiveHatFX(GameGlobalData.oneClearInfo.boosterFailedStep);
      Observable.Timer(TimeSpan.FromSeconds((double) this.hatOffSoundDelay)).Subscribe<long>(_ => AudioManager.PlayEffect(SoundCommon.ONE_CLEAR_HAT_OFF, false)).AddTo<IDisposable>(this.gameObject);
      Observable.Timer(TimeSpan.FromSeconds(2.0)).Subscribe<long>(_ => this.uiLevelInfo.PlayPlayButtonAnim()).AddTo<IDisposable>(this.gameObject);
    }
    else
    {
      this.uiLevelInfo.SetActiveHatFX(GameGlobalData.oneClearInfo.boosterFailedStep);
      this.uiLevelInfo.PlayPlayButtonAnim();
    }
    GameGlobalData.oneClearInfo.boosterFailedStep = 0;
  }

  /// <summary>
  /// In-game start. With a life or a free life, it sends the start-item events, clears the is_use
  /// flags and calls CloseToPlay. Otherwise it queues the free-life popup when
  /// IsEarnFreeLifeForFirstZeroLife is false, or the life shop when it is true; it then sends the
  /// zero-life event and closes with Close2.
  /// </summary>
  public void GameStartButton_InGame()
  {
    if (this.isTween)
      return;
    AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    if (Singleton<LifeManager>.Instance.life > 0 || Singleton<LifeManager>.Instance.isFreeLife == 1)
    {
      // For each booster, the event depends on three things: whether both its is_use flag and its
      // UseStartItem flag are set, whether another booster is also selected, and is_use_item_buy,
      // which picks the five- or six-argument form of SendAppEventStartItem.
      if (GameGlobalData.is_use_move_item && GameGlobalData.UseStartItemRocket)
      {
        if (GameGlobalData.UseStartItemUFO || GameGlobalData.UseStartItemTNT)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      if (GameGlobalData.is_use_ufo_item && GameGlobalData.UseStartItemUFO)
      {
        if (GameGlobalData.UseStartItemRocket || GameGlobalData.UseStartItemTNT)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      if (GameGlobalData.is_use_turtle_item && GameGlobalData.UseStartItemTNT)
      {
        if (GameGlobalData.UseStartItemRocket || GameGlobalData.UseStartItemUFO)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      // These fire when an is_use flag is set without the matching start-item flag; both groups
      // can fire for different boosters in one tap.
      if (GameGlobalData.is_use_move_item && !GameGlobalData.UseStartItemRocket)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      if (GameGlobalData.is_use_ufo_item && !GameGlobalData.UseStartItemUFO)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      if (GameGlobalData.is_use_turtle_item && !GameGlobalData.UseStartItemTNT)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      // The is_use flags are cleared before CloseToPlay, while the UseStartItem flags survive for
      // the spend events and the level.
      GameGlobalData.is_use_move_item = false;
      GameGlobalData.is_use_ufo_item = false;
      GameGlobalData.is_use_turtle_item = false;
      this.CloseToPlay();
    }
    else
    {
      if (!Singleton<NetworkManager>.Instance.IsEarnFreeLifeForFirstZeroLife())
      {
        PopupSingleton<InGameFreeLifePopup>.Instance.lifeLocation = 1;
        POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
        POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_FREELIFE_POPUP);
      }
      else
      {
        POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
        POPUP_DEFINE.Add(POPUP_DEFINE.IN_GAME_LIFE_SHOP_POPUP);
      }
      Singleton<FacebookManager>.Instance.SendAppEventFirstZeroLife();
      this.Close2();
    }
  }

  /// <summary>
  /// Close variant that keeps the selections, used in-game and on shop and ad exits. Without a
  /// PopupTween component, isTween is reset so the popup does not stay locked, and no completion
  /// callback runs.
  /// </summary>
  public void Close2()
  {
    if (this.isTween)
      return;
    this.isTween = true;
    this.UnregisterAdEvent();
    PopupTween component = this.GetComponent<PopupTween>();
    if (component != null)
      component.ClosePopup(this.TweenCompClose2);
    else
      this.isTween = false;
  }

  /// <summary>
  /// Drops the in-game blocker only when no popup is queued.
  /// </summary>
  public void TweenCompClose2()
  {
    this.BaseClosePopupCompleted();
    if (!POPUP_DEFINE.IsEmpty())
      return;
    Singleton<GameManager>.Instance.popUpBlocker.SetActive(false);
  }

  /// <summary>
  /// True only after CheckTutorial found a lobby tutorial for the current opening.
  /// </summary>
  public bool IsTutorial
  {
    get
    {
      return this.isTuto;
    }
  }

  /// <summary>
  /// The per-booster tutorial checks also require isTuto, so they are false in-game and before
  /// CheckTutorial runs.
  /// </summary>
  public bool IsMoveTutorial
  {
    get
    {
      return this.isTuto && this.isTutoMove3;
    }
  }

  public bool IsUFOTutorial
  {
    get
    {
      return this.isTuto && this.isTutoUFO;
    }
  }

  public bool IsTurtleTutorial
  {
    get
    {
      return this.isTuto && this.isTutoTurtle;
    }
  }

  private void implInitPopupLobby()
  {
  }

  /// <summary>
  /// Lobby open. A level above GameMaxLevel is clamped, and NowPlayLevel with it: with a maximum of
  /// 300, a request for 301 opens 300. CheckTutorial runs after InitPopup so its free, locked and
  /// buff overrides take precedence.
  /// </summary>
  private void implShowPopupLobby(int level)
  {
    if (level > GameGlobalData.GameMaxLevel)
    {
      GameGlobalData.NowPlayLevel = GameGlobalData.GameMaxLevel;
      level = GameGlobalData.GameMaxLevel;
    }
    this.uiLevelInfo.SetActivePivotHat(false);
    this.uiLevelInfo.StopPlayButtonAnim();
    this.nowLevel = level;
    Singleton<Lobby>.Instance.SetTopUIDepth(0);
    this.ActiveTutorialObject(false);
    POPUP_DEFINE.POPUP_STATE = POPUP_DEFINE.LEVEL_INFO_POPUP;
    Singleton<Lobby>.Instance.PopupBlocker.SetActive(true);
    this.uiLevelInfo.uiBoosterMove3.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterMove3.SetActiveCheck(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveFree(false);
    this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(false);
    this.InitPopup(level);
    this.isTuto = this.CheckTutorial();
  }

  /// <summary>
  /// Shows or hides the tutorial overlay, and grays the remain counts while it is on.
  /// </summary>
  private void ActiveTutorialObject(bool bActive)
  {
    this.uiLevelInfo.SetActiveTutorial(bActive);
    Color color = !bActive ? Color.white : Color.gray;
    this.uiLevelInfo.uiBoosterMove3.SetRemainCountColor(color);
    this.uiLevelInfo.uiBoosterUFO.SetRemainCountColor(color);
    this.uiLevelInfo.uiBoosterTurtle.SetRemainCountColor(color);
  }

  /// <summary>
  /// Resets the lobby UI depth and drops the lobby blocker only when nothing is queued.
  /// </summary>
  private void implTweenCloseLobby()
  {
    Singleton<Lobby>.Instance.SetTopUIDepth(1);
    if (!POPUP_DEFINE.IsEmpty())
      return;
    Singleton<Lobby>.Instance.PopupBlocker.SetActive(false);
  }

  /// <summary>
  /// Finds a location-2 tutorial whose gid equals both game_level and NowPlayLevel; with several
  /// matches the last one wins. The tutorial's item_id picks which booster is made free, brought to
  /// the front and pointed at by the arrow.
  /// </summary>
  private bool CheckTutorial()
  {
    bool hasTutorial = false;
    this.isTutoMove3 = false;
    this.isTutoUFO = false;
    this.isTutoTurtle = false;
    for (int index = 0; index < Singleton<NetworkManager>.Instance.tutorialList.Count; ++index)
    {
      if (Singleton<NetworkManager>.Instance.tutorialList[index].location == 2 && (Singleton<NetworkManager>.Instance.userInfo.game_level == Singleton<NetworkManager>.Instance.tutorialList[index].gid && Singleton<NetworkManager>.Instance.userInfo.game_level == GameGlobalData.NowPlayLevel))
      {
        hasTutorial = true;
        this.currentTuto = Singleton<NetworkManager>.Instance.tutorialList[index];
      }
    }
    if (hasTutorial)
    {
      Singleton<Lobby>.Instance.SetTopUIDepth(1);
      this.ActiveTutorialObject(true);
      if (this.currentTuto.item_id == GameDefine.START_ITEM_ROCKET_IID)
      {
        this.uiLevelInfo.uiBoosterMove3.SetActiveFree(true);
        this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
        this.uiLevelInfo.uiBoosterMove3.Pivot.SetAsLastSibling();
        this.uiLevelInfo.SetArrowAnchor(new Vector2(-170f, 52f));
        this.isTutoMove3 = true;
      }
      if (this.currentTuto.item_id == GameDefine.START_ITEM_UFO_IID)
      {
        this.uiLevelInfo.uiBoosterUFO.SetActiveFree(true);
        this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
        this.uiLevelInfo.uiBoosterUFO.Pivot.SetAsLastSibling();
        this.uiLevelInfo.SetArrowAnchor(new Vector2(156f, 52f));
        this.isTutoUFO = true;
        // Undoes the buff preselection that InitPopup made, since isTuto was still false when it
        // ran.
        if (Singleton<LifeManager>.Instance.isUFOBuff == 1)
        {
          this.uiLevelInfo.uiBoosterUFO.SetActiveCheck(false);
          this.uiLevelInfo.uiBoosterUFO.SetBGColor(Color.white);
          GameGlobalData.UseStartItemUFO = false;
          this.uiLevelInfo.uiBoosterUFO.SetActiveSelectFX(false);
        }
      }
      if (this.currentTuto.item_id == GameDefine.START_ITEM_TNT_IID)
      {
        this.uiLevelInfo.uiBoosterTurtle.SetActiveFree(true);
        this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
        this.uiLevelInfo.uiBoosterTurtle.Pivot.SetAsLastSibling();
        this.uiLevelInfo.SetArrowAnchor(new Vector2(-7f, 52f));
        this.isTutoTurtle = true;
        if (Singleton<LifeManager>.Instance.isTurtleBuff == 1)
        {
          this.uiLevelInfo.uiBoosterTurtle.SetActiveCheck(false);
          this.uiLevelInfo.uiBoosterTurtle.SetBGColor(Color.white);
          GameGlobalData.UseStartItemTNT = false;
          this.uiLevelInfo.uiBoosterTurtle.SetActiveSelectFX(false);
          // Stops the free-turtle effect, if one was started, and hides its effect and icon.
          if (this.coroutineShowFreeTurtleFX != null)
          {
            this.StopCoroutine(this.coroutineShowFreeTurtleFX);
            this.uiLevelInfo.FXTurtleBuff.SetActive(false);
            this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(false);
          }
        }
        // Only in the TNT tutorial are the other unlocked slots forced to look locked, without
        // unlock-level text.
        if (!this.isTutoMove3 && !this.uiLevelInfo.uiBoosterMove3.IsLocked)
        {
          this.uiLevelInfo.uiBoosterMove3.SetActiveIcon(false);
          this.uiLevelInfo.uiBoosterMove3.SetActiveLocked(true);
          this.uiLevelInfo.uiBoosterMove3.SetActiveRemainCount(false);
          this.uiLevelInfo.uiBoosterMove3.SetActiveAddItem(false);
          this.uiLevelInfo.uiBoosterMove3.SetActiveLockedImage(true);
          this.uiLevelInfo.uiBoosterMove3.SetActiveLevelLockText(false);
        }
        if (!this.isTutoUFO && !this.uiLevelInfo.uiBoosterUFO.IsLocked)
        {
          this.uiLevelInfo.uiBoosterUFO.SetActiveIcon(false);
          this.uiLevelInfo.uiBoosterUFO.SetActiveLocked(true);
          this.uiLevelInfo.uiBoosterUFO.SetActiveRemainCount(false);
          this.uiLevelInfo.uiBoosterUFO.SetActiveAddItem(false);
          this.uiLevelInfo.uiBoosterUFO.SetActiveLockedImage(true);
          this.uiLevelInfo.uiBoosterUFO.SetActiveLevelLockText(false);
        }
        if (!this.isTutoTurtle && !this.uiLevelInfo.uiBoosterTurtle.IsLocked)
        {
          this.uiLevelInfo.uiBoosterTurtle.SetActiveIcon(false);
          this.uiLevelInfo.uiBoosterTurtle.SetActiveLocked(true);
          this.uiLevelInfo.uiBoosterTurtle.SetActiveRemainCount(false);
          this.uiLevelInfo.uiBoosterTurtle.SetActiveAddItem(false);
          this.uiLevelInfo.uiBoosterTurtle.SetActiveLockedImage(true);
          this.uiLevelInfo.uiBoosterTurtle.SetActiveLevelLockText(false);
        }
      }
      this.uiLevelInfo.SetTutorialDesc(Singleton<LocaleManager>.Instance.GetStr(this.currentTuto.text_key));
      // Funnel label uses NowPlayLevel + 3, zero-padded to two digits: level 7 gives "10.
      // Tutorial: Level 7-1 Start", and level 5 gives a label starting with "08.".
      if (GameGlobalData.NowPlayLevel == this.currentTuto.gid)
      {
        string Str = GameGlobalData.NowPlayLevel + 3 >= 10 ? (GameGlobalData.NowPlayLevel + 3).ToString() : "0" + (GameGlobalData.NowPlayLevel + 3).ToString();
        Singleton<FacebookManager>.Instance.SendAppEventInitialLaunchFunnel(Str + ". Tutorial: Level " + this.currentTuto.gid.ToString() + "-1 Start", InitialLaunchFunnelParameter.Null);
      }
    }
    return hasTutorial;
  }

  /// <summary>
  /// Lobby start, with the same analytics and life checks as GameStartButton_InGame plus the
  /// first-launch funnel. Without lives it queues the free-life or life-shop popup and uses Close,
  /// which clears the booster selections.
  /// </summary>
  public void GameStartButton_Lobby()
  {
    if (this.isTween)
      return;
    AudioManager.PlayEffect(SoundCommon.BUTTON_CLICK, false);
    if (Singleton<LifeManager>.Instance.life > 0 || Singleton<LifeManager>.Instance.isFreeLife == 1)
    {
      // The event rules here mirror the in-game start method, so a change to them must be made in
      // both places.
      if (GameGlobalData.is_use_move_item && GameGlobalData.UseStartItemRocket)
      {
        if (GameGlobalData.UseStartItemUFO || GameGlobalData.UseStartItemTNT)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      if (GameGlobalData.is_use_ufo_item && GameGlobalData.UseStartItemUFO)
      {
        if (GameGlobalData.UseStartItemRocket || GameGlobalData.UseStartItemTNT)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      if (GameGlobalData.is_use_turtle_item && GameGlobalData.UseStartItemTNT)
      {
        if (GameGlobalData.UseStartItemRocket || GameGlobalData.UseStartItemUFO)
        {
          if (GameGlobalData.is_use_item_buy)
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "YES");
          else
            Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NULL", "NULL", "YES");
        }
        else if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NO", "NULL", "NO");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "NO", "NULL", "NO");
      }
      if (GameGlobalData.is_use_move_item && !GameGlobalData.UseStartItemRocket)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      if (GameGlobalData.is_use_ufo_item && !GameGlobalData.UseStartItemUFO)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      if (GameGlobalData.is_use_turtle_item && !GameGlobalData.UseStartItemTNT)
      {
        if (GameGlobalData.is_use_item_buy)
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "YES", "NULL", "NULL");
        else
          Singleton<FacebookManager>.Instance.SendAppEventStartItem("NULL", "NULL", "NULL", "YES", "NULL", "NULL");
      }
      GameGlobalData.is_use_move_item = false;
      GameGlobalData.is_use_ufo_item = false;
      GameGlobalData.is_use_turtle_item = false;
      // First-launch funnel for levels 5 to 20. The index is level + 5, except level 5, which uses
      // 9, formatted to two digits: level 5 gives "09-1. Level 5 : Play Button Clicked", and level
      // 6 gives "11-1. Level 6 : Play Button Clicked".
      if (Singleton<FacebookManager>.Instance.isFirstAppEvent && 5 <= GameGlobalData.NowPlayLevel && GameGlobalData.NowPlayLevel <= 20)
      {
        int num = GameGlobalData.NowPlayLevel != 5 ? GameGlobalData.NowPlayLevel + 5 : GameGlobalData.NowPlayLevel + 4;
        InitialLaunchFunnelManager.SendAppEvent(string.Format("{0:D2}-1. Level {1} : Play Button Clicked", num, GameGlobalData.NowPlayLevel));
      }
      this.CloseToPlay();
    }
    else
    {
      if (!Singleton<NetworkManager>.Instance.IsEarnFreeLifeForFirstZeroLife())
      {
        POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
        POPUP_DEFINE.Add(PopupList.PopupIndex.FREELIFE);
      }
      else
      {
        POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
        POPUP_DEFINE.Add((int)POPUP.LIFE_SHOP);
      }
      Singleton<FacebookManager>.Instance.SendAppEventFirstZeroLife();
      this.Close();
    }
  }
}
