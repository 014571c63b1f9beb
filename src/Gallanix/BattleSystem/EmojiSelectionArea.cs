/*
 * Fills a container with clickable emoji for the products the player can offer, and forwards
 * clicks through OnPlayerEmojiSelected only while selection is enabled. UpdateEmojiDisplay
 * rebuilds the display from scratch, and it also runs whenever the player-data manager reports
 * updated products between OnEnable and OnDisable. Products infinite in the level get one emoji
 * each, other owned products one per unit, and owned keys are shuffled on each rebuild. Show and
 * Hide slide the panel vertically over half a second.
 */
using System.Collections.Generic;
using UnityEngine;
using TelneRen.Utils;
using TelneRen.Extensions;
using DG.Tweening;
using Gallanix.LabSystem;

namespace Gallanix.BattleSystem
{
    public class EmojiSelectionArea : MonoBehaviour
    {
        /// <summary>
        /// Created in Awake when not assigned in the Inspector, so later listeners need no null
        /// check.
        /// </summary>
        public OnPlayerEmojiSelected OnPlayerEmojiSelected;
        
        public GameObject emojiDisplay;
        public RectTransform decorator;
        /// <summary>
        /// Scratch reference reused while building; it holds only the last emoji created.
        /// </summary>
        Emoji tempEmoji;

        RectTransform _cachedRectTransform;
        
        bool canSelect;


        void Awake()
        {
            if(OnPlayerEmojiSelected == null)
            {
                OnPlayerEmojiSelected = new OnPlayerEmojiSelected();
            }

            _cachedRectTransform = GetComponent<RectTransform>();
        }

        void OnEnable()
        {
            // If the manager does not exist at enable time, no subscription is made and updates
            // are missed until the next enable.
            if (PlayerDataManager.Instance != null)
            {
                PlayerDataManager.Instance.OnProductsUpdated += HandleOnProductsUpdated;
            }
        }

        void OnDisable()
        {
            if (PlayerDataManager.Instance != null)
            {
                PlayerDataManager.Instance.OnProductsUpdated -= HandleOnProductsUpdated;
            }
        }
        
        public void UpdateEmojiDisplay(Dictionary<ProductData, int> emojiInventory)
        {   
            // Old children are removed first so repeated updates never stack emoji.
            Clear();            
            
            List<ProductData> shuffledKeys = new List<ProductData>();
            shuffledKeys.AddRange(emojiInventory.Keys);
            shuffledKeys.Shuffle();

            foreach (ProductData productData in ProductManager.Instance.InfiniteProducts)
            {
                // Level-infinite products absent from the inventory still get one emoji, so they
                // are offered with zero stock.
                if(!emojiInventory.ContainsKey(productData) && !productData.disabled && ProductManager.Instance.IsProductInfiniteInLevel(productData))
                {
                    tempEmoji = EmojiManager.CreateEmojiFromProductData(productData);
                    tempEmoji.SetInteractable(true);
                    tempEmoji.transform.SetParent(emojiDisplay.transform);
                    tempEmoji.transform.localScale = Vector3.one;
                    tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    tempEmoji.OnClick.AddListener(EmojiSelected);
                }
            }

            for (int i = 0; i < shuffledKeys.Count; i++)
            {
                // Disabled products are skipped here, as in the infinite-only loop above.
                if (shuffledKeys[i].disabled)
                    continue;
                if(ProductManager.Instance.IsProductInfiniteInLevel(shuffledKeys[i]))
                {
                    tempEmoji = EmojiManager.CreateEmojiFromProductData(shuffledKeys[i]);
                    tempEmoji.SetInteractable(true);
                    tempEmoji.transform.SetParent(emojiDisplay.transform);
                    tempEmoji.transform.localScale = Vector3.one;
                    tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                    tempEmoji.OnClick.AddListener(EmojiSelected);
                }
                else
                {
                    // One emoji per owned unit: an inventory of {A: 3} with A not infinite adds
                    // three A emoji, and a count of zero adds none.
                    for (int j = 0; j < emojiInventory[shuffledKeys[i]]; j++)
                    {
                        tempEmoji = EmojiManager.CreateEmojiFromProductData(shuffledKeys[i]);
                        tempEmoji.SetInteractable(true);
                        tempEmoji.transform.SetParent(emojiDisplay.transform);
                        tempEmoji.transform.localScale = Vector3.one;
                        tempEmoji.GetComponent<RectTransform>().localPosition = Vector3.zero;
                        tempEmoji.OnClick.AddListener(EmojiSelected);
                    }
                }
            }        
        }

        public void Clear()
        {
            // Destroy takes effect at the end of the frame, so the removed children still count as
            // children for the rest of this frame, including in the rebuild that follows.
            for (int i = emojiDisplay.transform.childCount - 1 ; i >= 0 ; i--)
            {
                Destroy(emojiDisplay.transform.GetChild(i).gameObject);
            }
        }

        public void Hide()
        {
            // Target Y is minus (panel height − decorator height): a 300-high panel with a 60-high
            // decorator slides to y = −240.
            _cachedRectTransform.DOAnchorPosY(-(_cachedRectTransform.sizeDelta.y - decorator.sizeDelta.y) , 0.5f).SetEase(Ease.OutExpo);
        }

        public void Show()
        {
            _cachedRectTransform.DOAnchorPosY(0f, 0.5f).SetEase(Ease.OutExpo);
        }

        public void EnableSelection()
        {
            canSelect = true;
        }

        public void DisableSelection()
        {
            canSelect = false;
        }

        void EmojiSelected(ProductData productData)
        {
            // Listeners stay attached while selection is disabled, so clicks arrive but are
            // dropped here until EnableSelection.
            if (canSelect)
            {
                if(OnPlayerEmojiSelected != null)
                {
                    OnPlayerEmojiSelected.Invoke(productData);
                }
            }   
        }

        void HandleOnProductsUpdated(Dictionary<ProductData, int> productDict)
        {
            UpdateEmojiDisplay(productDict);
        }
    }
}
