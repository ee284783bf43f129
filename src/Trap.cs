/*
 * Base for traps: kill zones add and remove killables in its list, and triggering kills each one
 * and removes it from the list. Reset replaces the list with an empty one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Deathrun
{
    public abstract class Trap : MonoBehaviour
    {
        public List<IKillable> Killables => killables;
        protected List<IKillable> killables = new List<IKillable>();

        public void Triggered()
        {
            KillAllKillables();
        }

        protected void KillAllKillables()
        {
            if (killables == null && killables.Count <= 0)
            {
                return;
            }

            // Iterates a copy because the loop removes each entry from killables, which would
            // break enumeration of that list itself.
            foreach (IKillable killable  in new List<IKillable>(killables))
            {
                killables.Remove(killable);
                killable.Kill();
            }
        }

        public void Reset()
        {
            killables = new List<IKillable>();
        }

        public void AddKillable(IKillable killabale)
        {
            killables.Add(killabale);
        }

        public void RemoveKillable(IKillable killabale)
        {
            killables.Remove(killabale);
        }
    }
}
