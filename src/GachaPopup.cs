/*
 * Drives the gacha popup: it shows the machine page, sends a free or paid pull request through
 * NetworkManager, plays the capsule-opening result and then offers buttons to pull again.
 * ShowPopup opens the popup and InitPopup builds the main page from server options. A successful
 * request calls InitPopup again and then InitRewardPage, which applies buff rewards and lays out
 * one capsule for a free pull or three for a paid pull. Each capsule tap runs an opening
 * coroutine, and the last tap shows the result page through InitResultReward and SetButton. The
 * shared isTween flag blocks input while the popup is tweening, a request is pending or the
 * capsule animation is running.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GachaPopup : PopupSingleton<GachaPopup>
{
#region Enum
	/// <summary>
	/// Chooses which sprite pair in ImageManager's GachaBallUpImage/GachaBallDownImage arrays a
	/// capsule uses, so the numeric values must match those array indices.
	/// </summary>
	public enum BallImageType
	{
		ITEM = 0,
		CARD_B_A,
		CARD_S
	}
#endregion

#region Public
	/// <summary>
	/// Root object of the whole popup; Update only runs the countdown while it is active, and
	/// TweenCompClose deactivates it.
	/// </summary>
	public GameObject Switch;
	public GameObject Main;
	public GameObject InfoObject;

	public GameObject RewradObject;
	/// <summary>
	/// Input lock. It is set when a tween starts, a pull request is sent or the info panel opens.
	/// It is cleared by TweenComp, TweenCompClose, FailGacha, InitResultReward or CloseInfo, and
	/// most click handlers return early while it is true.
	/// </summary>
	public bool isTween = false;

	/// <summary>
	/// Preview icons on the main page: InitPopup fills at most three free-machine slots and six
	/// coin-machine slots, so the inspector arrays need at least that many entries.
	/// </summary>
	public Image[] freeItemImage;
	public Image[] coinItemImage;
	public Text CoinText;

	public GameObject FreeButtonObject;
	public GameObject FreeTimeObject;
	
	/// <summary>
	/// Only one of the coin, free and sale buttons on the main page is left active by InitPopup;
	/// OnClickCoinButton checks whether the free one is showing to decide on a zero-cost request.
	/// </summary>
	public GameObject MainCoinButtonObject;
	public GameObject MainFreeButtonObject;
	public GameObject MainCoustumeButtonObject;
	public GameObject MainSaleButtonObject;
	public Text MainoriginCoinText;
	public Text MainSalecoinText;
	public Text MainsaleRateText;

	public Text FreeTimeText;

	public GameObject BlueRewardAniObject;
	public GameObject GoldRewardAniObject;

	[Header("가챠 결과 UI")]
	public GameObject RewardResultObject;

	public GameObject goBtnJotceCloset;
	public GameObject goBtnPlay;
	public GameObject goBtnPremium;

	public GameObject OneRewardObject;	// 1개 동그라미
	public GameObject ThreeRewardObject;	// 3개 동그라미

	public Image NormalOpenAniBallUpImage;
	public Image NormalOpenAniBallDownImage;

	public Image[] GoldOpenAniBallUpImage;
	public Image[] GoldOpenAniBallDownImage;
	
	public Image NormalIdleBallUpImage;
	public Image NormalIdleBallDownImage;

	public Image[] GoldIdleBallUpImage;
	public Image[] GoldIdleBallDownImage;

	public GameObject NormalIdleBallObject;
	public GameObject[] GoldIdleBallObject;

	public GameObject TouchTextObject;
	public GameObject[] CostumeButtonFX;
	/// <summary>
	/// Mirrors whether CostumeButtonFX is lit; InitPopup reads it, and ShowPopup resets it to
	/// false.
	/// </summary>
	private bool isShowCostumeButtonFX = false;

	/// <summary>
	/// Set when the lobby requested the gacha tutorial; after the open tween it shows the info
	/// panel, and CloseInfo then shows TutorialObject.
	/// </summary>
	private bool isTutorial = false;
	public bool isTutorialCostume = false;
	public GameObject TutorialObject;

	/// <summary>
	/// Also set from the lobby tutorial flag, but kept after the free pull so InitResultReward can
	/// show the costume button and TutorialObject_1 on the result page.
	/// </summary>
	public bool isGachaTutorial = false;
	public GameObject TutorialObject_1;
	public GameObject TutorialObject_2;

	public GameObject TutorialCostumeObject;

	public GameObject ResultCostumeButtonObject;
	/// <summary>
	/// True only while a result from InitFreePremiumGachaPage is on screen; it hides the replay
	/// buttons and makes CloseRewardObject close the whole popup.
	/// </summary>
	private bool isFreePremiumGacha = false;


	/// <summary>
	/// Starting price only; InitPopup and SetButton overwrite it with the server option, the sale
	/// price or the fallback values 59 and 30 before any button checks it.
	/// </summary>
	private int coinPrice = 42;
#endregion

#region Private
	private int originCoin;
	/// <summary>
	/// Coin balance after a paid pull; SuccessCoinGacha compares it with originCoin to report how
	/// much the pull cost.
	/// </summary>
	private int afterCoint;
	/// <summary>
	/// Set only by the main-page coin button, so SuccessCoinGacha sends the "2-3. Coin Gacha" event
	/// once for those pulls and not for pulls started from the result page.
	/// </summary>
	private bool isSendAppevent = false;

	/// <summary>
	/// Opened-capsule effects for the three paid slots, kept so InitRewardPage can return them to
	/// the pool before the next pull.
	/// </summary>
	private Transform[] goldTr = new Transform[3];
	/// <summary>
	/// Anchored positions of the three opened capsules by slot: slot 0 at (0, 182), slot 1 at
	/// (-145, -128) and slot 2 at (145, -128).
	/// </summary>
	private int[] goldIdlePosX = new int[] 	{0, -145, 145};
	private int[] goldIdlePosY = new int[] 	{182, -128, -128};
	/// <summary>
	/// Background effects taken from the "PoolManager_Stage" pool by SpawnBackgroundIdleFX;
	/// InitRewardPage reparents them to the pool and despawns them all before each new result.
	/// </summary>
	private List<Transform> listBackgroundIdle = new List<Transform>();

	//성배 이미지 NODE
	private List<int> ballImageIdxList;

	// 중복 카드 방지
	private bool isDuplicate = false;
	/// <summary>
	/// Reset at the start of each reward page together with dupleCardIndex.
	/// </summary>
	private int nextCardCount = 0;
	private int dupleCardIndex = 0;

	// 코스튬 가챠 columm
	private bool isClickCapsule1 = false;
	private bool isClickCapsule2 = false;
	private bool isClickCapsule3 = false;
	/// <summary>
	/// Number of capsules tapped on the current result: the single capsule opens the result at 1,
	/// the three-capsule layout only at 3.
	/// </summary>
	private int clickCapsuleCount = 0;

	/// <summary>
	/// Pooled effect for the single opened capsule, despawned by InitRewardPage before the next
	/// free pull.
	/// </summary>
	private Transform normalTr = null;

	public GameObject saleCoinObject;
	public Text originCoinText;
	public Text coinText;
	public Text saleRateText;

	public Text ExplaneCoinText;
	public GameObject FreeResultButtonObject;
	public GameObject NormalResultButtonObject;
	
#endregion

#region Public Function
	protected GachaPopup()
	{

	}

	//첫번째뜨는화면 초기화후 보여줌
	public void ShowPopup()
	{
		// Ignored while a tween is running, so a second open request cannot restart the animation
		// halfway.
		if (isTween == true)
		{
			return;			
		}

		// The third argument, left at its default or passed as false, tells the analytics call
		// whether the free pull is currently available (remaining time at or below zero).
		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("0. Popup Opened", 1);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("0. Popup Opened", 1, false);
		}

		// Clears the per-session flags and rebuilds the main page before the tween starts, so the
		// popup never appears with the previous session's result or sale state.
		GameUtils.ShowPopupBlocker(true);	
		MainCoustumeButtonObject.SetActive(false);
		isShowCostumeButtonFX = false;

		// 결과화면
		isFreePremiumGacha = false;

		InitPopup();
		isTween = true;
		
		POPUP_DEFINE.POPUP_STATE = 71;
		Lobby.Instance.SetTopUIDepth(6);
		Switch.SetActive(true);
		// TweenComp runs when the open tween ends; isTween stays true until then.
		GetComponent<PopupTween>().ShowPopup(TweenComp);

		isTutorial = false;
		isGachaTutorial = false;

		isTutorialCostume = false;
		TutorialCostumeObject.SetActive(false);

		// Consumes the lobby's one-shot tutorial request so it only triggers once, and marks both
		// tutorial flags for this session.
		if (Lobby.Instance.IsActiveGachaTutorial == true)
		{
			Lobby.Instance.SetActiveGachaTutorial(false);
			isTutorial = true;
			isGachaTutorial = true;
		}

		TutorialObject.SetActive(false);
		TutorialObject_1.SetActive(false);
		TutorialObject_2.SetActive(false);

		GameGlobalData.isShowCostumeTutorial = false;
	}

	/// <summary>
	/// Callback of the open tween: releases the input lock and, during the tutorial, opens the info
	/// panel, which takes the lock again until CloseInfo.
	/// </summary>
	public void TweenComp()
	{
		isTween = false;
		
		if (isTutorial == true)
		{
			ShowInfoAnimation();
		}
	}

	/// <summary>
	/// Starts the close tween; TweenCompClose does the teardown. Callers that need to close while
	/// isTween is set must clear it first, as FailGacha does.
	/// </summary>
	public void Close()
	{
		if (isTween == true)
		{
			return;
		}

		isTween = true;
		GetComponent<PopupTween>().ClosePopup(TweenCompClose);
	}

	/// <summary>
	/// Hides the popup, resets POPUP_STATE and the top UI depth, and removes the input blocker only
	/// when POPUP_DEFINE has no other popup waiting.
	/// </summary>
	public void TweenCompClose()
	{
		isTween = false;
		
		Switch.SetActive(false);
		POPUP_DEFINE.POPUP_STATE = 0;		
		Lobby.Instance.SetTopUIDepth(1);

		// Other popups may have been queued just before closing (error, shop, costume), so the
		// blocker stays up for them.
		if (POPUP_DEFINE.IsEmpty() == true)
		{
			GameUtils.ShowPopupBlocker(false);
		}
	}
#endregion

#region Free Gacha
	/// <summary>
	/// Sends the free pull request; isTween stays true until the result page is ready or FailGacha
	/// runs.
	/// </summary>
	public void OnClickFreeButton()
	{
		if (isTween == true)
		{
			return;
		}

		isTween = true;
		Singleton<NetworkManager>.Instance.SetGachaStatus(GachaType.FREE_GACHA, 0,SuccessFreeGacha, FailGacha);
		Lobby.Instance.SetTopUIDepth(1);

		TutorialObject.SetActive(false);
		isTutorial = false;
	}
	
	/// <summary>
	/// Success path of the free pull: records the count locally, reports the rewards, rebuilds the
	/// main page underneath, then shows the single-capsule result (InitRewardPage(0)).
	/// </summary>
	private void SuccessFreeGacha()
	{
		Singleton<LocalDataManager>.Instance.SetFreeGachaCount();
		Singleton<FacebookManager>.Instance.SendAppEventGachaRewardFree(Singleton<NetworkManager>.Instance.myGachaRewardList);

		InitPopup();
		RewradObject.SetActive(true);
		InitRewardPage(0);

		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-2. Free Gacha", 0);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-2. Free Gacha", 0, false);
		}
	}

	/// <summary>
	/// Shared failure path for all pull requests.
	/// </summary>
	private void FailGacha()
	{
		// Close returns early while isTween is set, so the lock must be cleared first or the popup
		// would stay open behind the error.
		isTween = false;
		Singleton<NetworkManager>.Instance.ShowLoadingAnimation(false, false);
		Close();
		// Queues 71, the same value ShowPopup writes into POPUP_STATE, before the network error
		// popup, so both are waiting in POPUP_DEFINE after the close.
		POPUP_DEFINE.Add(71);
		POPUP_DEFINE.Add(POPUP_DEFINE.NET_ERROR_POPUP);
	}
#endregion

#region Coin Gacha
	/// <summary>
	/// Main-page paid button. It has three outcomes: a priced pull, a redirect to the coin shop
	/// when coins are short, or a zero-price pull when the free-after-N-pulls button is showing.
	/// </summary>
	public void OnClickCoinButton()
	{
		if (isTween == true)
		{
			return;
		}

		Lobby.Instance.SetTopUIDepth(1);

		// MainFreeButtonObject is active when InitPopup found paidGachaCount to be a nonzero
		// multiple of coin_gacha_free_available; in that case a PAY_GACHA with price 0 is sent and
		// no coin check is made.
		if (MainFreeButtonObject.activeSelf == false)
		{
			// coinPrice here is the value set by the last InitPopup: the normal price, or the sale
			// price when salePayGacha is 1.
			if (Singleton<NetworkManager>.Instance.userInfo.coin >= this.coinPrice)
			{
				originCoin = Singleton<NetworkManager>.Instance.userInfo.coin;

				isTween = true;
				Singleton<NetworkManager>.Instance.SetGachaStatus(GachaType.PAY_GACHA, this.coinPrice,SuccessCoinGacha, FailGacha);
			}
			else
			{
				// Not enough coins: closes the popup and queues 71 and then the coin shop popup,
				// with CoinShopLocation set to 6 for the shop to read.
				Close();
				GameGlobalData.CoinShopLocation = 6;
				POPUP_DEFINE.Add(71);
				POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);
			}
		}
		else
		{
			isTween = true;

			originCoin = Singleton<NetworkManager>.Instance.userInfo.coin;
			Singleton<NetworkManager>.Instance.SetGachaStatus(GachaType.PAY_GACHA, 0,SuccessCoinGacha, FailGacha);
		}

		// Set even when the shop redirect was taken; it is only read and cleared by
		// SuccessCoinGacha.
		isSendAppevent = true;
	}

	/// <summary>
	/// Success path for every paid pull, whether from the main page, the result page or a
	/// zero-price pull; it ends by showing the three-capsule result (InitRewardPage(1)).
	/// </summary>
	private void SuccessCoinGacha()
	{
		Singleton<LocalDataManager>.Instance.SetGachaCount();

		afterCoint = Singleton<NetworkManager>.Instance.userInfo.coin;
		// A difference of zero means the pull cost nothing (the free-after-N pull), so the reward
		// event is labelled as the free reward popup; otherwise the spent amount is reported, e.g.
		// 120 before and 61 after reports 59.
		if (originCoin - afterCoint == 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaReward(originCoin - afterCoint, "Free Gacha  Reward Popup", Singleton<NetworkManager>.Instance.myGachaRewardList);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaReward(originCoin - afterCoint, "Gacha Popup", Singleton<NetworkManager>.Instance.myGachaRewardList);
		}

		if (isSendAppevent == true)
		{
			isSendAppevent = false;
			if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
			{
				Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-3. Coin Gacha", 0);
			}
			else
			{
				Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-3. Coin Gacha", 0, false);
			}
		}		

		// The sale price applies to one pull only: the flag is cleared before InitPopup so the
		// rebuilt main page shows the normal price again.
		if (Singleton<NetworkManager>.Instance.salePayGacha == 1)
		{
			Singleton<NetworkManager>.Instance.salePayGacha = 0;
		}
		

		InitPopup();
		RewradObject.SetActive(true);
		InitRewardPage(1);
	}
#endregion

	/// <summary>
	/// Close button: logs the close with the current free-pull availability, then runs the normal
	/// close tween.
	/// </summary>
	public void OnClickClosetButton()
	{
		if (isTween == true)
		{
			return;
		}

		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-1. Close Button", 0);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("2-1. Close Button", 0, false);
		}

		Close();
	}
	
#region Info Popup
	/// <summary>
	/// Opening the info panel sets isTween, so other buttons stay blocked until CloseInfo.
	/// </summary>
	public void OnClickInfoButton()
	{
		ShowInfoAnimation();		

		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("1-3. Tutorial Popup", 0);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("1-3. Tutorial Popup", 0, false);
		}
	}

	public void OnClickCostumeButton()
	{

	}
	
	/// <summary>
	/// Rebuilds the main page from NetworkManager state. It picks the coin, free or sale button,
	/// sets the free-pull timer state, fills the preview icons and sets coinPrice. It is called on
	/// open, after each pull, when the free timer expires and when a sale result is closed.
	/// </summary>
	private void InitPopup()
	{
		InfoObject.SetActive(false);
		RewradObject.SetActive(false);

		MainCoinButtonObject.SetActive(false);
		MainFreeButtonObject.SetActive(false);
		MainSaleButtonObject.SetActive(false);

		// The costume button effects follow isShowCostumeButtonFX, which ShowPopup resets to
		// false.
		if(isShowCostumeButtonFX == false)
		{
			CostumeButtonFX[0].SetActive(false);
			CostumeButtonFX[1].SetActive(false);
		}
		else
		{
			CostumeButtonFX[0].SetActive(true);
			CostumeButtonFX[1].SetActive(true);
		}
		

		// Every coin_gacha_free_available-th paid pull is offered free, 5 if the option is absent:
		// with 5, counts 5, 10, 15 show the free button and 7 shows the coin button. A count of 0
		// always shows the coin button.
		if (Singleton<NetworkManager>.Instance.paidGachaCount > 0)
		{
			int calc = 0;
			if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_free_available") == true)
			{
				calc = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_free_available"]);
			}
			else
			{
				calc = 5;
			}

			if (Singleton<NetworkManager>.Instance.paidGachaCount % calc == 0)
			{				
				MainFreeButtonObject.SetActive(true);
			}
			else
			{
				MainCoinButtonObject.SetActive(true);
			}
		}
		else
		{
			MainCoinButtonObject.SetActive(true);
		}

		// While the free pull is waiting (remaining time above zero) the countdown object is shown
		// and the main buttons' Animators run; when it is available the free button is shown and
		// those Animators are stopped.
		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			FreeButtonObject.SetActive(true);
			FreeTimeObject.SetActive(false);

			MainCoinButtonObject.GetComponent<Animator>().enabled = false;
			MainSaleButtonObject.GetComponent<Animator>().enabled = false;
			MainFreeButtonObject.GetComponent<Animator>().enabled = false;
		}
		else
		{
			FreeButtonObject.SetActive(false);
			FreeTimeObject.SetActive(true);

			MainCoinButtonObject.GetComponent<Animator>().enabled = true;
			MainSaleButtonObject.GetComponent<Animator>().enabled = true;
			MainFreeButtonObject.GetComponent<Animator>().enabled = true;
		}

		// Walks the server's reward table and copies icons of entries with tag 1 into the
		// previews, machine_type 1 into the free row and machine_type 2 into the coin row,
		// skipping matches once a row is full.
		int freeIdx = 0;
		int coinIdx = 0;
		for (int loop = 0; loop < Singleton<NetworkManager>.Instance.gachaRewardItemList.result.Count; loop++)
		{
			if (Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].machine_type == 1 && Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].tag == 1)
			{
				if (freeIdx > 2)
				{
					continue;
				}
				freeItemImage[freeIdx].sprite = Singleton<ImageManager>.Instance.GetIconImage(Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].reward_1);
				freeIdx++;
			}
			else if (Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].machine_type == 2 && Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].tag == 1)
			{	
				if (coinIdx > 5)
				{
					continue;
				}
				coinItemImage[coinIdx].sprite = Singleton<ImageManager>.Instance.GetIconImage(Singleton<NetworkManager>.Instance.gachaRewardItemList.result[loop].reward_1);
				coinIdx++;
			}
		}
		// Default price: the coin_gacha_price option parsed as an int, or 59 when the option is
		// missing.
		if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
		{
			CoinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
			this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"]);
		}
		else
		{
			CoinText.text = "59";
			this.coinPrice = 59;
		}		

		// 할인중일때
		// coin_gacha_price - 원래 할인전 코인값(이쪽을 그래쓰 표시)
		// from_free_to_coin_rate - 할인 비율
		// from_free_to_coin_price - 할인된 가격
		if (Singleton<NetworkManager>.Instance.salePayGacha == 1)
		{
			// During a sale only the sale button is shown and coinPrice becomes the discounted
			// price, 30 by default, while the original price text still shows coin_gacha_price.
			// For example, options of 50 and 30 show "50% off!" and charge 30.
			MainCoinButtonObject.SetActive(false);
			MainFreeButtonObject.SetActive(false);
			MainSaleButtonObject.SetActive(true);

			if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("from_free_to_coin_rate") == true)
			{
				MainsaleRateText.text = Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_rate"] + "% off!";
			}
			else
			{
				MainsaleRateText.text = "50% off!";
			}

			if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("from_free_to_coin_price") == true)
			{
				MainSalecoinText.text = Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_price"];
				this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_price"]);
			}
			else
			{
				MainSalecoinText.text = "30";
				this.coinPrice = 30;
			}

			if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
			{
				MainoriginCoinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
			}
			else
			{
				MainoriginCoinText.text = "59";
			}
		}		
	}

	/// <summary>
	/// Prepares the result page for the rewards in myGachaRewardList. idx 0 uses the single blue
	/// capsule, any other value the three gold capsules. It first resets every tap flag and returns
	/// pooled effects, so it must run once per pull before any capsule tap.
	/// </summary>
	private void InitRewardPage(int idx)
	{
		BlueRewardAniObject.SetActive(false);
		GoldRewardAniObject.SetActive(false);
		RewardResultObject.SetActive(false);
		ThreeRewardObject.SetActive(false);
		OneRewardObject.SetActive(false);
		TouchTextObject.SetActive(false);

		ResultCostumeButtonObject.SetActive(false);

		isClickCapsule1 = false;
		isClickCapsule2 = false;
		isClickCapsule3 = false;

		clickCapsuleCount = 0;
		isDuplicate = false;
		nextCardCount = 0;

		// Each pooled effect is moved back under the pool's transform before Despawn so it is no
		// longer a child of this popup's hierarchy.
		for (int loop = 0; loop < listBackgroundIdle.Count; ++loop)
		{
			listBackgroundIdle[loop].SetParent(PathologicalGames.PoolManager.Pools["PoolManager_Stage"].transform);
			PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Despawn(listBackgroundIdle[loop]);
		}

		listBackgroundIdle.Clear();

		// 성배 분류 초기화
		if (ballImageIdxList == null)
		{
			// The list is created lazily on the first reward page and reused afterwards; its index
			// i always matches reward i in myGachaRewardList.
			ballImageIdxList = new List<int>();
		}
		else
		{
			ballImageIdxList.Clear();
		}

		// 성배 배치
		if (Singleton<NetworkManager>.Instance.myGachaRewardList != null && 
			Singleton<NetworkManager>.Instance.myGachaRewardList.Count > 0)
		{
			// Buff rewards are applied to LifeManager here, as the page is built, not when the
			// capsule is opened. Each adds reward_num to the matching timer; if the buff is not
			// active its tick is initialised and the flag set to 1 first.
			int rewardId = 0;
			List<int> tempCardList = new List<int>();
			dupleCardIndex = 0;
			nextCardCount = 0;

			for (int loop = 0; loop < Singleton<NetworkManager>.Instance.myGachaRewardList.Count; loop++)
			{
				rewardId = Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_id;

				// Life
				if (rewardId == 10 || rewardId == 11 || rewardId == 12)
				{
					// Example: an active free-life buff with freeFeedTime 600 and reward_num 1800
					// leaves freeFeedTime at 2400 with no tick reset.
					if (Singleton<LifeManager>.Instance.isFreeLife == 1)
					{
						Singleton<LifeManager>.Instance.freeFeedTime = Singleton<LifeManager>.Instance.freeFeedTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}
					else
					{
						Singleton<LifeManager>.Instance.InitLifeTick();
						Singleton<LifeManager>.Instance.isFreeLife = 1;
						Singleton<LifeManager>.Instance.freeFeedTime = Singleton<LifeManager>.Instance.freeFeedTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}

					// The highest id of each buff group (12, 20, 21) gets the CARD_S capsule;
					// every other reward, including OneMove and cards, gets ITEM, so CARD_B_A is
					// never chosen here.
					if (rewardId == 12)
					{
						ballImageIdxList.Add((int)BallImageType.CARD_S);
					}
					else
					{
						ballImageIdxList.Add((int)BallImageType.ITEM);
					}
				}
				// Turtle
				else if (rewardId == 16 || rewardId == 18 || rewardId == 20)
				{					
					if (Singleton<LifeManager>.Instance.isTurtleBuff == 1)
					{
						Singleton<LifeManager>.Instance.TurtleBuffTime = Singleton<LifeManager>.Instance.TurtleBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}
					else
					{
						Singleton<LifeManager>.Instance.InitTurtleTick();
						Singleton<LifeManager>.Instance.isTurtleBuff = 1;
						Singleton<LifeManager>.Instance.TurtleBuffTime = Singleton<LifeManager>.Instance.TurtleBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}

					if (rewardId == 20)
					{
						ballImageIdxList.Add((int)BallImageType.CARD_S);
					}
					else
					{
						ballImageIdxList.Add((int)BallImageType.ITEM);
					}
				}
				// UFO
				else if (rewardId == 17 || rewardId == 19 || rewardId == 21)
				{
					if (Singleton<LifeManager>.Instance.isUFOBuff == 1)
					{
						Singleton<LifeManager>.Instance.UFOBuffTime = Singleton<LifeManager>.Instance.UFOBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}
					else
					{
						Singleton<LifeManager>.Instance.InitUFOTick();
						Singleton<LifeManager>.Instance.isUFOBuff = 1;
						Singleton<LifeManager>.Instance.UFOBuffTime = Singleton<LifeManager>.Instance.UFOBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}

					if (rewardId == 21)
					{
						ballImageIdxList.Add((int)BallImageType.CARD_S);
					}
					else
					{
						ballImageIdxList.Add((int)BallImageType.ITEM);
					}
				}
				// OneMove
				else if (rewardId == 9 || rewardId == 22)
				{
					if (Singleton<LifeManager>.Instance.isOneMoveBuff == 1)
					{
						Singleton<LifeManager>.Instance.OneMoveBuffTime = Singleton<LifeManager>.Instance.OneMoveBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}
					else
					{
						Singleton<LifeManager>.Instance.InitOneMoveTick();
						Singleton<LifeManager>.Instance.isOneMoveBuff = 1;
						Singleton<LifeManager>.Instance.OneMoveBuffTime = Singleton<LifeManager>.Instance.OneMoveBuffTime + Singleton<NetworkManager>.Instance.myGachaRewardList[loop].reward_num;
					}

					ballImageIdxList.Add((int)BallImageType.ITEM);
				}
				// Nomarl Card
				else
				{
					ballImageIdxList.Add((int)BallImageType.ITEM);
				}				
			}
		}

		// 뽑기 배치 (노말)
		if (idx == 0)
		{
			//노말성배 이미지
			if (ballImageIdxList.Count == 1)
			{
				// Sprites are only replaced when exactly one reward came back; any other count
				// keeps the sprites from the previous pull. The first child under each idle half
				// is shown only for CARD_S.
				NormalOpenAniBallDownImage.sprite = Singleton<ImageManager>.Instance.GachaBallDownImage[ballImageIdxList[0]];
				NormalOpenAniBallUpImage.sprite = Singleton<ImageManager>.Instance.GachaBallUpImage[ballImageIdxList[0]];

				NormalIdleBallDownImage.sprite = Singleton<ImageManager>.Instance.GachaBallDownImage[ballImageIdxList[0]];
				NormalIdleBallUpImage.sprite = Singleton<ImageManager>.Instance.GachaBallUpImage[ballImageIdxList[0]];

				if (ballImageIdxList[0] == (int)BallImageType.CARD_S)
				{
					if (NormalIdleBallDownImage.transform.childCount > 0)
						NormalIdleBallDownImage.transform.GetChild(0).gameObject.SetActive(true);

					if (NormalIdleBallUpImage.transform.childCount > 0)
						NormalIdleBallUpImage.transform.GetChild(0).gameObject.SetActive(true);
				}
				else
				{
					if (NormalIdleBallDownImage.transform.childCount > 0)
						NormalIdleBallDownImage.transform.GetChild(0).gameObject.SetActive(false);
					
					if (NormalIdleBallUpImage.transform.childCount > 0)
						NormalIdleBallUpImage.transform.GetChild(0).gameObject.SetActive(false);
				}
			}

			AudioManager.PlayEffect(SoundCommon.GACHA_MACHINE, false);
			BlueRewardAniObject.SetActive(true);
			NormalIdleBallObject.SetActive(true);

			// Returns the previous single opened-capsule effect to the pool so it does not stay
			// visible on the new page.
			if (normalTr != null && PathologicalGames.PoolManager.Pools["PoolManager_Stage"].IsSpawned(normalTr))
			{
				PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Despawn(normalTr);
				normalTr = null;
			}

			// Started by name; after 3.5 seconds the machine animation is hidden and the tappable
			// capsule appears.
			StartCoroutine("ShowNormalBallIdle");
		}
		// 뽑기 배치 (3개짜리)
		else
		{
			// The three-capsule layout is filled only when exactly three rewards came back; each
			// slot's idle ball is re-enabled and its previous open effect despawned.
			AudioManager.PlayEffect(SoundCommon.GACHA_MACHINE, false);
			if (ballImageIdxList.Count == 3)
			{
				for (int loop = 0; loop < ballImageIdxList.Count; loop++)
				{
					GoldOpenAniBallDownImage[loop].sprite = Singleton<ImageManager>.Instance.GachaBallDownImage[ballImageIdxList[loop]];
					GoldOpenAniBallUpImage[loop].sprite = Singleton<ImageManager>.Instance.GachaBallUpImage[ballImageIdxList[loop]];

					GoldIdleBallDownImage[loop].sprite = Singleton<ImageManager>.Instance.GachaBallDownImage[ballImageIdxList[loop]];
					GoldIdleBallUpImage[loop].sprite = Singleton<ImageManager>.Instance.GachaBallUpImage[ballImageIdxList[loop]];

					if (ballImageIdxList[loop] == (int)BallImageType.CARD_S)
					{
						if (GoldIdleBallDownImage[loop].transform.childCount > 0)
							GoldIdleBallDownImage[loop].transform.GetChild(0).gameObject.SetActive(true);

						if (GoldIdleBallUpImage[loop].transform.childCount > 0)
							GoldIdleBallUpImage[loop].transform.GetChild(0).gameObject.SetActive(true);
					}
					else
					{
						if (GoldIdleBallDownImage[loop].transform.childCount > 0)
							GoldIdleBallDownImage[loop].transform.GetChild(0).gameObject.SetActive(false);
					
						if (GoldIdleBallUpImage[loop].transform.childCount > 0)
							GoldIdleBallUpImage[loop].transform.GetChild(0).gameObject.SetActive(false);
					}

					GoldIdleBallObject[loop].SetActive(true);

					if (goldTr[loop] != null && PathologicalGames.PoolManager.Pools["PoolManager_Stage"].IsSpawned(goldTr[loop]))
					{
						PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Despawn(goldTr[loop]);
						goldTr[loop] = null;
					}

				}
			}

			GoldRewardAniObject.SetActive(true);
			StartCoroutine("ShowGoldBallIdle");
		}
	}

	/// <summary>
	/// Waits for the machine animation to finish, then shows the tap hint and the single capsule.
	/// </summary>
	private IEnumerator ShowNormalBallIdle()
	{
		yield return new WaitForSeconds(3.5f);

		TouchTextObject.SetActive(true);
		BlueRewardAniObject.SetActive(false);
		GoldRewardAniObject.SetActive(false);

		OneRewardObject.SetActive(true);
	}

	/// <summary>
	/// Same as the single version but waits 3.6 seconds and shows the three-capsule group.
	/// </summary>
	private IEnumerator ShowGoldBallIdle()
	{
		yield return new WaitForSeconds(3.6f);
		
		TouchTextObject.SetActive(true);
		BlueRewardAniObject.SetActive(false);
		GoldRewardAniObject.SetActive(false);

		ThreeRewardObject.SetActive(true);
	}

	/// <summary>
	/// Closes the result page. A free premium result closes the whole popup, a sale result clears
	/// the sale and rebuilds the main page, and any other result only hides the reward object over
	/// the page that the success handler already rebuilt.
	/// </summary>
	public void CloseRewardObject()
	{
		if (isTween == true)
		{
			return;
		}

		// 정액 결과
		if (isFreePremiumGacha == true)
		{
			// Routed before the analytics call, so that event is not sent for free premium
			// results.
			CloseFreePremiumGachaRewardObject();
			return;
		}

		if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("0. Popup Opened", 1);
		}
		else
		{
			Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("0. Popup Opened", 1, false);
		}		

		if (Singleton<NetworkManager>.Instance.salePayGacha == 1)
		{
			Singleton<NetworkManager>.Instance.salePayGacha = 0;
			InitPopup();
		}
		else
		{
			RewradObject.SetActive(false);
		}
	}

	// 캡슐 배치
	public void ClickCapculeBall(int idx)
	{
		// Indices 0 to 2 are the gold capsules, each tapped at most once; 3 is the single capsule,
		// which shares isClickCapsule1 with gold slot 0 since the two layouts never show together.
		if (idx == 0)
		{
			if (isClickCapsule1 == true)
			{
				return;
			}

			AudioManager.PlayEffect(SoundCommon.GACHA_BALL_OPEN, false);
			isClickCapsule1 = true;
			clickCapsuleCount++;
			StartCoroutine(ShowGoldCapsuleOpenAni(idx));
		}
		else if (idx == 1)
		{
			if (isClickCapsule2 == true)
			{
				return;
			}

			AudioManager.PlayEffect(SoundCommon.GACHA_BALL_OPEN, false);
			isClickCapsule2 = true;
			clickCapsuleCount++;
			StartCoroutine(ShowGoldCapsuleOpenAni(idx));
		}
		else if (idx == 2)
		{
			if (isClickCapsule3 == true)
			{
				return;
			}

			AudioManager.PlayEffect(SoundCommon.GACHA_BALL_OPEN, false);
			isClickCapsule3 = true;
			clickCapsuleCount++;
			StartCoroutine(ShowGoldCapsuleOpenAni(idx));
		}
		else if (idx == 3)
		{
			// Only the single capsule hides the tap hint at once; the gold layout hides it in
			// ShowGoldCapsuleOpenAni on the third tap.
			if (isClickCapsule1 == true)
			{
				return;
			}

			AudioManager.PlayEffect(SoundCommon.GACHA_BALL_OPEN, false);
			TouchTextObject.SetActive(false);
			isClickCapsule1 = true;
			clickCapsuleCount++;
			StartCoroutine("ShowNormalCapsuleOpenAni");
		}
	}

	// 배경 Idle FX 생성
	private void SpawnBackgroundIdleFX(Transform parent, Vector2 anchoredPos)
	{
		// Spawns one card idle effect from the pool under the given parent at unit scale with its
		// card hidden, and records it so InitRewardPage can despawn it later.
		Transform tr = PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Spawn("FX_GachaBallCardIdle");
		tr.SetParent(parent);
		tr.GetComponent<RectTransform>().anchoredPosition = anchoredPos;
		tr.GetComponent<RectTransform>().localScale = Vector3.one;
		tr.GetComponent<GachaBallCard>().SetActiveCard(false);
		
		listBackgroundIdle.Add(tr);
	}

	// 캡슐이 열리는 부분 (3) - 비용
	private IEnumerator ShowGoldCapsuleOpenAni(int id)
	{		
		// Runs once per gold capsule tap: replaces the idle ball with a pooled open effect showing
		// reward id and its count and, on the third tap, shows the result page half a second
		// later.
		GoldIdleBallObject[id].SetActive(false);
		
		bool isOpen = false;
		// clickCapsuleCount is read when the coroutine starts, so only the coroutine started by
		// the third tap sees 3 and opens the result, whatever order the slots were tapped in.
		if (clickCapsuleCount >= 3)
		{
			TouchTextObject.SetActive(false);
			isOpen = true;
		}

		// Slot id indexes myGachaRewardList and ballImageIdxList directly, so both must hold at
		// least id + 1 entries.
		int rewardId = Singleton<NetworkManager>.Instance.myGachaRewardList[id].reward_id;
		int rewardCount = Singleton<NetworkManager>.Instance.myGachaRewardList[id].reward_num;

		Transform guageFx = null;

		goldTr[id] = PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Spawn("FX_GachaBallOpen");
		goldTr[id].SetParent(ThreeRewardObject.transform);
		goldTr[id].GetComponent<RectTransform>().anchoredPosition = new Vector2(goldIdlePosX[id], goldIdlePosY[id]);
		goldTr[id].GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
		goldTr[id].GetComponent<GachaBallItem>().SetBallItem(rewardId, rewardCount, ballImageIdxList[id]);

		yield return new WaitForSeconds(0.5f);

		if (isOpen == true)
		{
			if (isTutorialCostume == true)
			{
				Lobby.Instance.SetTopUIDepth(1);
				TutorialCostumeObject.SetActive(true);
			}
		
			RewardResultObject.SetActive(true);
			
			if (isTutorialCostume == true)
			{
				goBtnJotceCloset.SetActive(true);
			}
			else
			{
				// The costume tutorial keeps the closet button visible even on a free premium
				// result, which otherwise hides the closet, play and premium buttons.
				goBtnJotceCloset.SetActive(!isFreePremiumGacha);
			}			
			goBtnPlay.SetActive(!isFreePremiumGacha);
			goBtnPremium.SetActive(!isFreePremiumGacha);

			// InitResultReward clears isTween, which was set when the pull was requested, so the
			// result buttons only respond from this point.
			InitResultReward(1);
		}

		yield return new WaitForSeconds(0.5f);

		if (guageFx != null && PathologicalGames.PoolManager.Pools["PoolManager_Stage"].IsSpawned(guageFx))
		{
			PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Despawn(guageFx);
			guageFx = null;
		}
	}

	//캡슐이 열리는 부분 (1) - 코인음수
	private IEnumerator ShowNormalCapsuleOpenAni()
	{
		// Opening of the single capsule, which always shows reward 0 and opens the result page
		// half a second after the tap.
		NormalIdleBallObject.SetActive(false);
		
		bool isOpen = false;
		if (clickCapsuleCount >= 1)
		{
			isOpen = true;
		}

		int rewardId = Singleton<NetworkManager>.Instance.myGachaRewardList[0].reward_id;
		int rewardCount = Singleton<NetworkManager>.Instance.myGachaRewardList[0].reward_num;
		Transform guageFx = null;

		normalTr = PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Spawn("FX_GachaBallOpen");
		normalTr.SetParent(OneRewardObject.transform);
		normalTr.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
		normalTr.GetComponent<RectTransform>().localScale = new Vector3(1.0f, 1.0f, 1.0f);
		normalTr.GetComponent<GachaBallItem>().SetBallItem(rewardId, rewardCount, ballImageIdxList[0]);

		yield return new WaitForSeconds(0.5f);

		if (isOpen == true)
		{			
			RewardResultObject.SetActive(true);
			InitResultReward(0);

			if (isTutorialCostume == true)
			{
				Lobby.Instance.SetTopUIDepth(1);
				TutorialCostumeObject.SetActive(true);
			}
		}
		yield return new WaitForSeconds(0.5f);

		if (guageFx != null && PathologicalGames.PoolManager.Pools["PoolManager_Stage"].IsSpawned(guageFx))
		{
			PathologicalGames.PoolManager.Pools["PoolManager_Stage"].Despawn(guageFx);
			guageFx = null;
		}
	}

	/// <summary>
	/// Moves the gacha tutorial from its first to its second step and sets the global flag for the
	/// costume tutorial.
	/// </summary>
	public void ClickTutorialButtonForLastTutorial()
	{
		TutorialObject_1.SetActive(false);
		TutorialObject_2.SetActive(true);

		GameGlobalData.isShowCostumeTutorial = true;
	}

	/// <summary>
	/// Sets up the result page: UI depth, the tutorial extras and the replay buttons. It releases
	/// the input lock taken by the pull request; idx 0 is the single-capsule result and 1 the
	/// three-capsule result.
	/// </summary>
	private void InitResultReward(int idx)
	{
		if (GameGlobalData.isFirstSessionShowGachaPopup == true)
		{
			goBtnPlay.SetActive(false);
		}

		// Depth 6 is the same value ShowPopup uses while the popup is open; the tutorial and free
		// premium results use 1 instead.
		if (isTutorialCostume == true || isFreePremiumGacha == true)
		{
			Lobby.Instance.SetTopUIDepth(1);
		}
		else
		{
			Lobby.Instance.SetTopUIDepth(6);
		}
		
		// Checked after the depth choice above, so during the gacha tutorial the depth always ends
		// at 1 and the costume buttons and first tutorial step appear.
		if (isGachaTutorial == true)
		{
			Lobby.Instance.SetTopUIDepth(1);

			ResultCostumeButtonObject.SetActive(true);

			MainCoustumeButtonObject.SetActive(true);

			TutorialObject_1.SetActive(true);
		}
		
		isTween = false;

		if (idx == 0)
		{
			SetButton(0);
		}
		else
		{
			SetButton(1);
		}
	}

	/// <summary>
	/// Picks the replay button for the result page and sets coinPrice for it, using the same
	/// free-every-N, sale and fallback rules as InitPopup. All buttons start hidden, and every one
	/// that is shown stays hidden on a free premium result.
	/// </summary>
	private void SetButton(int idx)
	{
		FreeResultButtonObject.SetActive(false);
		NormalResultButtonObject.SetActive(false);
		saleCoinObject.SetActive(false);
		ExplaneCoinText.gameObject.SetActive(false);
		
		if (idx == 0)
		{
			// After a free pull: the sale case shows the discounted price with the original struck
			// price; otherwise the free-pull button is shown for a nonzero multiple of N and the
			// priced button for any other count.
			if (Singleton<NetworkManager>.Instance.salePayGacha == 0)
			{
				int calc = 0;
				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_free_available") == true)
				{
					calc = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_free_available"]);
				}
				else
				{
					calc = 5;
				}

				// The nonzero check matters because 0 % N is 0 and would offer a free pull before
				// any paid pull.
				if (Singleton<NetworkManager>.Instance.paidGachaCount != 0 && Singleton<NetworkManager>.Instance.paidGachaCount % calc == 0)
				{
					FreeResultButtonObject.SetActive(!isFreePremiumGacha);
					ExplaneCoinText.gameObject.SetActive(true);
					Singleton<LocaleManager>.Instance.UpdateFont(ExplaneCoinText);
					ExplaneCoinText.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Gacha_5Free_Now_Availiable");
				}
				else
				{
					NormalResultButtonObject.SetActive(!isFreePremiumGacha);

					if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
					{
						coinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
						this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"]);
					}
					else
					{
						coinText.text = "59";
						this.coinPrice = 59;
					}
				}
			}
			else
			{
				NormalResultButtonObject.SetActive(!isFreePremiumGacha);
				saleCoinObject.SetActive(!isFreePremiumGacha);

				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("from_free_to_coin_rate") == true)
				{
					saleRateText.text = Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_rate"] + "% off!";
				}
				else
				{
					saleRateText.text = "50% off!";
				}

				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("from_free_to_coin_price") == true)
				{
					coinText.text = Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_price"];
					this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["from_free_to_coin_price"]);
				}
				else
				{
					coinText.text = "30";
					this.coinPrice = 30;
				}

				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
				{
					originCoinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
				}
				else
				{
					originCoinText.text = "59";
				}
			}
		}
		else
		{
			// After a paid pull the explanation text is always shown, telling either that the free
			// pull is ready or how many pulls remain.
			ExplaneCoinText.gameObject.SetActive(true);

			if (Singleton<NetworkManager>.Instance.paidGachaCount > 0)
			{
				int calc = 0;
				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_free_available") == true)
				{
					calc = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_free_available"]);
				}
				else
				{
					calc = 5;
				}

				if (Singleton<NetworkManager>.Instance.paidGachaCount % calc == 0)
				{				
					FreeResultButtonObject.SetActive(!isFreePremiumGacha);
					Singleton<LocaleManager>.Instance.UpdateFont(ExplaneCoinText);
					ExplaneCoinText.text = Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Gacha_5Free_Now_Availiable");
				}
				else
				{
					NormalResultButtonObject.SetActive(!isFreePremiumGacha);
					if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
					{
						coinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
						this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"]);
					}
					else
					{
						coinText.text = "59";
						this.coinPrice = 59;
					}

					Singleton<LocaleManager>.Instance.UpdateFont(ExplaneCoinText);
					// Remaining pulls are 5 minus paidGachaCount % calc: with calc 5 and a count
					// of 7 the text shows 3.
					ExplaneCoinText.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Gacha_5Free_Explain"), (5 - Singleton<NetworkManager>.Instance.paidGachaCount % calc));
				}
			}
			else
			{
				NormalResultButtonObject.SetActive(!isFreePremiumGacha);
				if (Singleton<NetworkManager>.Instance.OptionList.ContainsKey("coin_gacha_price") == true)
				{
					coinText.text = Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"];
					this.coinPrice = int.Parse(Singleton<NetworkManager>.Instance.OptionList["coin_gacha_price"]);
				}
				else
				{
					coinText.text = "59";
					this.coinPrice = 59;
				}

				Singleton<LocaleManager>.Instance.UpdateFont(ExplaneCoinText);
				// With no paid pulls yet the full count of 5 is shown.
				ExplaneCoinText.text = string.Format(Singleton<LocaleManager>.Instance.GetStr("Popup_Description_Gacha_5Free_Explain"), 5);
			}
		}
	}

	void SetCostumeReward(Image costumeImage, Text rewardText, Text guageText, Slider slider, int rewardType, int rewardNum)
	{
		costumeImage.sprite = Singleton<ImageManager>.Instance.GetIconImage(rewardType);
		rewardText.text = "x" + rewardNum.ToString();
	}

	/// <summary>
	/// Formats a reward amount: values under 30 minutes' worth of seconds show as "x" plus the
	/// number, larger ones as whole minutes, e.g. 3600 with ONE_MIN_SECOND 60 shows "60min".
	/// </summary>
	void SetItemIconReward(Image iconImage, Text rewardText, int rewardType, int rewardNum)
	{
		iconImage.sprite = Singleton<ImageManager>.Instance.GetIconImage(rewardType);

		if (rewardNum < 30 * GameGlobalData.ONE_MIN_SECOND)
		{
			rewardText.text = "x" + rewardNum.ToString();
		}
		else if (rewardNum < GameGlobalData.ONE_HOUR_SECOND)
		{
			rewardText.text = (rewardNum / GameGlobalData.ONE_MIN_SECOND).ToString() + "min";
		}
		else
		{
			rewardText.text = (rewardNum / GameGlobalData.ONE_MIN_SECOND).ToString() + "min";
		}		
	}

	/// <summary>
	/// Opens the info panel and holds the input lock until CloseInfo.
	/// </summary>
	void ShowInfoAnimation()
	{
		isTween = true;
		InfoObject.SetActive(true);
	}

	/// <summary>
	/// Closing the info panel releases the lock; during the tutorial it then shows the first
	/// tutorial pointer.
	/// </summary>
	public void CloseInfo()
	{
		InfoObject.SetActive(false);
		isTween = false;

		if (isTutorial == true)
		{
			Lobby.Instance.SetTopUIDepth(1);
			TutorialObject.SetActive(true);
		}
	}
#endregion

	/// <summary>
	/// While the popup is open and the free pull is still counting down, redraws the timer every
	/// frame from freeGachaRemaintime, which this script only reads except in ResetGachaFree.
	/// </summary>
	void Update()
	{
		if (Switch.activeSelf == true)
		{
			if (Singleton<NetworkManager>.Instance.freeGachaRemaintime > 0)
			{
				RemainSaleTimeCal(Singleton<NetworkManager>.Instance.freeGachaRemaintime);
				// At one second left the reset coroutine starts, which makes the free pull
				// available without waiting for a server update.
				if (Singleton<NetworkManager>.Instance.freeGachaRemaintime == 1)
				{
					StartCoroutine("ResetGachaFree");
		  		}
		  	}	
		}
	}

	/// <summary>
	/// After one second forces the remaining time to zero and rebuilds the main page so the free
	/// button replaces the countdown.
	/// </summary>
	private IEnumerator ResetGachaFree()
	{
		yield return new WaitForSeconds(1.0f);
		Singleton<NetworkManager>.Instance.freeGachaRemaintime = 0;
		InitPopup();
	}

	/// <summary>
	/// Splits a second count into fields, zero-padding each to two digits. Below 100 hours it shows
	/// "HH:MM:SS"; otherwise days are split off as "nD HH:MM:SS". With ONE_MIN_SECOND 60, 3725
	/// gives "01:02:05" and 360000 gives "4D 04:00:00".
	/// </summary>
	void RemainSaleTimeCal(int time)
	{
		string remainSecStr;
		int tempSec = 0;
		tempSec = time % GameGlobalData.ONE_MIN_SECOND;
		remainSecStr = tempSec.ToString();
		if (remainSecStr.Length == 1)
		{
			remainSecStr = "0" + remainSecStr;	
		}

		string remainMinStr;
		int tempMin = 0;
		// The minute field also uses ONE_MIN_SECOND as both divisor and modulus, so hours come
		// from two divisions by it.
		time = time / GameGlobalData.ONE_MIN_SECOND;
		tempMin = time % GameGlobalData.ONE_MIN_SECOND;
		remainMinStr = tempMin.ToString();
		if (remainMinStr.Length == 1)
		{
			remainMinStr = "0" + remainMinStr;			
		}

		time = time / GameGlobalData.ONE_MIN_SECOND;
		if (time < 100)
		{		
			// 시간
			string remainHourStr = time.ToString();
			if (remainHourStr.Length == 1)
			{
				remainHourStr = "0" + remainHourStr;
			}

			FreeTimeText.text = remainHourStr + ":" + remainMinStr + ":" + remainSecStr;
		}
		else
		{
			string remainHourStr = (time % 24).ToString();
			if (remainHourStr.Length == 1)
			{
				remainHourStr = "0" + remainHourStr;
			}

			time = time / 24;
			// 일
			{
				string remainDayStr = time.ToString() + "D ";
				FreeTimeText.text = remainDayStr + remainHourStr + ":" + remainMinStr + ":" + remainSecStr;
			}
		}
	}

	/// <summary>
	/// Closes the popup and queues the level info popup. NowPlayLevel is game_level - 1 once the
	/// user has reached the maximum level, else game_level itself.
	/// </summary>
	public void PlayGame()
	{
		if (isTween == true)
		{
			return;
		}

		Close();

		if (GameUtils.IsUserReachedMaxLevel() == true)
		{
			GameGlobalData.NowPlayLevel = Singleton<NetworkManager>.Instance.userInfo.game_level - 1;
			POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
		}
		else
		{
			GameGlobalData.NowPlayLevel = Singleton<NetworkManager>.Instance.userInfo.game_level;
			POPUP_DEFINE.Add(POPUP_DEFINE.LEVEL_INFO_POPUP);
		}
		
	}

	/// <summary>
	/// Opens the costume popup. If 72 is already queued, 71 and 72 are added with AddFirst;
	/// otherwise the popup closes and 71 then 72 are appended. Only idx 0 sends the analytics
	/// event.
	/// </summary>
	public void ClickShowCostumePopup(int idx)
	{
		if (isTween == true)
		{
			return;
		}

		if (POPUP_DEFINE.IsContain(72) == true)
		{
			POPUP_DEFINE.AddFirst(71);
			POPUP_DEFINE.AddFirst(72);
			Close();
		}
		else
		{
			Close();
			POPUP_DEFINE.Add(71);
			POPUP_DEFINE.Add(72);	
		}
		
		if (idx == 0)
		{
			if (Singleton<NetworkManager>.Instance.freeGachaRemaintime <= 0)
			{
				Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("1-1. Popup Costume", 0);
			}
			else
			{
				Singleton<FacebookManager>.Instance.SendAppEventGachaPopup("1-1. Popup Costume", 0, false);
			}
		}		
	}

	/// <summary>
	/// Result-page replay: idx 0 is a priced pull using coinPrice as set by SetButton, with a shop
	/// redirect when coins are short, and idx 1 is the zero-price free-after-N pull. Both finish in
	/// SuccessCoinGacha.
	/// </summary>
	public void GachaMoreBuntton(int idx)
	{
		// 결과화면
		if (isTween == true)
		{
			return;
		}

		if (idx == 0)
		{
			// Unlike OnClickCoinButton this path does not set isTween or isSendAppevent, so no
			// "2-3" popup event is sent for these pulls.
			if (Singleton<NetworkManager>.Instance.userInfo.coin >= this.coinPrice)
			{				
				Lobby.Instance.SetTopUIDepth(1);

				originCoin = Singleton<NetworkManager>.Instance.userInfo.coin;

				Singleton<NetworkManager>.Instance.SetGachaStatus(GachaType.PAY_GACHA, this.coinPrice,SuccessCoinGacha, FailGacha);
			}
			else
			{
				Close();
				GameGlobalData.CoinShopLocation = 6;
				POPUP_DEFINE.Add(71);
				POPUP_DEFINE.Add(POPUP_DEFINE.PACKAGE_COINSHOP_POPUP);			
			}
		}
		else if (idx == 1)
		{
			Lobby.Instance.SetTopUIDepth(1);

			originCoin = Singleton<NetworkManager>.Instance.userInfo.coin;

			Singleton<NetworkManager>.Instance.SetGachaStatus(GachaType.PAY_GACHA, 0,SuccessCoinGacha, FailGacha);
		}		
	}
	
	
	/// <summary>
	/// Always returns false.
	/// </summary>
	private bool IsFirstCostumeMax()
	{
		return false;
	}

	/// <summary>
	/// Delegates the record to LocalDataManager.
	/// </summary>
	private void SetFirstCostumeMax()
	{
		Singleton<LocalDataManager>.Instance.SetFirstCostumeMax();
	}

	/// <summary>
	/// Shows a three-capsule result in free premium mode, whose result page hides the replay
	/// buttons and whose close shuts the whole popup; myGachaRewardList must already hold the
	/// rewards.
	/// </summary>
	public void InitFreePremiumGachaPage()
	{
		// 결과화면		
		isFreePremiumGacha = true;

		Lobby.Instance.SetTopUIDepth(1);

		RewradObject.SetActive(true);
		InitRewardPage(1);
	}

	/// <summary>
	/// Routed from CloseRewardObject while isFreePremiumGacha is set.
	/// </summary>
	public void CloseFreePremiumGachaRewardObject()
	{
		Close();
	}

	/// <summary>
	/// Opens GachaInfoPopup in its FREE mode; the coin variant below uses COIN.
	/// </summary>
	public void OnClickFreeGachaInfo()
	{
		PopupSingleton<GachaInfoPopup>.Instance.ShowPopup(GachaInfoPopup.TYPE.FREE);
	}

	public void OnClickCoinGachaInfo()
	{
		PopupSingleton<GachaInfoPopup>.Instance.ShowPopup(GachaInfoPopup.TYPE.COIN);
	}
}
