/*
 * Holds an asset listing music tracks, each with its clip and playback settings, which the music
 * manager looks up by id.
 */
using UnityEngine;

public class MusicConfig : ScriptableObject
{
    [SerializeField]
    private MusicTrack[] musicTracks;

    public MusicTrack[] MusicTracks
    {
        get { return musicTracks; }
    }

    /// <summary>
    /// Linear scan that returns the first track whose id matches, so a later duplicate id is never
    /// returned; returns null when nothing matches.
    /// </summary>
    public MusicTrack Get(string id)
    {
        for (int i = 0; i < musicTracks.Length; i++)
        {
            if (musicTracks[i].id == id)
            {
                return musicTracks[i];
            }
        }

        return null;
    }
}

[System.Serializable]
public class MusicTrack
{
    public string id;
    public AudioClip clip;
    /// <summary>
    /// Extra realtime seconds of silence after the previous track fades out, before this one
    /// starts.
    /// </summary>
    public float silentDuration = 0;
    public float volume = 0.5f;
    public bool loop = true;
    public float fadeInDuration = 0.25f;
}
