/*
 * Exercises the lab side of the game: the ingredient, product and recipe managers read from
 * resource data, the player inventory with its events and clamping, the debug key shortcuts, the
 * product panel's show and hide animation, mixing in the lab, and the pooled collected-ingredient
 * icon. Most tests go through the managers' Instance singletons, which the base constructor's
 * reset returns to a clean state. Time-based steps advance the engine with EngineHost.Run and then
 * assert on the state reached by that moment.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using TelneRen.Pooling;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Gallanix.Tests
{
    public class LabTests : EngineTest
    {
        /// <summary>
        /// Passing true also returns deactivated ingredients; the first test expects ingredient_6
        /// to come back only with that flag.
        /// </summary>
        private static IngredientData Ingredient(string id) => IngredientManager.Instance.GetIngredientFromID(id, true);
        private static ProductData Product(string id) => ProductManager.Instance.GetProductFromId(id);
        /// <summary>
        /// IDs are sorted, so level lists compare the same whatever order the manager returns.
        /// </summary>
        private static string[] Names(IEnumerable<IngredientData> ingredients) => ingredients.Select(i => i.ID).OrderBy(i => i).ToArray();

        [Fact]
        public void IngredientManagerServesLevelsAndHidesDeactivatedOnes()
        {
            IngredientManager manager = IngredientManager.Instance;
            // Each level expects a different subset of the five active ingredients. Level 1 leaves
            // out ingredient_3 and ingredient_5, and level 2 leaves out ingredient_2 and
            // ingredient_5.
            Assert.Equal(new[] { "ingredient_1", "ingredient_2", "ingredient_4" }, Names(manager.GetIngredientListForLevel(1)));
            Assert.Equal(new[] { "ingredient_1", "ingredient_3", "ingredient_4" }, Names(manager.GetIngredientListForLevel(2)));
            Assert.Equal(new[] { "ingredient_1", "ingredient_2", "ingredient_3", "ingredient_5" }, Names(manager.GetIngredientListForLevel(3)));
            // Level 7 is expected to offer all five active ingredients.
            Assert.Equal(5, manager.GetIngredientListForLevel(7).Count);

            // ingredient_6 is hidden from the default lookup and from the dictionary, but it still
            // exists and is marked deactivated.
            Assert.Null(manager.GetIngredientFromID("ingredient_6"));
            Assert.True(manager.GetIngredientFromID("ingredient_6", true).deactivated);
            Assert.DoesNotContain("ingredient_6", manager.GetIngredientDictionary().Keys);

            // Thirty draws give repeated chances for a random pick to fall outside level 2's list.
            for (int i = 0; i < 30; i++)
                Assert.Contains(manager.GetRandomIngredientForLevel(2), manager.GetIngredientListForLevel(2));
        }

        [Fact]
        public void ALevelWithEveryIngredientExcludedStillGivesARandomOne()
        {
            foreach (IngredientData ingredient in Resources.LoadAll<IngredientData>("Ingredients"))
                ingredient.excludedInLevels = new List<bool> { true };
            Assert.Empty(IngredientManager.Instance.GetIngredientListForLevel(1));
            // With the level list empty, the random pick is still expected to return an
            // ingredient, taken from the full list.
            Assert.Contains(IngredientManager.Instance.GetRandomIngredientForLevel(1), IngredientManager.Instance.GetIngredientList());
        }

        [Fact]
        public void ProductManagerReadsInfiniteProductsFromTheLevelScene()
        {
            ProductManager manager = ProductManager.Instance;
            // Nine products are expected, three of them infinite in some level; before any level
            // scene loads, emoji_1 is not infinite.
            Assert.Equal(9, manager.ProductDataList.Count);
            Assert.Equal(3, manager.InfiniteProducts.Count);
            Assert.Equal(PlayerProductData.Category.ENABLE, ((PlayerProductData)Product("emoji_3")).category);
            Assert.Null(Product("emoji_99"));
            Assert.False(manager.IsProductInfiniteInLevel(Product("emoji_1")));

            // Loading Level-0 makes emoji_1 and emoji_3 infinite. Loading Level-2 then clears
            // both, leaving emoji_9 infinite and emoji_2 not. The manager is expected to follow
            // the active scene.
            SceneManager.LoadScene("Level-0");
            Assert.True(manager.IsProductInfiniteInLevel(Product("emoji_1")));
            Assert.True(manager.IsProductInfiniteInLevel(Product("emoji_3")));

            SceneManager.LoadScene("Level-2");
            Assert.False(manager.IsProductInfiniteInLevel(Product("emoji_1")));
            Assert.False(manager.IsProductInfiniteInLevel(Product("emoji_3")));
            Assert.True(manager.IsProductInfiniteInLevel(Product("emoji_9")));
            Assert.False(manager.IsProductInfiniteInLevel(Product("emoji_2")));
        }

        [Fact]
        public void RecipeManagerMixesPairsAndIgnoresASecondRecipeForAPair()
        {
            string duplicate = Path.Combine(System.AppContext.BaseDirectory, "Resources", "Recipes", "ZzDuplicate.json");
            // The extra recipe file sits in the Resources/Recipes folder beside the test binaries
            // and pairs the same two ingredients as an existing recipe.
            File.WriteAllText(duplicate, "{\"type\":\"Gallanix.LabSystem.RecipeData\",\"combinationList\":[{\"ingredient1\":\"Ingredients/Salt\",\"ingredient2\":\"Ingredients/Sugar\"}],\"product\":\"Products/PlayerProducts/Run\"}");
            try
            {
                RecipeManager recipes = RecipeManager.Instance;
                IngredientData sugar = Ingredient("ingredient_1"), salt = Ingredient("ingredient_2"), lemon = Ingredient("ingredient_5");
                Assert.Equal("emoji_1", recipes.GetCombnationProduct(sugar, salt).ID);
                // Swapping the two ingredients gives the same product, so pair lookup does not
                // depend on order.
                Assert.Equal("emoji_1", recipes.GetCombnationProduct(salt, sugar).ID);
                Assert.Equal("emoji_9", recipes.GetCombnationProduct(Ingredient("ingredient_3"), lemon).ID);
                // A count of ten is expected while the duplicate file is present.
                Assert.Equal(10, recipes.RecipeList.Count);
                Assert.False(recipes.ContainsCombination(sugar, sugar));
                // A pair without a recipe reports false from ContainsCombination, and
                // GetCombnationProduct throws KeyNotFoundException for it.
                Assert.Throws<KeyNotFoundException>(() => recipes.GetCombnationProduct(sugar, sugar));
            }
            finally
            {
                // Deleting the file in finally stops it from reaching later tests, even when an
                // assertion fails.
                File.Delete(duplicate);
            }
        }

        [Fact]
        public void PlayerDataClampsCountsAndRaisesItsEvents()
        {
            PlayerDataManager data = PlayerDataManager.Instance;
            IngredientData sugar = Ingredient("ingredient_1");
            ProductData punch = Product("emoji_1");
            // Currency starts at -1, so reading 10 later proves the handler ran and received the
            // new total.
            int ingredientEvents = 0, productEvents = 0, currency = -1;
            data.OnIngredientsUpdated += d => ingredientEvents++;
            data.OnProductsUpdated += d => productEvents++;
            data.OnCurrencyUpdated += c => currency = c;

            data.AddIngredient(sugar, 2);
            // Adding -5 after 2 still leaves 2. With three of the second ingredient, the total is
            // 2 + 3 = 5.
            data.AddIngredient(sugar, -5);
            data.AddIngredient(Ingredient("ingredient_2"), 3);
            Assert.Equal((2, 5), (data.GetIngredientCount(sugar), data.GetTotalIngredientCount()));
            // Removing 9 from 2 stops at 0, so the total drops to the other ingredient's 3.
            data.RemoveIngredient(sugar, 9);
            Assert.Equal((0, 3), (data.GetIngredientCount(sugar), data.GetTotalIngredientCount()));
            // Four calls are expected to raise five ingredient events in total.
            Assert.Equal(5, ingredientEvents);

            data.AddProduct(punch, 2);
            // Removing 5 from 2 products also stops at 0; one event is expected for each of the
            // two calls.
            data.RemoveProduct(punch, 5);
            Assert.Equal(0, data.GetProductCount(punch));
            Assert.Equal(2, productEvents);
            data.CurrencyAmount += 10;
            Assert.Equal(10, currency);

            MonsterData first = MonsterManager.Instance.GetMonstersByBestiaryPage(1)[0];
            MonsterData third = MonsterManager.Instance.GetMonstersByBestiaryPage(3)[0];
            int captures = 0;
            data.OnCapturedMonstersUpdated += set => captures++;
            data.AddCapturedMonster(first);
            data.AddCapturedMonster(third);
            // The first capture stores "0000". Capturing the same monster again changes it to
            // "0100", and each of the three calls raises an event.
            Assert.Equal("0000", data.CapturedMonsterBestiaryDict[first]);
            data.AddCapturedMonster(first);
            Assert.Equal("0100", data.CapturedMonsterBestiaryDict[first]);
            Assert.Equal(3, captures);
            // Only page 3's monster is returned for page 3, and page 2 returns none, because
            // nothing on it was captured.
            Assert.Equal(new[] { third }, data.GetCapturedBestiaryMonsters(3));
            Assert.Empty(data.GetCapturedBestiaryMonsters(2));
            Assert.Equal(8, MonsterManager.Instance.GetMonstersByBestiaryPage(2).Count);
        }

        [Fact]
        public void ShiftPAndShiftIGiveOneOfEveryProductAndIngredient()
        {
            PlayerDataManager data = PlayerDataManager.Instance;
            // P alone over one frame gives no products, so the shortcuts need LeftShift held at
            // the same time.
            EngineHost.SetKey(KeyCode.P, true);
            EngineHost.Step(0.01f);
            Assert.Empty(data.Products);

            EngineHost.SetKey(KeyCode.P, false);
            EngineHost.SetKey(KeyCode.LeftShift, true);
            EngineHost.SetKey(KeyCode.P, true);
            EngineHost.SetKey(KeyCode.I, true);
            EngineHost.Step(0.01f);
            Assert.Equal(9, data.Products.Count);
            Assert.All(data.Products.Values, count => Assert.Equal(1, count));
            Assert.Equal(5, data.GetTotalIngredientCount());
        }

        private static string[] Shown(GameObject display) =>
            display.GetComponentsInChildren<Emoji>().Select(e => e.image.sprite.name).ToArray();

        [Fact]
        public void ProductPanelShowsInfiniteProductsOnceAndOwnedOnesPerUnit()
        {
            // Level-0 is loaded first, so emoji_1 and emoji_3 count as infinite for this panel.
            SceneManager.LoadScene("Level-0");
            PlayerDataManager data = PlayerDataManager.Instance;
            data.AddProduct(Product("emoji_1"), 2);
            data.AddProduct(Product("emoji_2"), 2);
            // Adding zero of emoji_4 is included alongside real amounts; emoji_6 is also set as
            // the panel's plunger product.
            data.AddProduct(Product("emoji_4"), 0);
            data.AddProduct(Product("emoji_6"), 1);
            AudioClip show = Clip("show", 1f), hide = Clip("hide", 1f);
            var display = new GameObject("Display");
            var panel = Make<ProductPanel>(p =>
            {
                p.emojiDisplay = display;
                p.decorator = (RectTransform)new GameObject("Decorator", typeof(RectTransform)).transform;
                p.decorator.sizeDelta = new Vector2(100f, 40f);
                p.panelArrows = (RectTransform)new GameObject("Arrows", typeof(RectTransform)).transform;
                p.plungerProductData = Product("emoji_6");
                p.showSFX = show;
                p.hideSFX = hide;
                ((RectTransform)p.transform).sizeDelta = new Vector2(100f, 300f);
            }, null, typeof(RectTransform), typeof(AudioSource));

            // After 0.6 seconds the panel is expected to have settled in its hidden pose with five
            // icons shown.
            EngineHost.Run(0.6f);
            Assert.Equal(new[] { "hug", "punch", "run", "shout", "shout" }, Shown(display).OrderBy(n => n));
            // -260 is the panel's 300 height minus the decorator's 40.
            Assert.Equal(-260f, panel.CachedRectTransform.anchoredPosition.y, 2);
            Assert.Equal(180f, panel.panelArrows.localEulerAngles.z, 1);
            // The last clip assigned is the hide sound, and the arrows are turned 180 degrees.
            Assert.Same(hide, panel.CachedAudioSource.clip);

            // One more emoji_2 and a call to Show give six icons, the panel at y = 0, the arrows
            // at 0 degrees, and the show clip playing.
            data.AddProduct(Product("emoji_2"), 1);
            panel.Show();
            EngineHost.Run(0.6f);
            Assert.Equal(6, Shown(display).Length);
            Assert.Equal(0f, panel.CachedRectTransform.anchoredPosition.y, 2);
            Assert.Equal(0f, panel.panelArrows.localEulerAngles.z, 1);
            Assert.Same(show, panel.CachedAudioSource.clip);
            Assert.True(panel.CachedAudioSource.isPlaying);
        }

        private static void Choose(LabPanel lab, IngredientData ingredient) =>
            lab.ingredentPanel.itemHolder.GetComponentsInChildren<Image>()
                .First(i => i.sprite == ingredient.sprite).GetComponent<Button>().onClick.Invoke();

        [Fact]
        public void LabMixesTwoIngredientsIntoTheirProductResetsAndTrashes()
        {
            PlayerDataManager data = PlayerDataManager.Instance;
            IngredientData sugar = Ingredient("ingredient_1"), salt = Ingredient("ingredient_2");
            data.AddIngredient(sugar, 2);
            data.AddIngredient(salt, 1);
            LabPanel lab = Lab();
            lab.ingredentPanel.UpdateIngredients(data.Ingredients);
            // Counts appear in the order the ingredients were added: two of the first, one of the
            // second.
            Assert.Equal(new[] { "2", "1" }, lab.ingredentPanel.itemHolder.GetComponentsInChildren<Text>().Select(t => t.text));

            Choose(lab, sugar);
            Assert.Same(sugar.sprite, lab.mixers[0].sprite);
            // The trash button is expected to become clickable once a mixer holds an ingredient.
            Assert.True(lab.trashcanButton.interactable);
            Choose(lab, salt);
            // Each choice takes one unit from the inventory into a mixer.
            Assert.Equal((1, 0), (data.GetIngredientCount(sugar), data.GetIngredientCount(salt)));
            Choose(lab, sugar);
            // With both mixers full, a third choice leaves the count at 1, so the click is
            // expected to take nothing.
            Assert.Equal(1, data.GetIngredientCount(sugar));

            // Mixing the two ingredients yields emoji_1, empties the mixers and disables the trash
            // button again.
            lab.Mix();
            Assert.Equal(1, data.GetProductCount(Product("emoji_1")));
            Assert.Null(lab.mixers[1].sprite);
            Assert.False(lab.trashcanButton.interactable);

            Choose(lab, sugar);
            // Resetting gives back the one unit that was placed in a mixer.
            lab.ResetMixers();
            Assert.Equal(1, data.GetIngredientCount(sugar));

            Choose(lab, sugar);
            lab.TrashMixers();
            // The lid is at -30 at 0.3 seconds and back at 0 by 0.8 seconds. The trashed unit is
            // gone and no count Text remains, since sugar was the last ingredient held.
            EngineHost.Run(0.3f);
            Assert.Equal(-30f, lab.trashcan.trashcanLid.transform.localPosition.x);
            EngineHost.Run(0.5f);
            Assert.Equal(0f, lab.trashcan.trashcanLid.transform.localPosition.x);
            Assert.Equal(0, data.GetIngredientCount(sugar));
            Assert.Empty(lab.ingredentPanel.itemHolder.GetComponentsInChildren<Text>());
        }

        [Fact]
        public void CollectedIngredientIconAddsItsIngredientAfterTheDelay()
        {
            IngredientData sugar = Ingredient("ingredient_1");
            // The prefab needs a PooledObject so PoolManager can spawn it, and a RectTransform and
            // Image so the icon can show the sprite.
            var prefab = Make<UIIngredient>(null, null, typeof(RectTransform), typeof(Image), typeof(PooledObject)).GetComponent<PooledObject>();
            var icon = PoolManager.Instance.Spawn(prefab).GetComponent<UIIngredient>();
            icon.SetIngredientData(sugar);
            Assert.Same(sugar.sprite, icon.GetComponent<Image>().sprite);

            icon.AddToInventory(1f);
            // With a 1-second delay, nothing is added at 0.9 seconds and one unit is added by 1.1
            // seconds.
            EngineHost.Run(0.9f);
            Assert.Equal(0, PlayerDataManager.Instance.GetIngredientCount(sugar));
            EngineHost.Run(0.2f);
            Assert.Equal(1, PlayerDataManager.Instance.GetIngredientCount(sugar));

            icon.AddToInventory(1f);
            // Despawning before the delay ends is expected to cancel the pending add, so the count
            // stays 1.
            icon.GetComponent<PooledObject>().Despawn();
            EngineHost.Run(1.2f);
            Assert.Equal(1, PlayerDataManager.Instance.GetIngredientCount(sugar));
        }
    }
}
