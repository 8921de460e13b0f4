/*
 * Singleton that hands out colors for other characters, kept visibly apart from the player's
 * chosen color skin and from each other. On the core init event it builds a pool of color-skin
 * colors that are far enough in Lab space from the current skin. Each GetRandomColor call draws
 * one color, then drops it and every remaining pool color too close to it, so later draws stay
 * distinct from earlier ones.
 */
using System.Collections.Generic;
using UnityEngine;

public class CharacterColorManager : MonoBehaviour
{
    public static readonly Color GRAY = new Color(0.6f, 0.6f, 0.6f);
    public static readonly Color BONUS = new Color(0.8469539f, 0f, 1f);

    public static CharacterColorManager instance;

    private List<Color> availableColors;

    void Awake()
    {
        Singleton.Singleton.SetInstance(this, ref instance);
    }

    void Start()
    {
        EventManager.instance.AddListener<Events.Core.Init>(this, OnInit);
    }

    private void OnInit()
    {
        int skinCount = SkinsManager.instance.GetSkinCount("color");
        // The loop bound is fixed at six skin indices, replacing the count just queried.
        skinCount = 6;
        availableColors = new List<Color>();
        for (int i = 0; i < skinCount; i++)
        {
            // A skin's color is read from the shared material of the first MeshRenderer in its
            // prefab.
            Color curr = SkinsManager.instance.GetCurrentSkin("color").GetPrefab().GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
            Color other = SkinsManager.instance.GetSkin("color", i).GetPrefab().GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
            if (AreColorsDistinct(curr, other))
                availableColors.Add(other);
        }
    }

    public Color GetPlayerSkinColor()
    {
        return SkinsManager.instance.GetCurrentSkin("color").GetPrefab().GetComponentInChildren<MeshRenderer>().sharedMaterial.color;
    }

    public Color GetRandomColor()
    {
        Color color = Utils.DRandom.Random(availableColors);
        availableColors.Remove(color);

        // The drawn color is listed again; List.Remove on it just returns false because it is
        // already gone.
        List<Color> removeColors = new List<Color> { color };

        // Example: with a pool of A, B and C, where B lies within 25 of the drawn A, both A and B
        // leave and only C remains.
        for (int i = 0; i < availableColors.Count; i++)
        {
            if (!AreColorsDistinct(color, availableColors[i]))
                removeColors.Add(availableColors[i]);
        }

        for (int i = 0; i < removeColors.Count; i++)
            availableColors.Remove(removeColors[i]);

        return color;
    }

    public static bool AreColorsDistinct(Color color1, Color color2)
    {
        // The comparison is strictly greater than 25, so colors at exactly distance 25 count as
        // too close.
        return ColorsDistance(color1, color2) > 25f;
    }

    private static float ColorsDistance(Color color1, Color color2)
    {
        Utils.DColor.LABColor lab1 = Utils.DColor.LABColor.FromColor(color1);
        Utils.DColor.LABColor lab2 = Utils.DColor.LABColor.FromColor(color2);
        return Utils.DColor.LABColor.Distance(lab1, lab2);
    }

}
