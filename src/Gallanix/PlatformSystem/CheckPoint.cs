/*
 * Saves this checkpoint's id through the CheckPointsManager on the object tagged LevelManager
 * whenever a collider tagged Player enters its trigger.
 */
using DG.Tweening;
using UnityEngine;
using TelneRen.UserInput;
using TelneRen.Utils;
using UnityEngine.SceneManagement;

namespace Gallanix.PlatformSystem
{
    public class CheckPoint : MonoBehaviour
    {
        /// <summary>
        /// Matched against the saved id when restoring, so it should be unique in the manager's
        /// checkpoints list.
        /// </summary>
        public int id;

        void Start()
        {

        }

        void OnTriggerEnter(Collider other)
        {

            if (other.tag == "Player")
            {
                GameObject.FindWithTag("LevelManager").GetComponent<CheckPointsManager>().SaveCheckPoint(id);
            }
        }
        void OnTriggerExit(Collider other)
        {

        }
    }
}
