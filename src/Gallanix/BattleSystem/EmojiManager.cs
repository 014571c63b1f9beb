using Gallanix.LabSystem;
using UnityEngine;

namespace Gallanix.BattleSystem
{
    public static class EmojiManager
    {
        /// <summary>
        /// Makes a new emoji item from the prefab in Resources and gives it the product.
        /// </summary>
        public static Emoji CreateEmojiFromProductData(ProductData productData)
        {
            Emoji emoji = Object.Instantiate(Resources.Load<Emoji>("UI/Emoji"));
            emoji.SetProductData(productData);
            return emoji;
        }
    }
}
