/*
 * On each spawn of the PooledObject, sends the message name to every target GameObject; a target
 * with no matching method is skipped because DontRequireReceiver is passed.
 */
using UnityEngine;

namespace TelneRen.Pooling
{
    [RequireComponent(typeof(PooledObject))]
    public class SendMessageOnSpawn : MonoBehaviour
    {
        public GameObject[] targets;
        public string message;

        void OnEnable()
        {
            GetComponent<PooledObject>().OnSpawn += SendMessage;
        }

        void OnDisable()
        {
            GetComponent<PooledObject>().OnSpawn -= SendMessage;
        }

        void SendMessage()
        {
            foreach (GameObject target in targets)
            {
                target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
}
