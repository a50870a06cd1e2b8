/// <summary>
/// Story difficulty. GameManager.CycleDifficulty steps through the values in this order; Medium is
/// the default.
/// </summary>
public enum GameDifficulty
{
    Easy,
    Medium,
    Hard
}
