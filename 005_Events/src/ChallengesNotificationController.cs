/*
 * Shows a challenge notification once the player reaches level 20 and has never played a
 * challenge, and hides it again after any challenge has been played. Update polls both managers
 * every frame. The showing flag keeps Appear and Disappear from firing again on every frame.
 */
using UnityEngine;

public class ChallengesNotificationController : MonoBehaviour 
{
	private AnimatedUiElement animatedElement;
	private bool showing;

	private const int MIN_LEVEL = 20;

	private CanvasGroup canvasGroup;
	
	
	// Use this for initialization
	void Start () 
	{
		this.animatedElement = this.GetComponent<AnimatedUiElement>();
		this.animatedElement.Disappear(false);
		
		this.canvasGroup = this.GetComponent<CanvasGroup>();
		this.canvasGroup.alpha = 0;
		
		this.showing = false;
	}
	
	// Update is called once per frame
	void Update () 
	{
		bool bgm = ChallengesManager.instance.HasAnyChallengeBeenPlayed();
		
		if (!this.showing && LevelManager.instance.GetLevelNumber() >= MIN_LEVEL && !bgm)
		{
			this.canvasGroup.alpha = 1;
			this.animatedElement.Appear(false);
			this.showing = true;
		}
		else if (this.showing && bgm)
		{
			this.animatedElement.Disappear(false);
			this.canvasGroup.alpha = 0;
			this.showing = false;
		}
	}

	/// <summary>
	/// Same condition as the show branch in Update, but it ignores the showing flag and needs no
	/// component instance.
	/// </summary>
	public static bool ShouldShow()
	{
		bool bgm = ChallengesManager.instance.HasAnyChallengeBeenPlayed();
		return LevelManager.instance.GetLevelNumber() >= MIN_LEVEL && !bgm;
	}
}
