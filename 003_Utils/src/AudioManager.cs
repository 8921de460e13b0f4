/*
 * Gives static access to the sound-effect and music managers that sit on the same game object as
 * this component, reached through the static instance field.
 */
using DG.Tweening;
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    private static AudioManager instance;
    
    public static SfxManager Sfx
    {
        // Sfx and Music dereference instance, so reading them while it is still null throws.
        get { return instance.sfx; }
    }

    public static MusicManager Music
    {
        get { return instance.music; }
    }

    private SfxManager sfx;
    private MusicManager music;

    private void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);

        // Both managers must be on this same object; GetComponent returns null when one is
        // missing.
        sfx = GetComponent<SfxManager>();
        music = GetComponent<MusicManager>();
    }
}
