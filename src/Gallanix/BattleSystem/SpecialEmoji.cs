namespace Gallanix.BattleSystem
{
    /// <summary>
    /// The special cards an enemy can be forced to play.
    /// </summary>
    public enum SpecialEmoji
    {
        RUN,
        ASTONISHMENT
    }
}
