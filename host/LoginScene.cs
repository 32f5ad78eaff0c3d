using UnityEngine;

/// <summary>The "Login" scene: the title with its Facebook and Guest buttons and the title's popups.</summary>
public static class LoginScene
{
    public static void Build()
    {
        Login login = Wire.Make<Login>("Login");
        Wire.OnClick(login.LoginButton, login.LoginWithFB);
        Wire.OnClick(login.GuestButton, login.LoginWithGuest);
        login.Blocker.SetActive(false);

        QuitPopup quit = Popup<QuitPopup>(login.PopupTrans);
        Wire.OnClick(Button(quit.Main, "OKButton"), quit.OKBUTTON);
        Wire.OnClick(Button(quit.Main, "CloseButton"), quit.Close);

        ForceUpdatePopup update = Popup<ForceUpdatePopup>(login.PopupTrans);
        update.CloseObject.transform.SetParent(update.Main.transform, false);
        Wire.Nest(update, "Main", "titleText", "desText", "txtButton");
        Wire.OnClick(update.CloseObject, update.Close);
        Wire.OnClick(Button(update.Main, "UpdateButton"), update.UpdateButton);

        LogInConnectionLostPopup lost = Popup<LogInConnectionLostPopup>(login.PopupTrans, login.Blocker);
        Wire.OnClick(Button(lost.Main, "OKButton"), lost.Close);

        CoppaGDPRPopup consent = Popup<CoppaGDPRPopup>(login.PopupTrans);
        consent.inputYear.transform.SetParent(consent.Main.transform, false);
        consent.inputMonth.transform.SetParent(consent.Main.transform, false);
        Wire.OnClick(Button(consent.Main, "AcceptButton"), consent.OnClickAccept);
    }

    /// <summary>A popup under parent: its Switch (hidden) holds Main, the panel its PopupTween scales.</summary>
    static T Popup<T>(Transform parent, GameObject blocker = null) where T : Component
    {
        GameObject go = new GameObject(typeof(T).Name);
        go.SetActive(false);
        go.transform.SetParent(parent, false);
        GameObject sw = new GameObject("Switch");
        sw.transform.SetParent(go.transform, false);
        GameObject main = new GameObject("Main");
        main.transform.SetParent(sw.transform, false);
        go.AddComponent<PopupTween>().target = main.transform;
        T popup = go.AddComponent<T>();
        typeof(T).GetField("Switch").SetValue(popup, sw);
        typeof(T).GetField("Main").SetValue(popup, main);
        if (blocker != null) typeof(T).GetField("Blocker").SetValue(popup, blocker);
        Wire.Fill(popup);
        sw.SetActive(false);
        go.SetActive(true);
        return popup;
    }

    static GameObject Button(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }
}
