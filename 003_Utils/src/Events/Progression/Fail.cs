/*
 * Progression event for a failed attempt, carrying how far the player got and whether revival is
 * offered.
 */
namespace Events.Progression
{
    public class Fail : IGameEvent
    {
        public readonly int progressPercent;
        public readonly bool canRevive;
        
        public Fail(int progressPercent, bool canRevive=true)
        {
            this.progressPercent = progressPercent;
            this.canRevive = canRevive;
        }
    }
}
