/*
 * Shows the player's product inventory as emoji icons inside a panel that slides up and down.
 * Start builds the icons and collapses the panel. While the panel is enabled, every
 * OnProductsUpdated event from PlayerDataManager rebuilds the icons, and Show also rebuilds them
 * before sliding up. Each rebuild destroys the old children of emojiDisplay, then adds one icon
 * for each product that is infinite in the current level, then one icon per owned unit of every
 * other product except the plunger.
 */
using Gallanix.BattleSystem;
using DG.Tweening;
using TelneRen.Utils;
using System.Collections.Generic;
using UnityEngine;

namespace Gallanix.LabSystem
{
    public class ProductPanel : OptimizedGameObject
    {
        public GameObject emojiDisplay;
        public RectTransform decorator;
        public ProductData plungerProductData;
        public RectTransform panelArrows;
        public AudioClip showSFX;
        public AudioClip hideSFX;

        private Emoji tempEmoji;

        /// <summary>
        /// Set once the application starts quitting, so that OnDisable no longer reaches for the
        /// PlayerDataManager singleton during shutdown.
        /// </summary>
        private bool quitting;

        private void Start()
        {
            UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
            // Hide tweens rather than snaps, so the panel slides down over 0.5 seconds when the
            // scene starts and the hide sound plays.
            Hide();
        }

        private void OnEnable()
        {
            MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated += OnProductsUpdated;
        }

        private void OnDisable()
        {
            if (!quitting)
            {
                MonoSingleton<PlayerDataManager>.Instance.OnProductsUpdated -= OnProductsUpdated;
            }
        }

        private void OnApplicationQuit()
        {
            quitting = true;
        }

        public void UpdateEmojiDisplay(Dictionary<ProductData, int> emojiInventory)
        {
            // First, clear the display before the next update.
            Clear();

            // Cache the products before iterating.
            List<ProductData> products = new List<ProductData>();
            products.AddRange(emojiInventory.Keys);

            // Add Infinite Emojis
            foreach (ProductData infiniteProduct in MonoSingleton<ProductManager>.Instance.InfiniteProducts)
            {
                // An infinite product gets exactly one icon, whatever count the inventory holds.
                // These icons are parented first, so they come before the counted ones in the
                // child order.
                if (MonoSingleton<ProductManager>.Instance.IsProductInfiniteInLevel(infiniteProduct))
                {
                    tempEmoji = EmojiManager.CreateEmojiFromProductData(infiniteProduct);
                    tempEmoji.SetInteractable(true);
                    // SetParent keeps the world transform by default, so scale and local position
                    // are reset afterwards to (1,1,1) and the display's origin.
                    tempEmoji.transform.SetParent(emojiDisplay.transform);
                    tempEmoji.transform.localScale = Vector3.one;
                    tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                }
            }

            // Check every product to see how many are in the current emoji inventory and add that many emojis.
            // Skip if the product is infinite
            foreach (ProductData data in products)
            {
                // Infinite products already got their single icon above, so they are skipped here
                // to avoid a second copy.
                if (MonoSingleton<ProductManager>.Instance.IsProductInfiniteInLevel(data))
                {
                    continue;
                }

                // Skip the plunger.
                if (data != plungerProductData && emojiInventory[data] > 0)
                {
                    // One icon per unit: a count of 3 gives three identical icons, and a count of
                    // 0 or less gives none.
                    for (int i = 0; i < emojiInventory[data]; i++)
                    {
                        tempEmoji = EmojiManager.CreateEmojiFromProductData(data);
                        tempEmoji.SetInteractable(true);
                        tempEmoji.transform.SetParent(emojiDisplay.transform);
                        tempEmoji.transform.localScale = Vector3.one;
                        tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    }
                }
            }
        }

        public void Clear()
        {
            // Walks from the last child to the first. Unity's Destroy only takes effect at the end
            // of the frame, so the old icons still sit beside the new ones until then.
            for (int i = emojiDisplay.transform.childCount - 1; i >= 0; i--)
            {
                Destroy(emojiDisplay.transform.GetChild(i).gameObject);
            }
        }

        public void ToggleHideShow(bool show)
        {
            if (show)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        public void Hide()
        {
            // Drops the panel by its height minus the decorator's height, so only the decorator
            // strip stays visible. For example, a 300-high panel with a 40-high decorator ends at
            // Y = -260.
            CachedRectTransform.DOAnchorPosY(-(CachedRectTransform.sizeDelta.y - decorator.sizeDelta.y), 0.5f).SetEase(Ease.OutExpo);
            // Kills any running arrow tween first, so that toggling mid-animation does not leave
            // two rotations fighting over the arrows.
            DOTween.Kill(panelArrows);
            panelArrows.DOLocalRotate(new Vector3(0, 0, 180f), 0.5f).SetEase(Ease.OutExpo);
            CachedAudioSource.Play(hideSFX);
        }

        public void Show()
        {
            // Rebuilds from the current Products before sliding up, so the panel is up to date
            // even if no update event arrived while it was hidden.
            UpdateEmojiDisplay(MonoSingleton<PlayerDataManager>.Instance.Products);
            CachedRectTransform.DOAnchorPosY(0, 0.5f).SetEase(Ease.OutExpo);
            DOTween.Kill(panelArrows);
            panelArrows.DOLocalRotate(new Vector3(0, 0, 0), 0.5f).SetEase(Ease.OutExpo);
            CachedAudioSource.Play(showSFX);
        }

        private void OnProductsUpdated(Dictionary<ProductData, int> productDict)
        {
            UpdateEmojiDisplay(productDict);
        }
    }
}
