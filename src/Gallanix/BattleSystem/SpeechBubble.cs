/*
 * Shows a side's spoken product in a child image and can tween that image to a point and back.
 * Awake records the image's anchored position as the rest position that ResetValues and
 * ReturnEmoji return to, so emojiImage must be set before Awake runs.
 */
using DG.Tweening;
using Gallanix.LabSystem;
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// Shows the emoji a side said; it can fly the emoji off at a hidden opponent and back.
    /// </summary>
    public class SpeechBubble : MonoBehaviour
    {
        public Image emojiImage;

        private Vector2 restPosition;

        private RectTransform EmojiTransform
        {
            get { return (RectTransform)emojiImage.transform; }
        }

        private void Awake()
        {
            restPosition = EmojiTransform.anchoredPosition;
        }

        public void Say(ProductData product)
        {
            emojiImage.sprite = product.sprite;
            emojiImage.gameObject.SetActive(true);
        }

        public void ResetValues()
        {
            EmojiTransform.anchoredPosition = restPosition;
            emojiImage.gameObject.SetActive(false);
        }

        public void SendEmojiHiddenOpponent(Vector2 target)
        {
            // Both moves start from the current anchored position and last 0.25 seconds. Say does
            // not move the image, so a sent emoji stays at the target until ReturnEmoji or
            // ResetValues.
            DOTween.To(() => EmojiTransform.anchoredPosition, position => EmojiTransform.anchoredPosition = position, target, 0.25f);
        }

        public void ReturnEmoji()
        {
            DOTween.To(() => EmojiTransform.anchoredPosition, position => EmojiTransform.anchoredPosition = position, restPosition, 0.25f);
        }
    }
}
