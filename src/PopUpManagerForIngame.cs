/*
 * Shows and hides in-game popups looked up by their type in dicPopUps, and tracks which are open
 * so isPopUp can report whether any is showing. PopUpData carries a type string and an optional
 * parameter list to a popup's SetData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PopUpManagerForIngame : Singleton<PopUpManagerForIngame>{

    [SerializeField]
    private List<PopUpForIngame> _popUpList = new List<PopUpForIngame>();
    private List<PopUpForIngame> _activePopUps = new List<PopUpForIngame>();

    public Dictionary<Type, PopUpForIngame> dicPopUps = new Dictionary<Type, PopUpForIngame>();

    private void Awake()
    {
        foreach (PopUpForIngame popup in _popUpList)
        {
        }
    }

    public bool isPopUp(){
        if(_activePopUps.Count > 0){
            return true;
        }
        return false;
    }

    /**
     * _popUpList 에 있는 popup 을 화면에 보여기 위한 메서드     
     */
    public PopUpForIngame showPopUp<T>(PopUpData data){
        // dicPopUps must hold an entry for T, or the indexer throws KeyNotFoundException. The
        // popup is activated before SetData runs.
        PopUpForIngame popUp = dicPopUps[typeof(T)];
        popUp.gameObject.SetActive(true);
        popUp.SetData(data);
        // Showing the same popup twice adds it twice, and hidePopUp removes one entry per call, so
        // isPopUp stays true until it is hidden as many times.
        _activePopUps.Add(popUp);

		return popUp;
    }

    /// <summary>
    /// Shows the popup.
    /// </summary>
    public PopUpForIngame showPopUp<T>()
    {
        PopUpForIngame popUp = dicPopUps[typeof(T)];
        popUp.gameObject.SetActive(true);
        _activePopUps.Add(popUp);

        return popUp;
    }

    /// <summary>
    /// Hides the popup.
    /// </summary>
    public void hidePopUp<T>()
    {
        PopUpForIngame popUp = dicPopUps[typeof(T)];
        popUp.gameObject.SetActive(false);
        popUp.OnHide();

        _activePopUps.Remove(popUp);
    }
}








/**
 * PopUpManager 에서 팝업을 보여줄 때 필요한 데이터 타입들을 저장하는 구조체 
 */
public struct PopUpData{
    public string type;
    public void addParams(object data){
        if(parameters == null){
            parameters = new System.Collections.ArrayList();
        }
        parameters.Add(data);
    }
    private System.Collections.ArrayList parameters;
    public object getParams(int index){
        return parameters[index];
    }

    /// <summary>
    /// Nulls the list, so a later getParams throws until addParams creates a new one.
    /// </summary>
    public void destroy(){
        if(this.parameters != null){
            this.parameters.Clear();
            this.parameters = null;
        }
        this.type = string.Empty;
    }
}
