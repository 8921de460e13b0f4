/*
 * A string-keyed registry that maps each query name to one handler per return type: void, bool,
 * int, float or GameObject. Listen registers handlers, and the Ask methods call them directly and
 * return their result. Each type has its own table, so one name can be an int query and a bool
 * query at once without conflict. The tables are created in Awake, so Listen and Ask need Awake to
 * have run first.
 */
using UnityEngine;
using System.Collections.Generic;

public class MessageManager : MonoBehaviour
{
	// Singleton instance
	public static MessageManager instance;

	// Listener dictionaries
	private Dictionary<string, System.Action> voidListeners;
	private Dictionary<string, System.Func<bool>> boolListeners;
	private Dictionary<string, System.Func<int>> intListeners;
	private Dictionary<string, System.Func<float>> floatListeners;
	private Dictionary<string, System.Func<GameObject>> gameObjectListeners;

	//
	// Setup
	// 
	private void Awake()
	{
		// Set singleton
		Singleton.Singleton.SetInstance(this, ref instance);

		// Initialize dictionaries
		voidListeners = new Dictionary<string, System.Action>();
		boolListeners = new Dictionary<string, System.Func<bool>>();
		intListeners = new Dictionary<string, System.Func<int>>();
		floatListeners = new Dictionary<string, System.Func<float>>();
		gameObjectListeners = new Dictionary<string, System.Func<GameObject>>();
	}

	//
	// Listen
	//
	public void Listen(string query, System.Action listener) { AddListener(voidListeners, query, listener); }
	public void Listen(string query, System.Func<bool> listener) { AddListener(boolListeners, query, listener); }
	public void Listen(string query, System.Func<int> listener) { AddListener(intListeners, query, listener); }
	public void Listen(string query, System.Func<float> listener) { AddListener(floatListeners, query, listener); }
	public void Listen(string query, System.Func<GameObject> listener) { AddListener(gameObjectListeners, query, listener); }

	//
	// Ask
	//
	public void AskVoid(string query)
	{
		if (!voidListeners.ContainsKey(query))
		{
			Debug.LogError("No listeners for void query \"" + query + "\"");
			return;
		}
		voidListeners[query]();
	}

	public bool AskBool(string query)
	{
		// The strict Ask overloads log an error when no handler exists and return the type's
		// default: false, 0, 0 or null.
		if (!boolListeners.ContainsKey(query))
		{
			Debug.LogError("No listeners for bool query \"" + query + "\"");
			return false;
		}
		return boolListeners[query]();
	}

	public int AskInt(string query)
	{
		if (!intListeners.ContainsKey(query))
		{
			Debug.LogError("No listeners for int query \"" + query + "\"");
			return 0;
		}
		return intListeners[query]();
	}

	/// <summary>
	/// The fallback overloads expect a missing handler, so they log nothing and return the caller's
	/// value.
	/// </summary>
	public int AskInt(string query, int fallback)
	{
		if (!intListeners.ContainsKey(query))
		{
			return fallback;
		}
		return intListeners[query]();
	}

	public float AskFloat(string query)
	{
		if (!floatListeners.ContainsKey(query))
		{
			Debug.LogError("No listeners for float query \"" + query + "\"");
			return 0;
		}
		return floatListeners[query]();
	}

	public float AskFloat(string query, float fallback)
	{
		if (!floatListeners.ContainsKey(query))
		{
			return fallback;
		}
		return floatListeners[query]();
	}

	public GameObject AskGameObject(string query)
	{
		if (!gameObjectListeners.ContainsKey(query))
		{
			Debug.LogError("No listeners for GameObject query \"" + query + "\"");
			return null;
		}
		return gameObjectListeners[query]();
	}

	//
	// Utilities
	//
	private static void AddListener(Dictionary<string, System.Action> dictionary, string query, System.Action listener)
	{
		// The first registration wins: a second Listen on the same query is logged and dropped,
		// never replacing the existing handler.
		if (dictionary.ContainsKey(query))
		{
			Debug.LogError("There is already a listener for query \"" + query + "\"");
			return;
		}
		dictionary[query] = listener;
	}

	private static void AddListener<T>(Dictionary<string, System.Func<T>> dictionary, string query, System.Func<T> listener)
	{
		if (dictionary.ContainsKey(query))
		{
			Debug.LogError("There is already a listener for query \"" + query + "\"");
			return;
		}
		dictionary[query] = listener;
	}
}
