/*
 * Binds one product to a button. SetProductData stores the product and shows its sprite, and every
 * button click raises OnClick with the stored product.
 */
using Gallanix.LabSystem;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// A clickable emoji card showing its product; a click raises OnClick with the product.
    /// </summary>
    public class Emoji : MonoBehaviour
    {
        public Image image;
        public Button button;

        public UnityEvent<ProductData> OnClick = new UnityEvent<ProductData>();

        private ProductData productData;

        private void Awake()
        {
            // The lambda reads productData at click time, so a product set after Awake is the one
            // sent. Before any product is set, null is sent.
            button.onClick.AddListener(() => OnClick.Invoke(productData));
        }

        public void SetProductData(ProductData product)
        {
            productData = product;
            image.sprite = product.sprite;
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
        }
    }
}
