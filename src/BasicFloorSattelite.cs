/// <summary>
/// Floor satellite with no behavior of its own, told apart only by its type.
/// </summary>
public class BasicFloorSattelite : FloorSattelite
{
}
