/*
 * UI event asking for item particles at a world-space position, given an item id and a particle
 * count.
 */
using UnityEngine;

namespace Events.UI
{
	public class AddItemParticlesWorld : IGameEvent
	{
		public string id;
		public Vector3 position;
		public int particleCount;

		public AddItemParticlesWorld(string id, Vector3 position, int particleCount)
		{
			this.id = id;
			this.position = position;
			this.particleCount = particleCount;
		}
	}
}
