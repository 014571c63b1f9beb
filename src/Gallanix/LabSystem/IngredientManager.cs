/*
 * Loads IngredientData assets from the Resources folder "Ingredients" and splits them into an
 * active list and ID dictionary, a dictionary of deactivated ingredients by ID, and per-level
 * lists for levels 1 to 3. Init and the three public getters load on first use.
 * GetRandomIngredient, GetRandomIngredientForLevel and GetIngredientFromID do not load, so one of
 * the others must run first. The object is kept across scene loads.
 */
using UnityEngine;
using System.Collections.Generic;
using TelneRen.Utils;
using Gallanix.BattleSystem;

namespace Gallanix.LabSystem
{
    public class IngredientManager : MonoSingleton<IngredientManager>
    {
        private List<IngredientData> ingredientList;
        private Dictionary<string, IngredientData> ingredientDict;
        /// <summary>
        /// Keys 1 to 3 are created only once at least one active ingredient loads; each list holds
        /// the active ingredients not excluded from that level.
        /// </summary>
        private Dictionary<int, List<IngredientData>> ingredientsPerLevelDict;
        private Dictionary<IngredientData.Category, List<IngredientData>> ingredientsByCatDict;
        /// <summary>
        /// Searched by GetIngredientFromID only when the caller passes includeDeactivated.
        /// </summary>
        private Dictionary<string, IngredientData> deactivatedIngredients;

        private bool ingredientsLoaded = false;

        public override void Init()
        {
            base.Init();

            if (!ingredientsLoaded)
            {
                LoadIngredients();
            }

            DontDestroyOnLoad(gameObject);
        }

        public List<IngredientData> GetIngredientList()
        {
            if (!ingredientsLoaded)
            {
                LoadIngredients();
            }

            return ingredientList;
        }

        /// <summary>
        /// A level with no key, for example 0 or 4, falls back to the full active list; an existing
        /// but empty level list is returned as it is.
        /// </summary>
        public List<IngredientData> GetIngredientListForLevel(int level)
        {
            if (!ingredientsLoaded)
            {
                LoadIngredients();
            }

            if (ingredientsPerLevelDict.ContainsKey(level))
            {
                return ingredientsPerLevelDict[level];
            }
            else
            {
                return GetIngredientList();
            }
        }

        public Dictionary<string, IngredientData> GetIngredientDictionary()
        {
            if (!ingredientsLoaded)
            {
                LoadIngredients();
            }

            return ingredientDict;
        }

        public IngredientData GetRandomIngredient()
        {
            // Unity's integer Random.Range excludes its upper bound, so each index from 0 to
            // Count-1 can be picked.
            return ingredientList[Random.Range(0, ingredientList.Count)];
        }

        /// <summary>
        /// Like GetRandomIngredient, this relies on a load having already happened. A level whose
        /// list is empty gets a random ingredient from the full active list.
        /// </summary>
        public IngredientData GetRandomIngredientForLevel(int level)
        {
            if (ingredientsPerLevelDict.ContainsKey(level) && ingredientsPerLevelDict[level].Count > 0)
            {
                return ingredientsPerLevelDict[level][Random.Range(0, ingredientsPerLevelDict[level].Count)];
            }
            else
            {
                return GetRandomIngredient();
            }
        }

        /// <summary>
        /// Active IDs are checked first, then deactivated ones if asked for; an ID in neither gives
        /// null.
        /// </summary>
        public IngredientData GetIngredientFromID(string ingredientId, bool includeDeactivated = false)
        {
            if (ingredientDict.ContainsKey(ingredientId))
            {
                return ingredientDict[ingredientId];
            }
            else if (includeDeactivated && deactivatedIngredients.ContainsKey(ingredientId))
            {
                return deactivatedIngredients[ingredientId];
            }

            return null;
        }

        /// <summary>
        /// Every collection is replaced, so a reload starts from nothing.
        /// </summary>
        private void LoadIngredients()
        {
            ingredientList = new List<IngredientData>();
            ingredientDict = new Dictionary<string, IngredientData>();
            ingredientsPerLevelDict = new Dictionary<int, List<IngredientData>>();
            deactivatedIngredients = new Dictionary<string, IngredientData>();

            // Load ingredients
            IngredientData[] loadedIngredients = Resources.LoadAll<IngredientData>("Ingredients");

            // Top-up ingredients
            for (int i = 0; i < loadedIngredients.Length; i++)
            {
                // Check if its deactivated
                if (loadedIngredients[i].deactivated)
                {
                    // With duplicate IDs among deactivated assets, the first one loaded is kept.
                    if (!deactivatedIngredients.ContainsKey(loadedIngredients[i].ID))
                    {
                        deactivatedIngredients.Add(loadedIngredients[i].ID, loadedIngredients[i]);
                    }

                    continue;
                }

                // Handle Activated Ingredients
                if (!ingredientDict.ContainsKey(loadedIngredients[i].ID))
                {
                    ingredientList.Add(loadedIngredients[i]);
                    ingredientDict.Add(loadedIngredients[i].ID, loadedIngredients[i]);
                }

                for (int j = 1; j <= 3; j++)
                {
                    if (!ingredientsPerLevelDict.ContainsKey(j))
                    {
                        ingredientsPerLevelDict.Add(j, new List<IngredientData>());
                    }

                    // Flag j-1 belongs to level j, and a null or shorter list means not excluded.
                    // Example: excludedInLevels [false, true] puts the ingredient in levels 1 and
                    // 3 but not 2.
                    if (loadedIngredients[i].excludedInLevels != null && j <= loadedIngredients[i].excludedInLevels.Count && loadedIngredients[i].excludedInLevels[j - 1])
                    {
                        continue;
                    }
                    
                    ingredientsPerLevelDict[j].Add(loadedIngredients[i]);
                }
            }

            // Set only after every collection is filled, so the getters' checks skip later
            // reloads.
            ingredientsLoaded = true;
        }
    }
}
