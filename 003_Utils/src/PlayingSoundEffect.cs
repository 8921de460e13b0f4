/*
 * Handle for one started sound, keeping its id, clip and AudioSource so callers can retune or stop
 * it.
 */
using UnityEngine;

public class PlayingSoundEffect {
	public string id;
	public AudioClip clip;
	public AudioSource source;

	private float volume;
	private float volumeModifier;

	public PlayingSoundEffect(float volume) {
		this.volume = volume;
		volumeModifier = 1;
	}

	public void SetPitch(float pitch) {
		source.pitch = pitch;
	}
}
