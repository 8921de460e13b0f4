/*
 * An event carrying a key count, stored as a readonly integer.
 */
using UnityEngine;

namespace Events.ChestRoom {
	public class KeyCountChanged : IGameEvent {
		public readonly int keyCount;

		public KeyCountChanged(int keyCount) {
			this.keyCount = keyCount;
		}
	}
}
