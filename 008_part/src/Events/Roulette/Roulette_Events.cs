namespace Events.Roulette {
    /// <summary>
    /// The roulette has been spun.
    /// </summary>
    public class Spin : IGameEvent {
    }
}
