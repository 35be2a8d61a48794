/// <summary>
/// What LevelObjectButtonSounds.Instance hands out. The level buttons' sounds are played by
/// LevelObjectButtonSounds itself and nothing reads a member of this, so it has none.
/// </summary>
public class UIButtonSounds
{
}
