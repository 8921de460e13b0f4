/// <summary>
/// Tracks progress toward a subclass-defined target: SetProgress caps values at or above it to the
/// target and calls OnFinished only on the first such call, guarded by the finished flag.
/// </summary>
public abstract class SkinChallenge {
    private int progress;
    private bool finished;

    public abstract int GetTargetProgress();

    protected abstract void OnFinished();

    public SkinChallenge() {
        this.progress = 0;
        this.finished = false;
    }

    public int GetProgress() {
        return this.progress;
    }

    public void SetProgress(int progress) {
        this.progress = progress;
        if (this.progress >= GetTargetProgress()) {
            this.progress = GetTargetProgress();
            if (!this.finished) {
                this.finished = true;
                OnFinished();
            }
        }
    }
}
