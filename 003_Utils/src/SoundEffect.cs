/*
 * Serializable sound entry: an id plus clip variants whose volumes multiply with the entry's.
 */
using System;
using UnityEngine;

[Serializable]
public class SoundEffect {
	public string id;
	public Clip[] clips;
	public float volume = 1;

	[Serializable]
	public class Clip {
		public AudioClip audioClip;
		public float volume = 1;
		public float probability = 1;
	}
}
