/*
 * Loads RecipeData assets from the Resources folder "Recipes" and maps each ingredient combination
 * listed in a recipe to that recipe's product. Lookups go through CombinationDict, which loads
 * when its backing field is null, so queries work before Init runs.
 */
using UnityEngine;
using System.Collections.Generic;
using TelneRen.Utils;
using Gallanix.BattleSystem;

namespace Gallanix.LabSystem
{
    public class RecipeManager : MonoSingleton<RecipeManager>
    {
        private List<RecipeData> _recipeList;
        private Dictionary<RecipeData.IngredientCombination, ProductData> _combinationDict;
        private bool recipesLoaded = false;

        public List<RecipeData> RecipeList
        {
            get
            {
                // This checks for null rather than recipesLoaded, so setting RecipeList to null
                // forces a reload on the next read.
                if(_recipeList == null)
                {
                    LoadRecipes();
                }
                return _recipeList;
            }
            set
            {
                _recipeList = value;
            }
        }
        public Dictionary<RecipeData.IngredientCombination, ProductData> CombinationDict
        {
            get
            {
                if(_combinationDict == null)
                {
                    LoadRecipes();
                }
                return _combinationDict;
            }
            set
            {
                _combinationDict = value;
            }
        }

        public override void Init()
        {
            base.Init();

            if(!recipesLoaded)
            {
                LoadRecipes();
            }
        }


        // We've kept this public in case it is needed in the future.
        public bool ContainsCombination(IngredientData ingredient1, IngredientData ingredient2)
        {
            return CombinationDict.ContainsKey(new RecipeData.IngredientCombination(ingredient1, ingredient2));
        }

        /// <summary>
        /// The indexer throws KeyNotFoundException for a pair with no recipe; ContainsCombination
        /// can check first.
        /// </summary>
        public ProductData GetCombnationProduct(IngredientData ingredient1, IngredientData ingredient2)
        {
            return CombinationDict[new RecipeData.IngredientCombination(ingredient1, ingredient2)];
        }

        private void LoadRecipes()
        {
            if(_recipeList == null)
            {
                _recipeList = new List<RecipeData>();
            }

            if(_combinationDict == null)
            {
                _combinationDict = new Dictionary<RecipeData.IngredientCombination, ProductData>();
            }
            // Both collections are cleared, so a reload does not keep entries from earlier loads.
            _combinationDict.Clear();
            _recipeList.Clear();

            RecipeData[] loadedRecipes = Resources.LoadAll<RecipeData>("Recipes");
            foreach(RecipeData loadedRecipe in loadedRecipes)
            {
                if(!_recipeList.Contains(loadedRecipe))
                {
                    _recipeList.Add(loadedRecipe);
                }

                foreach(RecipeData.IngredientCombination combination in loadedRecipe.combinationList)
                {
                    // The first recipe to claim a combination keeps it, and each later claim is
                    // logged and dropped. The warning reads through CombinationDict, which is
                    // already non-null here, so it does not trigger a nested load.
                    if(!_combinationDict.ContainsKey(combination))
                    {
                        _combinationDict.Add(combination, loadedRecipe.product);
                    }
                    else
                    {
                        Debug.LogWarning($"Can't add combination: {combination.ingredient1.name}+{combination.ingredient2.name}={loadedRecipe.product.name}, because combination {combination.ingredient1.name}+{combination.ingredient2.name}={CombinationDict[combination].name} is already present.");
                    }
                }
            }

            recipesLoaded = true;
        }
    }
}
