/*
 * A string-keyed event hub attached as a component: each event type maps to one multicast
 * ListenerDelegate that holds every handler for that type. Handlers join through AddEventListener,
 * leave through RemoveEventListener, and DispatchEvent calls them in the order they were added,
 * passing the event type string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventDispatcher : MonoBehaviour
{
	public static string COMPLETE = "complete";
	public static string SELECT = "select";
    public delegate void ListenerDelegate(string type);
    private readonly Dictionary<string, ListenerDelegate> _listeners = new Dictionary<string, ListenerDelegate>();
    
    /// <summary>
	/// 이벤트를 전달한다.
	/// </summary>
    public void DispatchEvent(string type)
    {	
        // Dispatching a type nobody listens to does nothing, so callers need not check
        // HasEventListener first.
        if (!_listeners.ContainsKey(type))
        {           
            return;
        }
        _listeners[type](type);
    }
    /// <summary>
    /// 이벤트가 존재하는지 확인한다.
    /// </summary>
    public bool HasEventListener(string type)
     {
         return _listeners.ContainsKey(type);
     }
    
    /// <summary>
    /// 이벤트핸들러를 추가한다.
    /// </summary>
    public void AddEventListener(string type, ListenerDelegate listener)
    {
        // Delegates are compared by target and method, so the same handler is never combined
        // twice; a new lambda instance with equal code counts as different.
        if (_listeners.ContainsKey(type))
        {
            Delegate[] listeners = _listeners[type].GetInvocationList();
            for (int i = 0, l = listeners.Length; i < l; i++)
            {
                if( listener == listeners[i] as ListenerDelegate )
                {
                    return; // This listener is already registered.
                }
            }
            _listeners[type] = (ListenerDelegate) Delegate.Combine(_listeners[type], listener);
        }
        else
        {
            _listeners.Add(type, listener);
        }
    }
    /// <summary>
    /// 이벤트핸들러를 제거한다
    /// </summary>
    public void RemoveEventListener(string type, ListenerDelegate listener)
    {
        if (!_listeners.ContainsKey(type))
        {
            return;
        }
        Delegate[] listeners = _listeners[type].GetInvocationList();
        for (int i = 0, l = listeners.Length; i < l; i++)
        {
            if( listener == listeners[i] as ListenerDelegate )
            {
                _listeners[type] = (ListenerDelegate) Delegate.Remove(_listeners[type], listener);
                break;
            }
        }
        
        
        // Delegate.Remove returns null once the last handler is gone, so the empty entry is
        // dropped and HasEventListener then reports false.
        if (_listeners[type] == null)
        {
            _listeners.Remove(type);
        }
    }
}
