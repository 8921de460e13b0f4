/*
 * A named asset of sound effects; Get returns the first effect whose id matches, or null.
 */
using UnityEngine;

public class SfxConfig : ScriptableObject
{
    [SerializeField]
    private string id;
    
    [SerializeField]
    private SoundEffect[] soundEffects;

    public string Id
    {
        get { return id; }
    }

    public SoundEffect[] SoundEffects
    {
        get { return soundEffects; }
    }

    /// <summary>
    /// Linear scan, so an earlier entry with a duplicate id hides the later ones.
    /// </summary>
    public SoundEffect Get(string id)
    {
        for (int i = 0; i < soundEffects.Length; i++)
        {
            if (soundEffects[i].id == id)
            {
                return soundEffects[i];
            }
        }

        return null;
    }
}
