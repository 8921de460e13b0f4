/*
 * Type-keyed publish/subscribe hub for game events. Listeners are stored per event type together
 * with an owner object, and Call invokes them after dropping those whose owner is null or a
 * destroyed Unity object. Owners are also the handle for removal: RemoveListeners drops every
 * subscription an owner made, across all event types. The component fires PreUpdate each frame
 * from its own Update. Listeners can only be added once Awake has created the listener table.
 */
using System;
using System.Collections.Generic;
using Events.Core;
using UnityEngine;

/// <summary>
/// Marker base for event payloads; because it is a class, Call can take null when an event carries
/// no data.
/// </summary>
public abstract class IGameEvent {
}

public class EventManager : MonoBehaviour {

    public static EventManager instance;

    /// <summary>
    /// Maps each event type T to a List&lt;Listener&lt;T&gt;&gt;, stored as object because the
    /// element type differs per key; the casts in the methods rely on that pairing.
    /// </summary>
    private Dictionary<Type, object> listeners;

    void Awake() {
        Singleton.Singleton.SetInstance(this, ref instance);
        Init();
    }

    void Init() {
        // Event listeners
        listeners = new Dictionary<Type, object>();
    }

    //==========================================================================
    // Add listeners
    //==========================================================================

    public void AddListener<T>(object owner, Action<T> callback) where T : IGameEvent {
        // The same owner and callback added twice are kept twice and called twice.
        CheckAddNewListenerList<T>();
        ((List<Listener<T>>)listeners[typeof(T)]).Add(new Listener<T>(owner, callback));
    }

    public void AddListener<T>(object owner, Action callback) where T : IGameEvent {
        CheckAddNewListenerList<T>();
        ((List<Listener<T>>)listeners[typeof(T)]).Add(new Listener<T>(owner, callback));
    }

    private void CheckAddNewListenerList<T>() where T : IGameEvent {
        var t = typeof(T);

        if (!listeners.ContainsKey(t)) {
            listeners.Add(t, new List<Listener<T>>());
        }
    }

    //==========================================================================
    // Remove listeners
    //==========================================================================

    public void RemoveListeners(object owner) {
        foreach (System.Collections.IList listenerList in listeners.Values) {
            // Walks backwards so RemoveAt does not shift an entry that has not been checked yet.
            for (int i = listenerList.Count - 1; i > -1; --i) {
                if (((IListener)listenerList[i]).Owner == owner) {
                    listenerList.RemoveAt(i);
                }
            }
        }
    }

    //==========================================================================
    // Call listeners
    //==========================================================================

    public void Call<T>(T data = null) where T : IGameEvent {
        // Creates the list on first use, so raising an event that has no subscribers still finds a
        // list to read.
        CheckAddNewListenerList<T>();

        var l = (List<Listener<T>>)listeners[typeof(T)];

        for (int i = l.Count - 1; i > -1; --i) {
            var owner = l[i].Owner;
            // Unity's overloaded == reports destroyed objects as null even though the reference is
            // not null, so these casts catch owners destroyed since they subscribed.
            bool isUnityObjectNull = owner is GameObject && (GameObject)owner == null;
            bool isComponentNull = owner is Component && (Component)owner == null;
            if (owner == null || isUnityObjectNull || isComponentNull) {
                l.RemoveAt(i);
            }
        }

        // The count is read on each pass, so listeners added for this type during dispatch are
        // called in the same pass.
        for (int i = 0; i < l.Count; ++i) {
            var listener = l[i];

            // A listener that expects data is skipped with an error when the event is raised
            // without any.
            if (data == null && listener.CallbackWithData != null) {
                Debug.LogError("Event " + typeof(T) + " has no additional data but " + listener.Owner + " is listening for it");
                continue;
            }

            // Always catch for exceptions
            try {
                if (listener.CallbackWithData != null) {
                    listener.CallbackWithData(data);
                }
                else {
                    listener.CallbackNoData();
                }
            }
            catch (Exception exception) {
                Debug.LogException(exception, this);
            }
        }
    }

    //==============================================================================
    // Unity callbacks
    //==============================================================================

    void Update() {
        Call<PreUpdate>();
    }

    //==============================================================================
    // Classes
    //==============================================================================

    private interface IListener {
        object Owner { get; }
    }

    private class Listener<T> : IListener where T : IGameEvent {
        public Listener(object owner, Action<T> callback) {
            this.Owner = owner;
            this.CallbackNoData = null;
            this.CallbackWithData = callback;
        }

        public Listener(object owner, Action callback) {
            this.Owner = owner;
            this.CallbackNoData = callback;
            this.CallbackWithData = null;
        }

        //==========================================================================

        public object Owner { get; }

        //==========================================================================

        public Action CallbackNoData { get; }

        public Action<T> CallbackWithData { get; }

        //==========================================================================
    }
}
