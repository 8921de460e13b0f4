/*
 * Provides one extension that records a MonoBehaviour as a type's static instance.
 */
using UnityEngine;

namespace Singleton
{
	public static class Singleton
	{
		public static void SetInstance<T>(this MonoBehaviour newInstance, ref T instance) where T : MonoBehaviour
		{
			if (instance != null)
			{
				// The error is logged, but the new instance still replaces the old one.
				Debug.LogError("Multiple instances of singleton " + newInstance.GetType());
			}
			instance = (T) newInstance;
		}
	}
}
