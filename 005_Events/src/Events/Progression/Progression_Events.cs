/*
 * Progression game events, each a small class with readonly fields passed through EventManager.
 * They cover loading and skipping levels, adding and spending items, item count changes, adding
 * and changing score, verbal reward tiers, revive and restart.
 */
namespace Events.Progression
{
	public class LoadLevel : IGameEvent
	{
		public readonly LevelManager.LevelType levelType;
		public readonly int levelNumber;

		/// <summary>
		/// levelNum is stored as levelNumber.
		/// </summary>
		public LoadLevel(LevelManager.LevelType levelType, int levelNum)
		{
			this.levelType = levelType;
			this.levelNumber = levelNum;
		}
	}

	public class SkipLevel : IGameEvent
	{
		
	}

	public class AddItem : IGameEvent
	{
		public readonly string id;
		public readonly long count;

		public AddItem(string id, long count)
		{
			this.id = id;
			this.count = count;
		}

		/// <summary>
		/// Lets callers that pass int convert the count to long without casting, then forwards to
		/// the long constructor.
		/// </summary>
		public AddItem(string id, int count) : this(id, (long) count)
		{
			
		}
	}
	
	public class SpendItem : IGameEvent
	{
		public readonly string id;
		public readonly long count;

		public SpendItem(string id, long count)
		{
			this.id = id;
			this.count = count;
		}

		public SpendItem(string id, int count) : this(id, (long) count)
		{
			
		}
	}
	
	public class ItemCountChanged : IGameEvent
	{
		public readonly string id;
		public readonly long count;
		
		public ItemCountChanged(string id, long newCount)
		{
			this.id = id;
			this.count = newCount;
		}
	}

	/// <summary>
	/// ScoreManager multiplies count by its level multiplier and ignores this event while a
	/// challenge is active.
	/// </summary>
	public class AddScore : IGameEvent
	{
		public readonly int count;
		
		public AddScore(int count)
		{
			this.count = count;
		}
	}

	public class ScoreChanged : IGameEvent
	{
		/// <summary>
		/// The total score after the change, as raised by ScoreManager.OnAddScore.
		/// </summary>
		public readonly int score;
		
		public ScoreChanged(int score)
		{
			this.score = score;
		}
	}

	public class VerbalRewardGiven : IGameEvent
	{
		public readonly int tier;
		
		public VerbalRewardGiven(int tier)
		{
			this.tier = tier;
		}
	}

	/// <summary>
	/// The player comes back into the level after a fail.
	/// </summary>
	public class Revive : IGameEvent
	{
		
	}

	/// <summary>
	/// The player asks to play the level again from its start.
	/// </summary>
	public class Restart : IGameEvent
	{
		
	}
}
