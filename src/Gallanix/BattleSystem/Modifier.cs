namespace Gallanix.BattleSystem
{
    /// <summary>
    /// A change to the values a character plays this turn: Multiply multiplies the value,
    /// Substitute replaces it.
    /// </summary>
    public class Modifier
    {
        public enum ModifierType
        {
            Multiply,
            Substitute
        }

        public readonly string id;
        public readonly ModifierType type;
        public readonly float value;

        /// <summary>
        /// Turns left before the modifier retires; it lasts the turn it is added in.
        /// </summary>
        public int remainingTurns = 1;

        public Modifier(string id, ModifierType type, float value)
        {
            this.id = id;
            this.type = type;
            this.value = value;
        }
    }
}
