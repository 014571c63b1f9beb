/*
 * Scrolls two images left at a shared random speed of 15 to 20 units per second, leapfrogging each
 * to the right of the other once it passes its own width, so the pair forms an endless strip. With
 * reset set, enabling zeroes this rect's offsets.
 */
using UnityEngine;

public class PowerBarLiquidEffect : MonoBehaviour
{
    public RectTransform image1;
    public RectTransform image2;

    float speed;

    public bool reset;

    void Start()
    {
        speed = Random.Range(15f, 20f);
    }

    void OnEnable()
    {
        if(reset)
        {
            RectTransform rectTransform = GetComponent<RectTransform>();
            rectTransform.offsetMax = Vector2.zero;
            rectTransform.offsetMin = Vector2.zero;
        }
    }

    void Update()
    {
        image1.anchoredPosition = new Vector2(image1.anchoredPosition.x - speed * Time.deltaTime, image1.anchoredPosition.y);
        image2.anchoredPosition = new Vector2(image2.anchoredPosition.x - speed * Time.deltaTime, image1.anchoredPosition.y);

        // Wraps once x drops below minus the width: a 100-wide image at x = −101 jumps to image2's
        // x plus image2's width, and a new speed is drawn.
        if(image1.anchoredPosition.x < -image1.sizeDelta.x)
        {
            image1.anchoredPosition = new Vector2(image2.anchoredPosition.x + image2.sizeDelta.x, image1.anchoredPosition.y);
            speed = Random.Range(15f, 20f);
        }

        if(image2.anchoredPosition.x < -image2.sizeDelta.x)
        {
            image2.anchoredPosition = new Vector2(image1.anchoredPosition.x + image1.sizeDelta.x, image2.anchoredPosition.y);
            speed = Random.Range(15f, 20f);
        }
    }
}
