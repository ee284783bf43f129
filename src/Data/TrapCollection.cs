using System.Collections.Generic;
using UnityEngine;

namespace Deathrun.Data
{
    /// <summary>
    /// Sammlung aller (Budget-)Fallen im Spiel mit dazugehörigen Werten (Preis, Bild etc.)
    /// Nötig, um im Inspektor Fallen dem Spiel hinzuzufügen
    /// </summary>
    [CreateAssetMenu(menuName = "Deathrun/TrapCollection")]
    public class TrapCollection : ScriptableObject
    {
        /// <summary>
        /// Entries are looked up by position, so IndexOf results shift if the list is reordered in
        /// the inspector.
        /// </summary>
        public List<Trap> trapList;

        //Suche Index einer Falle anhand des Prefabs
        public int IndexOf(GameObject finding)
        {
            // Returns the first matching entry; a prefab listed twice only ever resolves to its
            // lower index.
            for (int i = 0; i < trapList.Count; i++)
            {
                // Throws if any entry before the match has no prefab assigned.
                if (trapList[i].prefab.Equals(finding))
                {
                    return i;
                }
            }
            // -1 when the prefab is not listed; callers must check before indexing trapList.
            return -1;
        }

        [System.Serializable]
        public struct Trap
        {
            public string name;
            public GameObject prefab;
            public Texture2D icon;
            public bool active;
            public bool timer;
            public bool linkable;
            public int value;
            public int probability;
            public float timerValue;
        }
    }
}
