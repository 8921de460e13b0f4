/*
 * Serialized settings: levels per progress-skin cycle (default 7) and the skins menu page index
 * (default 2).
 */
using UnityEngine;

public class ProgressSkinsConfig : ScriptableObject
{
	public int LevelsPerSkin
	{
		get
		{
			return levelsPerSkin;
		}
	}

	public int SkinsPageIndex
	{
		get
		{
			return skinsPageIndex;
		}
	}
	
	[SerializeField] int levelsPerSkin = 7;
	[SerializeField] int skinsPageIndex = 2;
}
