using UnityEngine;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// An emoji card: the player's are mixed in the lab, the enemies' are their moves.
    /// </summary>
    public class ProductData : ScriptableObject
    {
        public string ID;
        public Sprite sprite;
        public int value;
        /// <summary>
        /// Entry n makes the product infinite in "Level-n".
        /// </summary>
        public bool[] infiniteInLevel;
        public bool disabled;

        public virtual int GetValue()
        {
            return value;
        }

        public string GetName()
        {
            return name;
        }
    }
}
