using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// The lab's ingredient shelf: one item per owned ingredient, showing its count. Choosing an
    /// item raises OnIngredientSelected.
    /// </summary>
    public class IngredientPanel : MonoBehaviour
    {
        /// <summary>
        /// An item with an Image for the ingredient, a Text for the count and a Button.
        /// </summary>
        public GameObject itemPrefab;
        public Transform itemHolder;

        public Action<IngredientData> OnIngredientSelected;

        public void UpdateIngredients(Dictionary<IngredientData, int> ingredients)
        {
            for (int i = itemHolder.childCount - 1; i >= 0; i--)
            {
                DestroyImmediate(itemHolder.GetChild(i).gameObject);
            }

            foreach (KeyValuePair<IngredientData, int> ingredient in ingredients)
            {
                if (ingredient.Value <= 0)
                {
                    continue;
                }

                GameObject item = Instantiate(itemPrefab, itemHolder, false);
                item.GetComponent<Image>().sprite = ingredient.Key.sprite;
                item.GetComponentInChildren<Text>().text = ingredient.Value.ToString();

                IngredientData selected = ingredient.Key;
                item.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (OnIngredientSelected != null)
                    {
                        OnIngredientSelected(selected);
                    }
                });
            }
        }
    }
}
