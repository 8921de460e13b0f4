/// <summary>
/// Binds a challenge to one skin by pack type and skin id; when the base class reports completion,
/// it asks SkinsManager.instance to unlock that skin.
/// </summary>
public abstract class SampleSkinChallenge : SkinChallenge {
    private string skinType;
    private string skinId;

    public SampleSkinChallenge(string skinType, string skinId) {
        this.skinType = skinType;
        this.skinId = skinId;
    }

    protected override void OnFinished() {
        SkinsManager.instance.UnlockSkin(this.skinType, this.skinId);
    }

    public string GetSkinType() {
        return this.skinType;
    }

    public string GetId() {
        return this.skinId;
    }
}
