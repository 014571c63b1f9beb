using System.Collections.Generic;
using UnityEngine;

namespace TelneRen.Utils
{
    /// <summary>
    /// Hands out 0..count-1 in random order, each once per round; a new round starts when all are out.
    /// </summary>
    public class UniqueRandomSequence
    {
        private readonly int count;
        private readonly List<int> remaining = new List<int>();

        public UniqueRandomSequence(int count)
        {
            this.count = count;
        }

        public int NextValue
        {
            get
            {
                if (remaining.Count == 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        remaining.Add(i);
                    }
                }

                int index = Random.Range(0, remaining.Count);
                int value = remaining[index];
                remaining.RemoveAt(index);
                return value;
            }
        }

        /// <summary>
        /// Takes the value out of the current round, as if it had been handed out.
        /// </summary>
        public void RemoveElement(int value)
        {
            if (remaining.Count == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    remaining.Add(i);
                }
            }

            remaining.Remove(value);
        }
    }
}
