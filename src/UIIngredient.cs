/*
 * Pooled ingredient icon that shows an ingredient's sprite, resets color and scale on each spawn,
 * and adds one unit of its ingredient to the player's inventory after a delay.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Pooling;
using TelneRen.Utils;
using DG.Tweening;
using UnityEngine.EventSystems;
using Gallanix.LabSystem;

public class UIIngredient : OptimizedPooledObject
{
    IngredientData _ingredientData;

    Image _image;

    void Awake()
    {
        _image = GetComponent<Image>();
    }

    void OnEnable()
    {
        CachedPooledObject.OnSpawn += OnSpawn;
    }

    void OnDisable()
    {
        CachedPooledObject.OnSpawn -= OnSpawn;
    }

    void OnSpawn()
    {
        _image.color = new Color(1, 1, 1, 1);
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// Awake must have run, since it caches the Image this writes.
    /// </summary>
    public void SetIngredientData(IngredientData ingredient)
    {
        _ingredientData = ingredient;
        _image.sprite = ingredient.sprite;
    }

    public void AddToInventory(float delay)
    {
        StartCoroutine(AddToInventoryCoroutine(delay));
    }

    /// <summary>
    /// _ingredientData is read after the wait, so SetIngredientData during the delay changes what
    /// is added; if the object is disabled first the coroutine stops and nothing is added.
    /// </summary>
    IEnumerator AddToInventoryCoroutine(float delay)
    {
        yield return new WaitForSeconds(delay);
        PlayerDataManager.Instance.AddIngredient(_ingredientData, 1);
    }
}
