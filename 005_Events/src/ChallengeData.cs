/// <summary>
/// Abstract base for challenge definitions, each supplying its own description text.
/// </summary>
public abstract class ChallengeData
{
	public abstract string GetDescription();
}
