using System.Collections;
using TelneRen.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// The lab: a chosen ingredient goes into the first empty mixer, and mixing two ingredients
    /// that make a recipe gives its product. The mixers' contents go back to the inventory on
    /// reset, or into the trashcan.
    /// </summary>
    public class LabPanel : MonoBehaviour
    {
        public IngredientPanel ingredentPanel;
        public ProductPanel productPanel;
        /// <summary>
        /// The two mixers, each showing the ingredient it holds.
        /// </summary>
        public Image[] mixers;
        public Button trashcanButton;
        public Trashcan trashcan;

        private IngredientData[] mixerContents = new IngredientData[2];

        private void OnEnable()
        {
            ingredentPanel.OnIngredientSelected += AddToMixer;
        }

        private void OnDisable()
        {
            ingredentPanel.OnIngredientSelected -= AddToMixer;
        }

        /// <summary>
        /// Takes one of the ingredient from the inventory into the first empty mixer.
        /// </summary>
        public void AddToMixer(IngredientData ingredient)
        {
            int mixer = System.Array.IndexOf(mixerContents, null);

            if (mixer < 0 || MonoSingleton<PlayerDataManager>.Instance.GetIngredientCount(ingredient) <= 0)
            {
                return;
            }

            MonoSingleton<PlayerDataManager>.Instance.RemoveIngredient(ingredient, 1);
            SetMixer(mixer, ingredient);
            RefreshIngredients();
        }

        /// <summary>
        /// Turns the mixers' two ingredients into their recipe's product; an unknown pair stays.
        /// </summary>
        public void Mix()
        {
            if (mixerContents[0] == null || mixerContents[1] == null || !MonoSingleton<RecipeManager>.Instance.ContainsCombination(mixerContents[0], mixerContents[1]))
            {
                return;
            }

            MonoSingleton<PlayerDataManager>.Instance.AddProduct(MonoSingleton<RecipeManager>.Instance.GetCombnationProduct(mixerContents[0], mixerContents[1]), 1);
            EmptyMixers();
        }

        /// <summary>
        /// Gives what the mixers hold back to the inventory.
        /// </summary>
        public void ResetMixers()
        {
            foreach (IngredientData ingredient in mixerContents)
            {
                if (ingredient != null)
                {
                    MonoSingleton<PlayerDataManager>.Instance.AddIngredient(ingredient, 1);
                }
            }

            EmptyMixers();
            RefreshIngredients();
        }

        /// <summary>
        /// Throws what the mixers hold away, through the trashcan's lid.
        /// </summary>
        public void TrashMixers()
        {
            trashcan.OpenLid();
            EmptyMixers();
            StartCoroutine(CloseLidCoroutine());
        }

        public void UpdateTrashcanButton()
        {
            trashcanButton.interactable = mixerContents[0] != null || mixerContents[1] != null;
        }

        private IEnumerator CloseLidCoroutine()
        {
            yield return new WaitForSeconds(0.5f);
            trashcan.CloseLid();
        }

        private void SetMixer(int mixer, IngredientData ingredient)
        {
            mixerContents[mixer] = ingredient;
            mixers[mixer].sprite = ingredient == null ? null : ingredient.sprite;
            UpdateTrashcanButton();
        }

        private void EmptyMixers()
        {
            SetMixer(0, null);
            SetMixer(1, null);
        }

        private void RefreshIngredients()
        {
            ingredentPanel.UpdateIngredients(MonoSingleton<PlayerDataManager>.Instance.Ingredients);
        }
    }
}
