/// <summary>
/// A single purchase unlocks the skin, so any saved progress of 1 or more counts as bought.
/// </summary>
public class SampleSkinChallengeBuy : SampleSkinChallenge {
    public SampleSkinChallengeBuy(string skinType, string skinId) : base(skinType, skinId) {

    }

    public override int GetTargetProgress() {
        // Only 1 purchase is needed to complete this challenge
        return 1;
    }
}
