/*
 * Shows one side's progress as the bar's fill. Progress is clamped to 0–1, so 1.4 fills the bar
 * and −0.2 empties it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Gallanix.BattleSystem
{
    /// <summary>
    /// A side's power bar.
    /// </summary>
    public class CharacterInfo : MonoBehaviour
    {
        public Image powerBar;

        public void SetCharacterPower(float progress)
        {
            powerBar.fillAmount = Mathf.Clamp01(progress);
        }
    }
}
