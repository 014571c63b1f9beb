using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// An ingredient the monsters drop and the lab mixes.
    /// </summary>
    public class IngredientData : ScriptableObject
    {
        public enum Category
        {
            SWEET,
            SOUR,
            SPICY
        }

        public string ID;
        public Sprite sprite;
        /// <summary>
        /// A deactivated ingredient is found only by ID, and only when asked for.
        /// </summary>
        public bool deactivated;
        /// <summary>
        /// Entry n - 1 excludes the ingredient from level n.
        /// </summary>
        public List<bool> excludedInLevels;
    }
}
