namespace Events
{
    namespace Game
    {
        /// <summary>
        /// Sent on the player's first move of a level.
        /// </summary>
        public class PlayerStart : IGameEvent
        {
        }

        /// <summary>
        /// Sent when the player knocks a rival down.
        /// </summary>
        public class PlayerKnockOutEnemy : IGameEvent
        {
        }
    }
}
