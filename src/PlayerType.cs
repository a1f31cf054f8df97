/// <summary>
/// A snake's role; its name forms the result text, as in "Pawn wins".
/// </summary>
public enum PlayerType
{
    Master,
    Pawn
}
