/*
 * Copies remote config values into fields marked with RemoteAttribute each time a
 * RemoteConfigReceived event arrives. The handler walks every loaded MonoBehaviour, inactive ones
 * included, and every loaded ScriptableObject, reflects over their public fields, and hands each
 * marked field to SetValue. SetValue picks a RemoteConfigManager getter by the field's exact type,
 * passes the field's current value as the default, and writes the result back through
 * SetFieldValue.
 */
#nullable disable
using UnityEngine;
using UnityEngine.Localization.Settings;
using System;
using System.Reflection;
using System.Text;
using DG.Tweening;
using Events.Analytics;

public class RemoteConfigSyncManager : MonoBehaviour
{
	private void Start()
	{
		EventManager.instance.AddListener<RemoteConfigReceived>(this, OnRemoteConfigReceived);
	}

	private void OnRemoteConfigReceived()
	{
		// Only public fields are found, so a private field marked with both SerializeField and
		// Remote is never updated. Public instance fields from base classes are included, but
		// static fields come only from the object's own type because FlattenHierarchy is not set.
		BindingFlags bindingFlags = BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public;

		// Monobehaviours
		MonoBehaviour[] monoBehaviours = FindObjectsOfType<MonoBehaviour>(true);
		foreach (MonoBehaviour obj in monoBehaviours)
		{
			// A static field is visited once per object of its type, so it is written again for
			// each instance found.
			FieldInfo[] fieldInfos = obj.GetType().GetFields(bindingFlags);
			for (int i = 0; i < fieldInfos.Length; i++)
			{
				if (Attribute.GetCustomAttribute(fieldInfos[i], typeof(RemoteAttribute)) is RemoteAttribute remoteAttribute)
				{
					SetValue(obj, fieldInfos[i], remoteAttribute);
				}
			}
		}

		// ScriptableObjects
		ScriptableObject[] scriptableObjects = FindObjectsOfType<ScriptableObject>(true);
		// Same pass as above for ScriptableObjects; FindObjectsOfType only returns those that are
		// loaded.
		foreach (ScriptableObject obj in scriptableObjects)
		{
			FieldInfo[] fieldInfos = obj.GetType().GetFields(bindingFlags);
			for (int i = 0; i < fieldInfos.Length; i++)
			{
				if (Attribute.GetCustomAttribute(fieldInfos[i], typeof(RemoteAttribute)) is RemoteAttribute remoteAttribute)
				{
					SetValue(obj, fieldInfos[i], remoteAttribute);
				}
			}
		}
	}

	private static void SetValue(UnityEngine.Object targetObject, FieldInfo fieldInfo, RemoteAttribute attribute)
	{
		// Types must match exactly: a double, long, enum or List<int> field falls through to the
		// error log and keeps its value.
		if (fieldInfo.FieldType == typeof(string))
		{
			string value = RemoteConfigManager.instance.GetString(
				attribute.key, (string)fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(string[]))
		{
			string[] value = RemoteConfigManager.instance.GetStringList(
				attribute.key, (string[])fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(int))
		{
			int value = RemoteConfigManager.instance.GetInt(
				attribute.key, (int)fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(int[]))
		{
			int[] value = RemoteConfigManager.instance.GetIntList(
				attribute.key, (int[])fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(float))
		{
			float value = RemoteConfigManager.instance.GetFloat(
				attribute.key, (float)fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(float[]))
		{
			float[] value = RemoteConfigManager.instance.GetFloatList(
				attribute.key, (float[])fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(bool))
		{
			bool value = RemoteConfigManager.instance.GetBool(
				attribute.key, (bool)fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else if (fieldInfo.FieldType == typeof(bool[]))
		{
			bool[] value = RemoteConfigManager.instance.GetBoolList(
				attribute.key, (bool[])fieldInfo.GetValue(targetObject));
			SetFieldValue(targetObject, fieldInfo, value, attribute.key);
		}
		else
		{
			Debug.LogError("Type of object not supported for remote config: " +
				targetObject.name + "." + fieldInfo.Name + "/" + (fieldInfo.FieldType));
		}
	}

	/// <summary>
	/// For arrays, overload resolution picks the T[] overload below as the more specific match, so
	/// the text lists the elements instead of the array type name.
	/// </summary>
	private static void SetFieldValue<T>(UnityEngine.Object targetObject, FieldInfo fieldInfo, T value, string key)
	{
		fieldInfo.SetValue(targetObject, value);

		PrintDebugData(targetObject, fieldInfo, typeof(T).Name, ValueToString(value), key);
	}

	private static void SetFieldValue<T>(UnityEngine.Object targetObject, FieldInfo fieldInfo, T[] value, string key)
	{
		fieldInfo.SetValue(targetObject, value);

		PrintDebugData(targetObject, fieldInfo, typeof(T).Name, ValueToString(value), key);
	}

	private static void PrintDebugData(UnityEngine.Object targetObject, FieldInfo fieldInfo, string typeName, string value, string key)
	{
	}

	/// <summary>
	/// A null value, such as a string field that was never set, gives null.
	/// </summary>
	private static string ValueToString<T>(T value)
	{
		return value?.ToString();
	}

	/// <summary>
	/// Joins elements with ", ": {1, 2, 3} gives "1, 2, 3", an empty array gives "", and a null
	/// element leaves an empty slot, so {"a", null} gives "a, ".
	/// </summary>
	private static string ValueToString<T>(T[] values)
	{
		if (values == null)
		{
			return null;
		}

		System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
		for (int i = 0; i < values.Length; i++)
		{
			stringBuilder.Append(values[i]?.ToString());
			if (i < values.Length - 1)
			{
				stringBuilder.Append(", ");
			}
		}
		return stringBuilder.ToString();
	}
}
