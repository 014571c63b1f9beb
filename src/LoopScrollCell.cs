using UnityEngine;

/// <summary>
/// Has no fields or logic. Start and Update are empty.
/// </summary>
public class LoopScrollCell : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        
    }
}
