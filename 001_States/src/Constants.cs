/// <summary>
/// Fixed limits for party size, monster count and equipped trinkets.
/// </summary>
public class Constants
{
    public const int MaxPlayerCharacters = 5;
    public const int MaxMonsters = 7;
    public const int MaxEquippedTrinkets = 3;
}
