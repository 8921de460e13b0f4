// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour: lifecycle state, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Component : Object {
        internal GameObject gameObjectRef;

        public GameObject gameObject => gameObjectRef;

        public Transform transform => gameObjectRef?.transformComponent;

        public override string name { get => gameObjectRef?.name; set { if (gameObjectRef != null) gameObjectRef.name = value; } }

        public string tag { get => gameObjectRef.tag; set => gameObjectRef.tag = value; }

        public bool CompareTag(string t) => gameObjectRef.CompareTag(t);

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();

        public Component GetComponent(Type type) => gameObjectRef.GetComponent(type);

        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);

        public T[] GetComponents<T>() => gameObjectRef.GetComponents<T>();

        public void GetComponents<T>(List<T> results) => gameObjectRef.GetComponents(results);

        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObjectRef.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>();

        public T GetComponentInParent<T>(bool includeInactive) => gameObjectRef.GetComponentInParent<T>(includeInactive);

        public T[] GetComponentsInParent<T>() => gameObjectRef.GetComponentsInParent<T>();

        public T[] GetComponentsInParent<T>(bool includeInactive) => gameObjectRef.GetComponentsInParent<T>(includeInactive);

        /// <summary>
        /// Only the name and value overloads exist here, and the value defaults to null; Unity also
        /// offers overloads that take a SendMessageOptions argument.
        /// </summary>
        public void SendMessage(string methodName, object value = null) => gameObjectRef.SendMessage(methodName, value);

        public void BroadcastMessage(string methodName, object value = null) => gameObjectRef.BroadcastMessage(methodName, value);
    }

    public class Behaviour : Component {
        bool enabledValue = true;
        internal bool awoken;
        internal bool enableCalled;
        internal bool started;

        public bool enabled {
            get => enabledValue;
            set {
                if (enabledValue == value) return;
                enabledValue = value;
                if (gameObjectRef != null && Engine.IsRegistered(gameObjectRef)) Engine.RefreshBehaviour(this);
            }
        }

        public bool isActiveAndEnabled => enabledValue && gameObjectRef != null && gameObjectRef.activeInHierarchy;

        /// <summary>The engine's own components act here when they become active and enabled.</summary>
        internal virtual void EngineEnabled() { }

        internal virtual void EngineDisabled() { }
    }

    public class MonoBehaviour : Behaviour {
        public bool useGUILayout { get; set; } = true;

        public static void print(object message) => Debug.Log(message);

        //======================================================================
        // Coroutines
        //======================================================================

        public Coroutine StartCoroutine(IEnumerator routine) {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!gameObjectRef.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value) {
            var routine = (IEnumerator)Messages.Call(this, methodName, value);
            return StartCoroutine(routine);
        }

        public void StopCoroutine(Coroutine routine) {
            if (routine != null) Coroutines.Stop(routine);
        }

        public void StopCoroutine(IEnumerator routine) {
            if (routine != null) Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(string methodName) => Coroutines.Stop(this, methodName);

        public void StopAllCoroutines() => Coroutines.StopAll(this);

        //======================================================================
        // Invoke
        //======================================================================

        public void Invoke(string methodName, float time) => Coroutines.Invoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => Coroutines.Invoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => Coroutines.CancelInvoke(this, null);

        public void CancelInvoke(string methodName) => Coroutines.CancelInvoke(this, methodName);

        public bool IsInvoking() => Coroutines.IsInvoking(this, null);

        public bool IsInvoking(string methodName) => Coroutines.IsInvoking(this, methodName);
    }
}
