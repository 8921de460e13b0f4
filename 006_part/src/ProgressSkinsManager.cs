/*
 * Works out progress toward the next locked special skin in the first skin pack from the current
 * level number. On Start it registers itself as the shared instance, queues an empty Init with the
 * resource loader, and answers two messages with the page index and with skin availability.
 */
using System.Collections.Generic;
using UnityEngine;

public class ProgressSkinsManager : MonoBehaviour
{
	public static ProgressSkinsManager instance;

	const bool ENABLED = true;

	[SerializeField] ProgressSkinsConfig config;

	void Start ()
	{
		Singleton.Singleton.SetInstance(this, ref instance);

		ResourceManager.instance.AddToLoadingQueue(Init, GetType().ToString());

		MessageManager.instance.Listen("ProgressSkinsPageIndex", () => GetSkinsPageIndex());
		MessageManager.instance.Listen("IsAnyProgressSkinAvailable", () => IsAnySpecialSkinAvailable());
	}

	void Init ()
	{

	}

	public float GetSpecialSkinProgress (int levelOffset = 0)
	{
		if (levelOffset == 0 && IsSpecialSkinReady())
			return 1;

		// With 7 levels per skin, level 5 gives (5-1)%7/7 = 4/7, and level 8 with offset -1 gives
		// 6/7, the value just before a cycle completes.
		return (LevelManager.instance.GetLevelNumber() + levelOffset - 1) % config.LevelsPerSkin / ((float) config.LevelsPerSkin);
	}

	public bool IsSpecialSkinReady ()
	{
		if (!IsAnySpecialSkinAvailable())
			return false;

		int levelNumber = LevelManager.instance.GetLevelNumber();

		// Level 8 with 7 per skin gives (8-1)%7 == 0, so it is ready; level 1 is excluded.
		return (levelNumber > 1 && (levelNumber - 1) % config.LevelsPerSkin == 0);
	}

	public bool IsEnabled ()
	{
		return ENABLED;
	}

	public bool IsAnySpecialSkinAvailable ()
	{
		if (!SkinsMenuPagesManager.instance)
			return false;

		return SkinsMenuPagesManager.instance.IsAnySpecialSkinLocked(SkinsManager.instance.GetSkinPackId(0), 0);
	}

	public string GetCurrentSkinId ()
	{
		if (!IsAnySpecialSkinAvailable())
			return "none";

		int levelNumber = LevelManager.instance.GetLevelNumber();
		List<string> skinIds = SkinsMenuPagesManager.instance.GetLockedSpecialSkins(SkinsManager.instance.GetSkinPackId(0), 0);
		// Level 8 or 15 with 7 per skin gives index 0 or 1; the modulo below wraps past the end of
		// the locked list.
		int skinIndex = (levelNumber - 2) / config.LevelsPerSkin;

		return skinIds[skinIndex % skinIds.Count];
	}

	public int GetSkinsPageIndex ()
	{
		return config.SkinsPageIndex;
	}

	public int GetSkinsPageCount ()
	{
		return 1;
	}
}
