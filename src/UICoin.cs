/*
 * Pooled coin image reset to opaque white at unit scale on each spawn; it listens to the pool's
 * spawn event only while enabled.
 */
using UnityEngine;
using UnityEngine.UI;
using TelneRen.Pooling;
using TelneRen.Utils;
using DG.Tweening;
using UnityEngine.EventSystems;

public class UICoin : OptimizedPooledObject
{
   

    Image image;

    void Awake()
    {
        image = GetComponent<Image>();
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
        image.color = new Color(1, 1, 1, 1);
        transform.localScale = Vector3.one;
    }

    

    
}
