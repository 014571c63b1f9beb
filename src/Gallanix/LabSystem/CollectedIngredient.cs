using DG.Tweening;
using UnityEngine;

namespace Gallanix.LabSystem
{
    /// <summary>
    /// The icon of a collected ingredient: it flies to the top bar's mixer button, where the
    /// ingredient reaches the inventory, and goes back to its pool.
    /// </summary>
    public class CollectedIngredient : UIIngredient
    {
        public float flightDuration = 1f;

        public void MoveToMixer(IngredientData ingredient)
        {
            SetIngredientData(ingredient);

            RectTransform icon = GetComponent<RectTransform>();
            RectTransform mixerButton = (RectTransform)GameObject.FindGameObjectWithTag("TopBar").GetComponent<TopBarPanel>().mixerButton.transform;
            DOTween.To(() => icon.anchoredPosition, position => icon.anchoredPosition = position, mixerButton.anchoredPosition, flightDuration).SetEase(Ease.InSine);

            AddToInventory(flightDuration);
            CachedPooledObject.Despawn(flightDuration + 0.1f);
        }
    }
}
