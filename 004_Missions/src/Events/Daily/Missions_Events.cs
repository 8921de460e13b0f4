namespace Events.Daily.Missions {
    /// <summary>
    /// A daily mission's progress has changed.
    /// </summary>
    public class MissionProgress : IGameEvent {
    }

    /// <summary>
    /// A daily mission has reached its target.
    /// </summary>
    public class MissionComplete : IGameEvent {
    }
}
