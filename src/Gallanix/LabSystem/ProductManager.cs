/*
 * Loads ProductData assets from the Resources folder "Products/PlayerProducts" the first time any
 * product property is read, indexing them by ID and collecting those that carry per-level infinite
 * flags. It also tracks the current level number, parsed from the active scene name on first read
 * and again on each scene load while enabled. IsProductInfiniteInLevel uses that number as an
 * index into a product's infiniteInLevel flags.
 */
using UnityEngine;
using System.Collections.Generic;
using Gallanix.BattleSystem;
using TelneRen.Utils;
using UnityEngine.SceneManagement;


namespace Gallanix.LabSystem
{
    public class ProductManager : MonoSingleton<ProductManager>
    {
        private bool productsLoaded = false;
        /// <summary>
        /// -2 means not yet computed and -1 means the scene is not a numbered level; both fail the
        /// index check in IsProductInfiniteInLevel.
        /// </summary>
        private int currentLevelNumber = -2;

        private List<ProductData> _productDataList;
        private Dictionary<string, ProductData> _productDict;
        private HashSet<ProductData> _infiniteProducts;

        private int CurrentLevelNumber
        {
            get
            {
                if(currentLevelNumber == -2) // We start at -2 and initialize here, so we don't have to manually find the init order between ingredient manager, product manager and product vault.
                {
                    SetCurrentLevelNumber(SceneManager.GetActiveScene().name);
                }
                return currentLevelNumber;
            }
            set
            {
                currentLevelNumber = value;
            }
        }


        public List<ProductData> ProductDataList
        {
            get
            {
                if(!productsLoaded)
                {
                    LoadProducts();
                }
                return _productDataList;
            }
            set
            {
                _productDataList = value;
            }
        }
        private Dictionary<string, ProductData> ProductDict
        {
            get
            {
                if(!productsLoaded)
                {
                    LoadProducts();
                }
                return _productDict;
            }
        }
        public HashSet<ProductData> InfiniteProducts
        {
            get
            {
                if(!productsLoaded)
                {
                    LoadProducts();
                }
                return _infiniteProducts;
            }
        }


        public override void Init()
        {
            base.Init();

            if(!productsLoaded)
            {
                LoadProducts();
            }

            DontDestroyOnLoad(gameObject);
        }
        
        /// <summary>
        /// The level number follows scene loads only while this component is enabled.
        /// </summary>
        private void OnEnable()
        {
            SceneManager.sceneLoaded += HandleOnSceneLoaded;
        }

        private void OnDisable()
        {
            SceneManager.sceneLoaded -= HandleOnSceneLoaded;
        }

        public ProductData GetRandomProduct()
        {
            return ProductDataList[Random.Range(0, ProductDataList.Count)];
        }

        public ProductData GetProductFromId(string productId)
        {
            if(ProductDict.ContainsKey(productId))
            {
                return ProductDict[productId];
            }

            return null;
        }

        public bool IsProductInfiniteInLevel(ProductData productData)
        {
            // Example: in scene "Level-2", a product whose infiniteInLevel has length 3 returns
            // its flag at index 2, while one of length 2 returns false.
            if(productData.infiniteInLevel != null && CurrentLevelNumber >= 0 && CurrentLevelNumber <= productData.infiniteInLevel.Length-1)
            {
                return productData.infiniteInLevel[CurrentLevelNumber];
            }

            return false;
        }

        /// <summary>
        /// Existing collections are cleared and refilled rather than replaced, so references
        /// already handed out by the getters see the new contents.
        /// </summary>
        private void LoadProducts()
        {
            if(_productDataList == null)
            {
                _productDataList = new List<ProductData>();
            }
            _productDataList.Clear();

            if(_productDict == null)
            {
                _productDict = new Dictionary<string, ProductData>();
            }
            _productDict.Clear();

            if(_infiniteProducts == null)
            {
                _infiniteProducts = new HashSet<ProductData>();
            }
            _infiniteProducts.Clear();

            ProductData[] loadedProducts = Resources.LoadAll<ProductData>("Products/PlayerProducts");
            foreach(ProductData loadedProduct in loadedProducts)
            {
                // The same asset is skipped if loaded twice, but two different assets with the
                // same ID make Dictionary.Add throw.
                if(!_productDataList.Contains(loadedProduct))
                {
                    _productDataList.Add(loadedProduct);
                    _productDict.Add(loadedProduct.ID, loadedProduct);

                    // Membership means the product has flags for some level, not that it is
                    // infinite in the current one.
                    if(loadedProduct.infiniteInLevel != null && loadedProduct.infiniteInLevel.Length > 0)
                    {
                        _infiniteProducts.Add(loadedProduct);
                    }
                }
            }

            productsLoaded = true;
        }

        private void HandleOnSceneLoaded(Scene scene, LoadSceneMode loadMode)
        {
            SetCurrentLevelNumber(scene.name);
        }

        private void SetCurrentLevelNumber(string levelName)
        {
            if (levelName.Contains("Level-"))
            {
                // Example: "Level-3" splits into "Level" and "3", giving 3; the part after the
                // first '-' must be an integer, or int.Parse throws.
                currentLevelNumber = int.Parse(levelName.Split('-')[1]);
            }
            else
            {
                currentLevelNumber = -1; // We set it to -1 when not in a numbered level so we know no infinite products will be displayed.
            }
        }
    }
}
