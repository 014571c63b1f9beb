/*
 * A recipe asset lists the ingredient pairs that give one product, and each pair compares equal to
 * itself reversed, so a recipe matches whichever mixer holds which ingredient.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// The product that each listed pair of ingredients makes.
    /// </summary>
    public class RecipeData : ScriptableObject
    {
        /// <summary>
        /// A pair of ingredients, equal to the same pair in either order.
        /// </summary>
        [Serializable]
        public struct IngredientCombination : IEquatable<IngredientCombination>
        {
            public IngredientData ingredient1;
            public IngredientData ingredient2;

            public IngredientCombination(IngredientData ingredient1, IngredientData ingredient2)
            {
                this.ingredient1 = ingredient1;
                this.ingredient2 = ingredient2;
            }

            public bool Equals(IngredientCombination other)
            {
                // Both orders are tried, so a pair with its slots swapped still counts as equal.
                return (ingredient1 == other.ingredient1 && ingredient2 == other.ingredient2)
                    || (ingredient1 == other.ingredient2 && ingredient2 == other.ingredient1);
            }

            public override bool Equals(object obj)
            {
                return obj is IngredientCombination other && Equals(other);
            }

            public override int GetHashCode()
            {
                // XOR does not depend on order, so (A, B) and (B, A) hash alike, as equal pairs
                // must; a null slot adds 0, and a pair of one ingredient twice hashes to 0 because
                // A ^ A is 0.
                return (ingredient1 == null ? 0 : ingredient1.GetHashCode()) ^ (ingredient2 == null ? 0 : ingredient2.GetHashCode());
            }
        }

        public List<IngredientCombination> combinationList;
        public ProductData product;
    }
}
