/*
 * Carries an event type, a sender and a lazily created parameter list. As a struct, a copy taken
 * before the first addParams does not see the list that call creates.
 */
using System.Collections;
using UnityEngine;

public struct ObserverData{
    public string type;
    public Object sender;
    public System.Collections.ArrayList parameters;
    public void addParams(object data){
        if(parameters == null){
			parameters = new System.Collections.ArrayList();
		}
        parameters.Add(data);
    }
    public object getParams(int index){
        if(parameters == null){
            Debug.Log("?????");
        }
        return parameters[index];
    }

    public void destroy(){
    }

    public static ObserverData clone()
    {
        return new ObserverData();
    }
}
