/*
 * Singleton holding the ProgressionConfig whose offer levels OfferManager reads.
 */
using UnityEngine;
using Debug = System.Diagnostics.Debug;
using System;
using Random = UnityEngine.Random;

public class Progression : MonoBehaviour
{
	public static Progression instance;

	public ProgressionConfig config;

	void Start()
	{
		Singleton.Singleton.SetInstance(this, ref instance);
	}
}
