/*
 * Progression event for a won level, carrying a reward, a perfect flag and a perfect-run reward,
 * all defaulting to zero or false.
 */
namespace Events.Progression
{
    public class Win : IGameEvent
    {
        public readonly int reward;
        public readonly bool perfect;
        public readonly int perfectReward;
        
        public Win(int reward=0, bool perfect=false, int perfectReward =0)
        {
            this.reward = reward;
            this.perfect = perfect;
            this.perfectReward = perfectReward;
        }
    }
}
