/*
 * Plays sound effects from SfxConfig assets on a fixed pool of 32 AudioSources. Init, run from the
 * loading queue, creates the pool, starts a coroutine that moves finished sources from the busy
 * list back to the available list every 0.1 s, loads all clip data and plays a silent warm-up
 * sound. Each public play request is throttled first: the same config and sound id may not start
 * again within MinSoundRepeatInterval seconds, tracked in a list pruned every frame. The core Init
 * event stops every source and marks the whole pool available again.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

using Events;

public class SfxManager : MonoBehaviour {
	private const float VOLUME_MULTIPLIER = 0.5f;
	private const float BUSY_SOURCES_UPDATE_INTERVAL = 100 / 1000f;
	private const int SOURCE_COUNT = 32;

	[SerializeField] private SfxManagerConfig coreConfig = default;
	[SerializeField] private SfxConfig defaultSfxConfig = default;
	private List<SfxConfig> sfxConfigs;

	private bool initialized;
	private AudioSource[] sources = default;
	private List<AudioSource> availableSources = default;
	private List<AudioSource> busySources = default;
	private Dictionary<SoundEffect.Clip[], int> lastRandomIndices = default;
	private List<PlayedSoundData> playedSoundDataList = default;

	private void Start() {
		ResourceManager.instance.AddToLoadingQueue(Init, GetType());
		EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
	}

	private void Init() {
		sources = new AudioSource[SOURCE_COUNT];
		for (int i = 0; i < SOURCE_COUNT; i++) {
			// All 32 sources are added as components on the same child object named "SFXSource",
			// which must exist.
			sources[i] = transform.Find("SFXSource").gameObject.AddComponent<AudioSource>();
			sources[i].outputAudioMixerGroup = coreConfig.AudioMixerGroup;
			sources[i].dopplerLevel = 0f;
			sources[i].playOnAwake = false;
		}
		availableSources = new List<AudioSource>(sources);
		busySources = new List<AudioSource>();

		StartCoroutine(UpdateBusySources());

		lastRandomIndices = new Dictionary<SoundEffect.Clip[], int>();

		AddConfig(defaultSfxConfig);
		LoadAudioClips();
		WarmUp();

		playedSoundDataList = new List<PlayedSoundData>();

		initialized = true;
	}

	private void WarmUp() {
		SoundEffect sfx = Get("click");
		// Requires a "click" sound in a config whose Id is "default"; its first clip is played at
		// volume 0.
		PlaySound(sfx.id, GetNextSource(), sfx.clips[0].audioClip, 0);
	}

	private void Update() {
		if (!initialized)
			return;

		UpdateAudioMixerGroup();
		UpdatePlayedSoundDataList();
	}

	private void OnInit() {
		availableSources = new List<AudioSource>(sources);
		busySources = new List<AudioSource>();

		for (int i = 0; i < sources.Length; i++)
			if (sources[i].isPlaying)
				sources[i].Stop();
	}

	public PlayingSoundEffect Play(string id) {
		// Throttle records for this overload use an empty config id, kept apart from those of
		// Play("default", id) even though both search default configs.
		if (!CanPlaySound("", id))
			return null;

		AddPlayedSoundData("", id);

		return Play(Get(id));
	}

	public PlayingSoundEffect Play(string configId, string id) {
		if (!CanPlaySound(configId, id))
			return null;

		// Only the first config with a matching Id is searched, and null is returned when none
		// matches.
		for (int i = 0; i < sfxConfigs.Count; i++) {
			if (sfxConfigs[i].Id == configId) {
				AddPlayedSoundData(configId, id);

				return Play(sfxConfigs[i].Get(id));
			}
		}

		return null;
	}

	public void Stop(PlayingSoundEffect soundEffect) {
		if (soundEffect.source.isPlaying)
			soundEffect.source.Stop();
	}

	public void AddConfig(SfxConfig config) {
		if (sfxConfigs == null)
			sfxConfigs = new List<SfxConfig>();
		sfxConfigs.Add(config);
	}

	private void LoadAudioClips() {
		for (int j = 0; j < sfxConfigs.Count; j++) {
			SoundEffect[] sfxList = sfxConfigs[j].SoundEffects;
			for (int i = 0; i < sfxList.Length; i++) {
				for (int k = 0; k < sfxList[i].clips.Length; k++) {
					LoadAudio(sfxList[i].clips[k].audioClip);
				}
			}
		}
	}

	private SoundEffect Get(string id) {
		for (int i = 0; i < sfxConfigs.Count; i++) {
			if (sfxConfigs[i].Id == "default") {
				SoundEffect fx = sfxConfigs[i].Get(id);
				if (fx != null)
					return fx;
			}
		}
		return null;
	}

	private void UpdateAudioMixerGroup() {
		float lowerValue = 0f;
		if (!Preferences.instance.IsSoundOn())
			lowerValue = -80f;
		coreConfig.AudioMixerGroup.audioMixer.SetFloat("SfxVolume", lowerValue);
	}

	private void UpdatePlayedSoundDataList() {
		if (playedSoundDataList == null)
			return;

		for (int i = 0; i < playedSoundDataList.Count; i++) {
			if (Time.realtimeSinceStartupAsDouble - playedSoundDataList[i].time >= coreConfig.MinSoundRepeatInterval) {
				// Entries older than the interval are dropped, and i-- compensates for the shift
				// after RemoveAt.
				playedSoundDataList.RemoveAt(i);
				i--;
			}
		}
	}

	private IEnumerator UpdateBusySources() {
		WaitForSeconds wait = new WaitForSeconds(BUSY_SOURCES_UPDATE_INTERVAL);

		while (true) {
			for (int i = 0; i < busySources.Count; i++) {
				if (!busySources[i].isPlaying) {
					availableSources.Add(busySources[i]);
					busySources.RemoveAt(i);
					i--;
				}
			}

			yield return wait;
		}
	}

	private PlayingSoundEffect Play(SoundEffect sound, bool extraRandom = false) {
		int index = GetRandomSoundIndex(sound.clips, extraRandom);

		// Final volume is sound volume × clip volume × 0.5 × (1 if sound is on, else 0), e.g. 0.8
		// × 0.5 × 0.5 = 0.2.
		return PlaySound(sound.id, GetNextSource(), sound.clips[index].audioClip, sound.volume * sound.clips[index].volume);
	}

	private AudioSource GetNextSource() {
		AudioSource source = null;

		// Prefers an idle pooled source; with none, it reuses the first busy source that has
		// stopped or is not looping, else the oldest busy one, cutting it off. Moving the pick to
		// the end keeps busySources ordered oldest first by last use.
		if (availableSources.Count > 0) {
			source = availableSources[0];
			availableSources.RemoveAt(0);

			busySources.Add(source);
		} else {
			bool found = false;

			for (int i = 0; i < busySources.Count; i++) {
				if (!busySources[i].isPlaying || !busySources[i].loop) {
					source = busySources[i];
					busySources.RemoveAt(i);
					busySources.Add(source);
					found = true;
					break;
				}
			}

			if (!found) {
				source = busySources[0];
				busySources.RemoveAt(0);
				busySources.Add(source);
			}
		}

		return source;
	}

	private int GetRandomSoundIndex(SoundEffect.Clip[] sounds, bool extraRandom = false) {
		// Without extraRandom any clip may repeat; with it, the last index for each clip array,
		// keyed by reference, is avoided, e.g. with 3 clips after index 1 it rerolls until it gets
		// 0 or 2.
		if (!extraRandom || (sounds.Length < 2))
			return Utils.DRandom.Index(sounds.Length);

		if (!lastRandomIndices.ContainsKey(sounds)) {
			int randomInt = Utils.DRandom.Index(sounds.Length);
			lastRandomIndices.Add(sounds, randomInt);

			return randomInt;
		}

		int lastRandom = lastRandomIndices[sounds];
		int random;
		do {
			random = Utils.DRandom.Index(sounds.Length);
		} while (random == lastRandom);

		lastRandomIndices[sounds] = random;

		return random;
	}

	private bool CanPlaySound(string configId, string soundId) {
		// Only the first record for a config and sound id decides; an expired one is removed and
		// the sound may play.
		for (int i = 0; i < playedSoundDataList.Count; i++) {
			if (playedSoundDataList[i].configId == configId && playedSoundDataList[i].soundId == soundId) {
				if (Time.realtimeSinceStartupAsDouble - playedSoundDataList[i].time >= coreConfig.MinSoundRepeatInterval) {
					playedSoundDataList.RemoveAt(i);
					return true;
				} else {
					return false;
				}
			}
		}
		return true;
	}

	private void AddPlayedSoundData(string configId, string soundId) {
		PlayedSoundData psd = new PlayedSoundData(configId, soundId, Time.realtimeSinceStartupAsDouble);
		playedSoundDataList.Add(psd);
	}

	private static void LoadAudio(AudioClip clip) {
		clip.LoadAudioData();
	}

	private static void LoadAudio(List<AudioClip> clips) {
		for (int i = 0; i < clips.Count; i++) {
			clips[i].LoadAudioData();
		}
	}

	private static float GetMasterVolume() {
		return VOLUME_MULTIPLIER * (Preferences.instance.IsSoundOn() ? 1 : 0);
	}

	private static PlayingSoundEffect PlaySound(string id, AudioSource source, AudioClip sound, float volume) {
		float actualVolume = volume * GetMasterVolume();

		PlayingSoundEffect soundEffect = new PlayingSoundEffect(actualVolume);
		soundEffect.id = id;
		soundEffect.clip = sound;
		soundEffect.source = source;

		// Pitch and loop are reset because pooled sources keep settings from earlier sounds.
		if (source.isPlaying)
			source.Stop();
		source.pitch = 1;
		source.loop = false;
		source.volume = actualVolume;
		source.clip = sound;
		source.Play();

		return soundEffect;
	}

	/// <summary>
	/// Time comes from realtimeSinceStartup, so throttling ignores timeScale.
	/// </summary>
	public class PlayedSoundData {
		public string configId;
		public string soundId;
		public double time;

		public PlayedSoundData(string configId, string soundId, double time) {
			this.configId = configId;
			this.soundId = soundId;
			this.time = time;
		}
	}
}
