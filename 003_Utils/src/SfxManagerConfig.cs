/*
 * Asset giving SfxManager its output mixer group and the minimum seconds between two plays of one
 * sound.
 */
using UnityEngine;
using UnityEngine.Audio;

public class SfxManagerConfig : ScriptableObject {
	[SerializeField] private AudioMixerGroup audioMixerGroup;
	public AudioMixerGroup AudioMixerGroup { get => audioMixerGroup; }

	[SerializeField] private float minSoundRepeatInterval = 0.05f;
	public float MinSoundRepeatInterval { get => minSoundRepeatInterval; }
}
