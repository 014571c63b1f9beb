/*
 * Singleton that holds the player's progress in memory: currency, ingredient and product counts,
 * captured monsters with a flag string each, closet items, drawings, bought recipes, avatar and
 * user fields. Collection getters create empty collections on first read, so reading through the
 * properties never yields null. Currency, ingredient and product changes raise Action events
 * through SafeInvoke. Add and Remove methods treat negative counts as zero and floor stored counts
 * at zero. The root object persists across scene loads.
 */
using Gallanix.BattleSystem;
using Gallanix.LabSystem;
using TelneRen.Utils;
using TelneRen.Extensions;
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class PlayerDataManager : MonoSingleton<PlayerDataManager>
{
    public Action<int> OnCurrencyUpdated;
    public Action<HashSet<MonsterData>> OnCapturedMonstersUpdated;
    public Action<Dictionary<IngredientData, int>> OnIngredientsUpdated;
    public Action<Dictionary<ProductData, int>> OnProductsUpdated;

    private int _currencyAmount;
    private Dictionary<IngredientData, int> _ingredients;
    /// <summary>
    /// Cached sum of all ingredient counts. Only the Ingredients setter, AddIngredient and
    /// RemoveIngredient recompute it, so edits made directly to the dictionary leave it stale.
    /// </summary>
    private int totalIngredientCount;
    private Dictionary<ProductData, int> _products;
    private HashSet<MonsterData> _capturedMonsterSet;
    /// <summary>
    /// One flag string per captured monster, starting as "0000". Character 1 becomes '1' when the
    /// monster is captured again.
    /// </summary>
    private Dictionary<MonsterData, string> _capturedMonsterBestiaryDict;

    private Dictionary<int, HashSet<int>> _closetItems;
    public List<string> _drawingList;

    public HashSet<string> _boughtRecipesSet;

    private string avatarSerializedFeatures;
    
    public string userName;
    public int userId;

    public int emojiId;
    /// <summary>
    /// One character per level number; '1' marks that level's pictures as enabled.
    /// </summary>
    public string levelPicturesEnabled;

    public int CurrencyAmount
    {
        get { return _currencyAmount; }
        set
        {
            _currencyAmount = value;
            OnCurrencyUpdated.SafeInvoke(_currencyAmount);
        }
    }

    public Dictionary<IngredientData, int> Ingredients
    {
        get
        {
            // Lazy creation also notifies listeners with the new empty dictionary.
            if (_ingredients == null)
            {
                _ingredients = new Dictionary<IngredientData, int>();
                OnIngredientsUpdated.SafeInvoke(_ingredients);
            }

            return _ingredients;
        }
        set
        {
            _ingredients = value;
            UpdateTotalIngredientCount();
            OnIngredientsUpdated.SafeInvoke(_ingredients);
        }
    }

    public Dictionary<ProductData, int> Products
    {
        get
        {
            if (_products == null)
            {
                _products = new Dictionary<ProductData, int>();
                OnProductsUpdated.SafeInvoke(_products);
            }

            return _products;
        }
        set { 
            _products = value;
            OnProductsUpdated.SafeInvoke(_products);
        }
    }
    
    public HashSet<MonsterData> CapturedMonsterSet
    {
        get {

            if (_capturedMonsterSet == null)
            {
                _capturedMonsterSet = new HashSet<MonsterData>();
                OnCapturedMonstersUpdated.SafeInvoke(_capturedMonsterSet);
            }
            
            return _capturedMonsterSet; 
        }
        // Unlike the ingredient and product setters, this setter raises no event.
        set
        {
            _capturedMonsterSet = value;
        }
    }

    public Dictionary<MonsterData, string> CapturedMonsterBestiaryDict
    {
        get
        {
            if (_capturedMonsterBestiaryDict == null)
            {
                _capturedMonsterBestiaryDict = new Dictionary<MonsterData, string>();
            }

            return _capturedMonsterBestiaryDict;
        }
        set
        {
            _capturedMonsterBestiaryDict = value;
        }
    }

    public Dictionary<int, HashSet<int>> ClosetItems
    {
        get
        {
            if (_closetItems == null)
            {
                _closetItems = new Dictionary<int, HashSet<int>>();
            }

            return _closetItems;
        }
        set
        {
            _closetItems = value;
        }
    }

    public List<string> DrawingList
    {
        get
        {
            if (_drawingList == null)
            {
                _drawingList = new List<string>();
            }
            
            return _drawingList;
        }
        set
        {
            _drawingList = value;
        }
    }

    public HashSet<string> BoughtRecipesSet
    {
        get
        {
            if (_boughtRecipesSet == null)
            {
                _boughtRecipesSet = new HashSet<string>();
            }
            
            return _boughtRecipesSet;
        }
        set
        {
            _boughtRecipesSet = value;
        }
    }
    
    public string AvatarSerializedFeatures
    {
        get { return avatarSerializedFeatures; }
        set
        {
            avatarSerializedFeatures = value;
            Debug.Log("Set AvatarSerialized Features: " + value);
        }
    }
    
    public override void Init()
    {
        base.Init();
        // Using the root keeps the whole hierarchy, not just this object, alive across scene
        // loads.
        DontDestroyOnLoad(transform.root.gameObject);
    }

    void Update()
    {
        // GetKeyDown makes this grant one of every product once per key press while Left Shift is
        // held.
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.P))
        {
            foreach (ProductData productData in ProductManager.Instance.ProductDataList)
            {
                AddProduct(productData,1);
            }
            
            // AddProduct already notifies once per product; this sends one more notification with
            // the final state.
            OnProductsUpdated.SafeInvoke(Products);
        }
        
        if (Input.GetKey(KeyCode.LeftShift) && Input.GetKeyDown(KeyCode.I))
        {
            foreach (IngredientData ingredientData in IngredientManager.Instance.GetIngredientList())
            {
                AddIngredient(ingredientData,1);
            }
            
            OnIngredientsUpdated.SafeInvoke(Ingredients);
        }
    }

    public void ResetAll()
    {
        // Going through the property setters notifies currency, ingredient and product listeners
        // and zeroes the ingredient total. The other collections are replaced silently, and the
        // user fields are left as they were.
        CurrencyAmount = 0;
        Ingredients = new Dictionary<IngredientData, int>();
        Products = new Dictionary<ProductData, int>();
        CapturedMonsterSet = new HashSet<MonsterData>();
        CapturedMonsterBestiaryDict = new Dictionary<MonsterData, string>();
        ClosetItems = new Dictionary<int, HashSet<int>>();
        BoughtRecipesSet = new HashSet<string>();
        DrawingList = new List<string>();
    }

    public void AddCapturedMonster(MonsterData monsterData)
    {
        if (!CapturedMonsterSet.Contains(monsterData))
        {
            CapturedMonsterSet.Add(monsterData);
            CapturedMonsterBestiaryDict.Add(monsterData, "0000");
            OnCapturedMonstersUpdated.SafeInvoke(_capturedMonsterSet);
        }
        else
        {
            // A repeat capture needs an existing bestiary entry of at least two characters for
            // this monster. The StringBuilder lets a single character be replaced.
            StringBuilder capturedVisualState = new StringBuilder(CapturedMonsterBestiaryDict[monsterData]);
            capturedVisualState[1] = '1';
            CapturedMonsterBestiaryDict[monsterData] = capturedVisualState.ToString();
        }
    }

    public void AddIngredient(IngredientData ingredientData, int count)
    {
        if (count < 0)
        {
            // A negative count still adds a key with 0 for a new ingredient, recomputes the total
            // and fires the event.
            count = 0;
        }

        if (!Ingredients.ContainsKey(ingredientData))
        {
            Ingredients.Add(ingredientData, count);
        }
        else
        {
            Ingredients[ingredientData] += count;
        }

        UpdateTotalIngredientCount();
        OnIngredientsUpdated.SafeInvoke(Ingredients);
    }

    public void RemoveIngredient(IngredientData ingredientData, int count)
    {
        if (count < 0)
        {
            count = 0;
        }

        if (Ingredients.ContainsKey(ingredientData))
        {
            // Example: a stored 2 minus 5 gives -3, which is clamped to 0. For an unknown
            // ingredient nothing changes, but the total is recomputed and the event still fires.
            Ingredients[ingredientData] -= count;

            if (Ingredients[ingredientData] < 0)
            {
                Ingredients[ingredientData] = 0;
            }
        }
        
        UpdateTotalIngredientCount();
        OnIngredientsUpdated.SafeInvoke(_ingredients);
    }
    private void UpdateTotalIngredientCount()
    {
        totalIngredientCount = 0;

        foreach (int value in Ingredients.Values)
        {
            totalIngredientCount += value;
        }
    }
    public int GetIngredientCount(IngredientData ingredientData)
    {
        if (!Ingredients.ContainsKey(ingredientData))
        {
            return 0;
        }

        return Ingredients[ingredientData];
    }
    public int GetTotalIngredientCount()
    {
        return totalIngredientCount;
    }

    public void AddProduct(ProductData productData, int count)
    {
        if (count < 0)
        {
            count = 0;
        }

        if (!Products.ContainsKey(productData))
        {
            Products.Add(productData, count);
        }
        else
        {
            Products[productData] += count;
        }

        OnProductsUpdated.SafeInvoke(Products);
        // Logs the product's name and its new count.
        Debug.Log($"{productData.name} : {Products[productData]}");
    }

    public void RemoveProduct(ProductData productData, int count)
    {
        if (count < 0)
        {
            count = 0;
        }

        if (Products.ContainsKey(productData))
        {
            Products[productData] -= count;

            if (Products[productData] < 0)
            {
                Products[productData] = 0;
            }
        }
    }

    public int GetProductCount(ProductData productData)
    {
        if (!Products.ContainsKey(productData))
        {
            return 0;
        }

        return Products[productData];
    }

    public Dictionary<ProductData, int> GetProducts()
    {
        // This returns the live dictionary; changes made through it raise no event.
        return Products;
    }

    public HashSet<MonsterData> GetCapturedMonsters()
    {
        return CapturedMonsterSet;
    }

    public HashSet<MonsterData> GetCapturedBestiaryMonsters(int level)
    {
        // A new set is built on each call, holding the captured monsters whose bestiaryPage equals
        // level.
        HashSet<MonsterData> levelMonsterList = new HashSet<MonsterData>();

        foreach (MonsterData capturedMonster in CapturedMonsterSet)
        {
            if (capturedMonster.bestiaryPage == level)
            {
                levelMonsterList.Add(capturedMonster);
            }
        }

        return levelMonsterList;
    }

    public bool AreLevelPicturesEnabled(int levelNumber)
    {
        // Throws if levelPicturesEnabled is null.
        if (levelPicturesEnabled.Length <= levelNumber)
        {
            return false;
        }

        return levelPicturesEnabled[levelNumber] == '1';
    }
}
