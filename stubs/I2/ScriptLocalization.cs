// Stand-in for I2 Localization: ScriptLocalization.Get reads the term's text from the terms file
// Resources/I2Languages (one "term<TAB>English text" per line), shipped with the game's data.
using System.Collections.Generic;
using UnityEngine;

namespace I2.Loc
{
    public static class ScriptLocalization
    {
        private static Dictionary<string, string> terms;

        /// <summary>Null for a term the file does not hold.</summary>
        public static string Get(string Term)
        {
            if (terms == null)
            {
                terms = new Dictionary<string, string>();
                foreach (string line in Resources.Load<TextAsset>("I2Languages").text.Split('\n'))
                {
                    string[] parts = line.TrimEnd('\r').Split('\t');
                    if (parts.Length == 2) terms[parts[0]] = parts[1];
                }
            }
            return terms.TryGetValue(Term, out string text) ? text : null;
        }
    }
}
