/// <summary>
/// The active colour palette has changed.
/// </summary>
public class PaletteChanged : IGameEvent
{
	
}
