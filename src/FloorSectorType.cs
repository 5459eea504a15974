/// <summary>
/// Kinds of sector a tower floor can be made of, None included.
/// </summary>
public enum FloorSectorType
{
    None,
    Neutrall,
    Destroyable,
    Glue,
    Portal,
    Stone,
    Finish,
    Bonus
}
