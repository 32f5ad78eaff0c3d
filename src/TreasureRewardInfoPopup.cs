/*
 * Fills a treasure reward preview from the network reward list and animates it in and out with the
 * PopupTween component, using isTween to drop calls made mid-animation. ShowPopup raises the lobby
 * blocker and runs InitPopup before the panel is switched on, so slots, icons and texts are ready
 * before the tween shows them. showIndex picks which reward group and item sprite are used.
 * StartClose also records the treasure level and queues the treasure play popup, while Close only
 * hides; both finish in TweenCompClose, which resets the popup state.
 */
using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;
using DG.Tweening;

public class TreasureRewardInfoPopup : PopupSingleton<TreasureRewardInfoPopup>
{

	public GameObject Switch;
	public GameObject Main;

	/// <summary>
	/// Objx, ObjImg and ObjText run in parallel: index i in each refers to the same reward slot.
	/// InitPopup uses indices 0 to 4, so each array needs at least five entries when five rewards
	/// are shown.
	/// </summary>
	public GameObject[] Objx;
	public Image[] ObjImg;
	public Text[] ObjText;
	/// <summary>
	/// Only 0 is tested: 0 selects the reward group with gid 5 and ItemImages[0], and any other
	/// value, including the default 2, selects gid 10 and ItemImages[1].
	/// </summary>
	public int showIndex = 2;

	private bool isTween = false;

	public GameObject ItemShowFx1;
	public GameObject ItemShowFx2;
	public Image itemImage1;
	public Image itemImage2;
	/// <summary>
	/// Needs at least two sprites, one for each showIndex branch.
	/// </summary>
	public Sprite[] ItemImages;

	protected TreasureRewardInfoPopup ()
	{
	}

	/// <summary>
	/// Maps a reward type to its icon in ImageManager's TreasureRewardIconImage. Types 1 to 11 and
	/// 13 take element idx-1, so type 4 gives element 3; type 15 takes element 11; any other value,
	/// including 0, returns null.
	/// </summary>
	Sprite getIconImage(int idx){
		Sprite retsult = null;
		if (idx == 1) {
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		} else if(idx == 1){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 2){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 3){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 4){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 5){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 6){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 7){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 8){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 9){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 10){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 11){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 13){
			retsult = ImageManager.Instance.TreasureRewardIconImage [idx-1];
		}else if(idx == 15){
			retsult = ImageManager.Instance.TreasureRewardIconImage [11];
		}
		return retsult;
	}

	/// <summary>
	/// Hides every slot first, so slots left on by an earlier showing stay off when fewer rewards
	/// are found or when no matching group exists.
	/// </summary>
	void InitPopup ()
	{
		for (int i = 0; i < Objx.Length; i++) {
			Objx [i].SetActive (false);
		}

		// cc counts the nonzero reward types, from 0 to 5, and picks the layout. The layouts read
		// reward_1 through reward_cc in order, so they rely on the nonzero entries being packed
		// from reward_1; for example types 3, 7, 0, 0, 0 give cc 2 and fill slots 1 and 3.
		int cc = 0;
		TreasureRewardsInfo info = null;
		if (showIndex == 0) {
			// If no group has gid 5, info stays null and every slot stays hidden.
			info = NetworkManager.Instance.tBoxRewardList.Find ((TreasureRewardsInfo Item) => {
				return Item.gid == 5;
			}
			);

			if (info != null) {
				if (info.reward_1 != 0) {
					cc++;
				}
				if (info.reward_2 != 0) {
					cc++;
				}
				if (info.reward_3 != 0) {
					cc++;
				}
				if (info.reward_4 != 0) {
					cc++;
				}
				if (info.reward_5 != 0) {
					cc++;
				}
				// With one reward only slot 2 is used, placed at (-9.9, -120).
				if (cc == 1) {
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_1);

					// Types 11 and 13 are shown as minutes by dividing the amount by 60, so 300
					// reads "5min"; other types show a count such as "x3".
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [2].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_1_num;
					}

					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9.9f, -120);
				} else if (cc == 2) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-76f, -121);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (54.6f, -121f);
				} else if (cc == 3) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-130f, -119f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9f, -119f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (110f, -119f);
				} else if (cc == 4) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [0].SetActive (true);
					ObjImg [0].sprite = getIconImage (info.reward_4);
					if (info.reward_4 == 11 || info.reward_4 == 13) {
						ObjText [0].text = (info.reward_4_num/60)+"min";
					} else {
						ObjText [0].text = "x" + info.reward_4_num;
					}

					Objx [0].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -77f);
					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -77f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -167f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -167f);
				} else if (cc == 5) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [0].SetActive (true);
					ObjImg [0].sprite = getIconImage (info.reward_4);
					if (info.reward_4 == 11 || info.reward_4 == 13) {
						ObjText [0].text = (info.reward_4_num/60)+"min";
					} else {
						ObjText [0].text = "x" + info.reward_4_num;
					}

					Objx [4].SetActive (true);
					ObjImg [4].sprite = getIconImage (info.reward_5);
					if (info.reward_5 == 11 || info.reward_5 == 13) {
						ObjText [4].text = (info.reward_5_num/60)+"min";
					} else {
						ObjText [4].text = "x" + info.reward_5_num;
					}

					Objx [0].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-112f, -77f);
					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9f, -77f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (92f, -77f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -167f);
					Objx [4].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -167f);
				}
			}

		} else {
			// Same lookup for gid 10. The counting and the five layouts below repeat the gid 5
			// branch slot for slot, so a layout change has to be made in both branches.
			info = NetworkManager.Instance.tBoxRewardList.Find ((TreasureRewardsInfo Item) => {
				return Item.gid == 10;
			}
			);

			if (info != null) {
				if (info.reward_1 != 0) {
					cc++;
				}
				if (info.reward_2 != 0) {
					cc++;
				}
				if (info.reward_3 != 0) {
					cc++;
				}
				if (info.reward_4 != 0) {
					cc++;
				}
				if (info.reward_5 != 0) {
					cc++;
				}
				Debug.Log ("cc : " + cc);
				if (cc == 1) {
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [2].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_1_num;
					}

					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9.9f, -120);
				} else if (cc == 2) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-76f, -121);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (54.6f, -121f);
				} else if (cc == 3) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-130f, -119f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9f, -119f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (110f, -119f);
				} else if (cc == 4) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [0].SetActive (true);
					ObjImg [0].sprite = getIconImage (info.reward_4);
					if (info.reward_4 == 11 || info.reward_4 == 13) {
						ObjText [0].text = (info.reward_4_num/60)+"min";
					} else {
						ObjText [0].text = "x" + info.reward_4_num;
					}

					Objx [0].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -77f);
					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -77f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -167f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -167f);
				} else if (cc == 5) {
					Objx [1].SetActive (true);
					ObjImg [1].sprite = getIconImage (info.reward_1);
					if (info.reward_1 == 11 || info.reward_1 == 13) {
						ObjText [1].text = (info.reward_1_num/60)+"min";
					} else {
						ObjText [1].text = "x" + info.reward_1_num;
					}
					Objx [2].SetActive (true);
					ObjImg [2].sprite = getIconImage (info.reward_3);
					if (info.reward_3 == 11 || info.reward_3 == 13) {
						ObjText [2].text = (info.reward_3_num/60)+"min";
					} else {
						ObjText [2].text = "x" + info.reward_3_num;
					}
					Objx [3].SetActive (true);
					ObjImg [3].sprite = getIconImage (info.reward_2);
					if (info.reward_2 == 11 || info.reward_2 == 13) {
						ObjText [3].text = (info.reward_2_num/60)+"min";
					} else {
						ObjText [3].text = "x" + info.reward_2_num;
					}

					Objx [0].SetActive (true);
					ObjImg [0].sprite = getIconImage (info.reward_4);
					if (info.reward_4 == 11 || info.reward_4 == 13) {
						ObjText [0].text = (info.reward_4_num/60) + "min";
					} else {
						ObjText [0].text = "x" + info.reward_4_num;
					}

					Objx [4].SetActive (true);
					ObjImg [4].sprite = getIconImage (info.reward_5);
					if (info.reward_5 == 11 || info.reward_5 == 13) {
						ObjText [4].text = (info.reward_5_num/60)+"min";
					} else {
						ObjText [4].text = "x" + info.reward_5_num;
					}

					Objx [0].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-112f, -77f);
					Objx [1].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-9f, -77f);
					Objx [2].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (92f, -77f);
					Objx [3].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (-60f, -167f);
					Objx [4].GetComponent<RectTransform> ().anchoredPosition = new Vector2 (44f, -167f);
				}
			}
		}

		// Both item images get the same sprite, chosen by the same showIndex test as the reward
		// group above.
		if (showIndex == 0) {
			itemImage1.sprite = ItemImages [0];
			itemImage2.sprite = ItemImages [0];
		} else {
			itemImage1.sprite = ItemImages [1];
			itemImage2.sprite = ItemImages [1];
		}

		// Only ItemShowFx2 is switched on here; ItemShowFx1 keeps whatever state it already had.
		ItemShowFx2.SetActive (true);
	}

	public void ShowPopup ()
	{
		// Ignored while an open or close tween runs, so a repeat tap cannot start a second tween
		// or rebuild the slots mid-animation.
		if (isTween)
			return;
	
		Lobby.Instance.PopupBlocker.SetActive (true);

		InitPopup ();

		isTween = true;
		Switch.SetActive (true);
		// TweenCompClose resets this state to NONE.
		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.TREASURE_REWARD;

		// TweenComp clears isTween when the opening tween ends, which re-enables Close and
		// StartClose.
		GetComponent<PopupTween> ().ShowPopup (TweenComp);
	}

	public void TweenComp ()
	{
		isTween = false;
	}

	/// <summary>
	/// Close path that leads into treasure play. It copies the user's game_level_tbox into
	/// NowPlayTreasureLevel and queues PLAY_TREASURPOPUP before the tween starts, so the entry is
	/// already in POPUP_DEFINE when TweenCompClose checks IsEmpty.
	/// </summary>
	public void StartClose(){
		if (isTween)
			return;

		GameGlobalData.NowPlayTreasureLevel = NetworkManager.Instance.userInfo.game_level_tbox;
		POPUP_DEFINE.Add ((int)POPUP_NUMBER.PLAY_TREASURPOPUP);

		isTween = true;
		GetComponent<PopupTween> ().ClosePopup (TweenCompClose);
	}

	/// <summary>
	/// Plain close: nothing is queued, so the blocker drops after the tween if POPUP_DEFINE is
	/// empty.
	/// </summary>
	public void Close ()
	{
		if (isTween)
			return;
		
		isTween = true;
		GetComponent<PopupTween> ().ClosePopup (TweenCompClose);
	}

	/// <summary>
	/// Shared completion for both close paths: it clears isTween, hides the panel and resets
	/// POPUP_STATE, and it lowers the blocker only when POPUP_DEFINE is empty.
	/// </summary>
	public void TweenCompClose ()
	{
		isTween = false;
		Switch.SetActive (false);

		POPUP_DEFINE.POPUP_STATE = (int)POPUP_NUMBER.NONE;
		if (POPUP_DEFINE.IsEmpty ())
			Lobby.Instance.PopupBlocker.SetActive (false);
	}
}
