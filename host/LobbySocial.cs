using System.Reflection;
using UnityEngine;

/// <summary>
/// Part of the "Lobby" scene: its Social popups' objects (friends, inbox, quests, treasure mode, share,
/// consent and events). Buttons are named after the handler they call.
/// </summary>
public static class LobbySocial
{
    public static void Build()
    {
        Transform root = new GameObject("SocialPopups").transform;
        // The local notifications: scheduled when the player leaves the app, cancelled on return.
        Singleton<LocalPushManager>.Instance.enabled = true;

        // Friends: ask for lives, moves, the inbox.
        GameObject inviteRow = EngineLoop.Prefab(() => Row<InviteListItem>("InviteListItem").gameObject);
        Popup<AskLifePopup>("AskLifePopup", root, p =>
        {
            p.PrefabItemsInviteFriends = inviteRow;
            p.dynamicScrollRect = Scroll(p.Main.transform);
            p.contents = p.dynamicScrollRect.content;
            p.ItemHeightSize = 100f;
            Wire.OnClick(p.buttonInvite.gameObject, p.OnPressButtonInvite);
            Wire.OnClick(p.goPermisson, p.OnClickPermissionOK);
            Button(p, "Close", p.Close);
        });
        Popup<SendMovePopup>("SendMovePopup", root, p => Button(p, "Close", p.Close));
        Popup<AskMovePopup>("AskMovePopup", root, p => Button(p, "Close", p.Close));
        GameObject messageRow = EngineLoop.Prefab(() => Row<MessageItem>("MessageItem").gameObject);
        Popup<MessagePopup>("MessagePopup", root, p =>
        {
            p.PrefabItemsMessages = messageRow;
            p.dynamicScrollRect = Scroll(p.Main.transform);
            p.ItemHeightSize = 100f;
            Wire.Set(p, "shareButtonScript", ShareButton(p));
            Wire.OnClick(p.GuestLoginObject, p.FBLoginButton);
            Wire.OnClick(p.goPermission, p.OnPermissionOkClick);
            Wire.Nest(p, "goTopGDPRNotice", "btnReadMore");
            Wire.Nest(p, "goGDPRInfo", "btnPolicyLink", "btnGDPRClose");
            Wire.Nest(p, "goTestRoot", "btnDelete", "txtStatus");
            Button(p, "Close", p.Close);
        });

        // Quests.
        Popup<QuestPopup>("QuestPopup", root, p =>
        {
            p.txtQuests = new UnityEngine.UI.Text[3];
            for (int i = 0; i < p.txtQuests.Length; i++)
            {
                int index = i;
                p.txtQuests[i] = (UnityEngine.UI.Text)Wire.Child(p.Switch.transform, "Quest" + i, typeof(UnityEngine.UI.Text));
                Wire.OnClick(p.txtQuests[i].gameObject, () => p.OnClickClaim(index));
                Button(p, "Cancel" + i, () => p.OnClickCancel(index));
            }
            p.goExtraClaim.transform.SetParent(p.Switch.transform, false);
            Wire.OnClick(p.goExtraClaim, p.OnClickExtraClaim);
            Button(p, "Close", p.Close);
        });
        Wire.OnClick(LobbyScene.Button("QuestButton", LobbyScene.Canvas), () => POPUP_DEFINE.Add(QuestPopup.QUEST_POPUP));
        Popup<QeustMoreRewardPopup>("QeustMoreRewardPopup", root, p =>
        {
            Button(p, "ShowAdButton", p.ShowAdButton);
            Button(p, "Close", p.Close);
        });

        // Rankings: the league and the player's world ranks, from the lobby's league button.
        Popup<RankingPopup>("RankingPopup", root, p =>
        {
            Wire.Set(p, "txtRows", Wire.Children<UnityEngine.UI.Text>(p.Switch.transform, "Row", 5));
            Wire.Set(p, "txtWorldRanks", Wire.Children<UnityEngine.UI.Text>(p.Switch.transform, "WorldRank", 3));
            Button(p, "OnClose", p.OnClose);
        });
        Singleton<Lobby>.Instance.leagueButton.onClick.AddListener(() => POPUP_DEFINE.Add(RankingPopup.RANKING_POPUP));

        // Treasure mode.
        Popup<TreasureOpenPopup>("TreasureOpenPopup", root, p => Button(p, "OKButton", p.OKButton));
        Popup<TreasureEndPopup>("TreasureEndPopup", root);
        Popup<TreasureRewardInfoPopup>("TreasureRewardInfoPopup", root, p =>
        {
            // Five reward slots, each with its icon and amount.
            p.Objx = new GameObject[5];
            p.ObjImg = new UnityEngine.UI.Image[5];
            p.ObjText = new UnityEngine.UI.Text[5];
            for (int i = 0; i < 5; i++)
            {
                p.Objx[i] = ((RectTransform)Wire.Child(p.Main.transform, "Reward" + i, typeof(RectTransform))).gameObject;
                p.ObjImg[i] = (UnityEngine.UI.Image)Wire.Child(p.Objx[i].transform, "Icon", typeof(UnityEngine.UI.Image));
                p.ObjText[i] = (UnityEngine.UI.Text)Wire.Child(p.Objx[i].transform, "Count", typeof(UnityEngine.UI.Text));
            }
            p.ItemImages = new[] { Resources.Load<Sprite>("Images/Treasure/box_5"), Resources.Load<Sprite>("Images/Treasure/box_10") };
            Button(p, "StartClose", p.StartClose);
            Button(p, "Close", p.Close);
        });

        // Share.
        Popup<ShareIntroPopup>("ShareIntroPopup", root, p =>
        {
            Wire.Set(p, "shareButtonScript", ShareButton(p));
            Button(p, "LoginButton", p.LoginButton);
            Button(p, "Close", p.Close);
        });
        Popup<ShareRewardPopup>("ShareRewardPopup", root, p =>
        {
            Button(p, "OnClickClaimButton", p.OnClickClaimButton);
            Button(p, "Close", p.Close);
        });
        // Shown by activating its object.
        Popup<SuccessSharePopup>("SuccessSharePopup", root, p =>
        {
            Wire.Set(p, "ui", Wire.Make<UIShareSuccessPopup>("ui", p.transform));
            Wire.Set(p, "tween", p.GetComponent<PopupTween>());
        }).gameObject.SetActive(false);

        // Events.
        Popup<AwsChallengeRewardPopup>("AwsChallengeRewardPopup", root, p => Button(p, "OnClickClaim", p.OnClickClaim));
    }

    /// <summary>A list row asset (an inbox message or a friend to ask) with its widgets.</summary>
    static T Row<T>(string name) where T : Component
    {
        return Wire.Make<T>(name);
    }

    /// <summary>The recycling scroll list of a popup, with its content.</summary>
    static Dorteria.UnityEngine.UI.Ext.DynamicScrollRectVertical Scroll(Transform parent)
    {
        return Wire.Make<Dorteria.UnityEngine.UI.Ext.DynamicScrollRectVertical>("dynamicScrollRect", parent);
    }

    /// <summary>
    /// A popup object of T under parent as the scene holds it: inactive until wire (the inspector's other
    /// references) has run, with its PopupTween and its parts under its Switch (the shown part), hidden.
    /// </summary>
    public static T Popup<T>(string name, Transform parent, System.Action<T> wire = null) where T : Component
    {
        T popup = Wire.Make<T>(name, parent, false);
        popup.gameObject.AddComponent<PopupTween>();
        FieldInfo sw = typeof(T).GetField("Switch", BindingFlags.Public | BindingFlags.Instance);
        if (sw != null && sw.GetValue(popup) is GameObject go && go != popup.gameObject)
        {
            foreach (Transform part in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<Transform>(popup.transform)))
            {
                if (part != go.transform)
                {
                    part.SetParent(go.transform, false);
                }
            }
            go.SetActive(false);
        }
        if (wire != null)
        {
            wire(popup);
        }
        popup.gameObject.SetActive(true);
        return popup;
    }

    /// <summary>A child button named after the handler it calls.</summary>
    public static void Button(Component popup, string name, UnityEngine.Events.UnityAction onClick)
    {
        Wire.Button(Switch(popup).gameObject, name, onClick);
    }

    /// <summary>The share button of a popup (UIShareButton with its Button on the same object).</summary>
    public static UIShareButton ShareButton(Component popup)
    {
        GameObject go = (GameObject)Wire.Child(Switch(popup), "ShareButton", typeof(GameObject));
        go.AddComponent<UnityEngine.UI.Button>();
        UIShareButton share = go.AddComponent<UIShareButton>();
        share.shareTexture = Resources.Load<Texture2D>("Images/HWShare/ShareImage1");
        return share;
    }

    static Transform Switch(Component popup)
    {
        FieldInfo sw = popup.GetType().GetField("Switch", BindingFlags.Public | BindingFlags.Instance);
        return sw != null && sw.GetValue(popup) is GameObject go ? go.transform : popup.transform;
    }
}
