/*
 * UI event raised with the id of an absorbed item particle.
 */
namespace Events.UI
{
    public class ItemParticleAbsorbed : IGameEvent
    {
        public readonly string id;

        public ItemParticleAbsorbed(string id)
        {
            this.id = id;
        }
    }
}
