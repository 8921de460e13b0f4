/*
 * Game event that carries a player's previous and new colour, both fixed when it is built, for
 * listeners of a colour change.
 */
using UnityEngine;

namespace Events
{
    namespace Game
    {
        public class PlayerColorChange : IGameEvent
        {
            public readonly Color oldColor;
            public readonly Color newColor;

            public PlayerColorChange(Color oldColor, Color newColor)
            {
                this.oldColor = oldColor;
                this.newColor = newColor;
            }
        }
    }
}
