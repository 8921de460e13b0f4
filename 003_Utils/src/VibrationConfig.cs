/*
 * Declares an empty ScriptableObject type, referenced by VibrationManager's serialized field.
 */
using UnityEngine;

public class VibrationConfig : ScriptableObject
{
	
}
