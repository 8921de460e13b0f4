using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class ProgressionConfig : ScriptableObject {
	/* ATTRIBUTES */
	[SerializeField] private int commonLevelCount;
	[SerializeField] private int bonusLevelCount;

	[SerializeField] private int[] uniqueLevels;

	[SerializeField] private int minLevelsPerBonus;
	[SerializeField] private int maxLevelsPerBonus;

	public int CommonLevelCount{
		get{ return commonLevelCount; }
	}
	
	public int BonusLevelCount{
		get{ return bonusLevelCount; }
	}

	public int[] UniqueLevels{
		get{ return uniqueLevels; }
	}

	public int MinLevelsPerBonus{
		get{ return minLevelsPerBonus; }
	}

	public int MaxLevelsPerBonus{
		get{ return maxLevelsPerBonus; }
	}

	[SerializeField] private int overrideLevel = -1;	
	[SerializeField] private int overrideBonusLevel = -1;

	public int RateOfferLevel { get => rateOfferLevel; }
	public int NoAdsOfferLevel { get => noAdsOfferLevel; }

	[SerializeField] private int rateOfferLevel = 4;
	[SerializeField] private int noAdsOfferLevel = 10;
}
