/*
 * Fills the required LoopScrollRect starting from index 0 on Start, so the list shows its first
 * cells without any other code.
 */
using UnityEngine;
using UnityEngine.UI;

namespace SG
{
    // explicitly initialize LoopScrollRect on start 
    [RequireComponent(typeof(LoopScrollRect))]
    [DisallowMultipleComponent]
    public class InitOnStart : MonoBehaviour
    {
        void Start()
        {
            this.GetComponent<LoopScrollRect>().RefillCells(0);
        }
    }
}
