using System;
using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.UserInput
{
    /// <summary>
    /// The player's controllers, each reading its own axis and buttons while its input is enabled.
    /// The A and B buttons call the delegates set for them when they go down.
    /// </summary>
    public class StackedControllers : MonoBehaviour
    {
        [Serializable]
        public class Controller
        {
            public bool inputEnabled = true;
            public string horizontalAxis = "Horizontal";
            public string aButton = "Jump";
            public string bButton = "Fire1";
        }

        public List<Controller> controllers = new List<Controller> { new Controller() };

        private Transform controlledTransform;
        private Action aButtonDown;
        private Action bButtonDown;

        public void SetControlledTransform(Transform target)
        {
            controlledTransform = target;
        }

        public void SetAButtonDownDelegate(Action onButtonDown)
        {
            aButtonDown = onButtonDown;
        }

        public void SetBButtonDownDelegate(Action onButtonDown)
        {
            bButtonDown = onButtonDown;
        }

        /// <summary>
        /// -1, 0 or 1; 0 while the controller's input is disabled.
        /// </summary>
        public float GetRawHorizontalAxis(int index)
        {
            return controllers[index].inputEnabled ? Input.GetAxisRaw(controllers[index].horizontalAxis) : 0f;
        }

        private void Update()
        {
            foreach (Controller controller in controllers)
            {
                if (!controller.inputEnabled)
                {
                    continue;
                }

                if (Input.GetButtonDown(controller.aButton) && aButtonDown != null)
                {
                    aButtonDown();
                }

                if (Input.GetButtonDown(controller.bButton) && bButtonDown != null)
                {
                    bButtonDown();
                }
            }
        }
    }
}
