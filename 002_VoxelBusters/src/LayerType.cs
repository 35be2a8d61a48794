/// <summary>
/// The layers of a level map, each value the index of its layer in the map's layers array.
/// </summary>
public enum LayerType
{
	START_END = 0,
	MILESTONE = 1,
	FILLER = 2,
	GROUND_TOP = 3,
	GROUND = 4,
	HAZARD_FILLER = 5,
	PICKABLE = 6,
	HAZARD = 7
}
