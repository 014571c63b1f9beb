using System.Collections.Generic;
using Gallanix.LabSystem;
using TelneRen.Utils;
using UnityEngine;

/// <summary>
/// On the tutorial's trigger: makes sure the player has the ingredients the tutorial mixes.
/// </summary>
public class AwardMissingIngredients : MonoBehaviour
{
    public List<IngredientData> ingredients;

    /// <summary>
    /// Gives one of each ingredient the player has none of.
    /// </summary>
    public void CheckAndAward()
    {
        foreach (IngredientData ingredient in ingredients)
        {
            if (MonoSingleton<PlayerDataManager>.Instance.GetIngredientCount(ingredient) <= 0)
            {
                MonoSingleton<PlayerDataManager>.Instance.AddIngredient(ingredient, 1);
            }
        }
    }
}
