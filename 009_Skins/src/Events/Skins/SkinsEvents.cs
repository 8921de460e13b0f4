/*
 * Defines the game events for skin unlocks, skin changes and the start and end of skin previews.
 * Each event holds readonly fields that are set once in its constructor.
 */
using UnityEngine;

namespace Events.Skins {
    public class SkinUnlocked : IGameEvent {
        public readonly string id;

        public SkinUnlocked(string id) {
            this.id = id;
        }
    }

    public class SkinChanged : IGameEvent {
        public readonly string type;
        /// <summary>
        /// The new skin is sent along with its type.
        /// </summary>
        public readonly UnlockableSkin skin;

        public SkinChanged(string type, UnlockableSkin skin) {
            this.type = type;
            this.skin = skin;
        }
    }

    public class SkinPreviewStart : IGameEvent {
        public readonly string type;

        public SkinPreviewStart(string type) {
            this.type = type;
        }
    }

    /// <summary>
    /// Raised when a preview ends.
    /// </summary>
    public class SkinPreviewEnd : IGameEvent {
    }
}
