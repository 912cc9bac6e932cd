/*
 * Keeps one count entry per object, found by reference, in first-add order; Add changes counts in
 * place, GetCount reads them, and RemoveEmpty prunes entries at zero or below.
 */
using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {
    /** Counts game objects, in the order they were first added: a team's stash. */
    public class MkGameObjectCounter {
        private readonly List<MkGameObjectCount> inventory = new List<MkGameObjectCount>();

        /// <summary>
        /// A read-only view over the live list, so later changes show through it.
        /// </summary>
        public IList<MkGameObjectCount> Inventory { get { return inventory.AsReadOnly(); } }

        /// <summary>
        /// Sums all counts, negative ones included.
        /// </summary>
        public int ItemCount { get { return inventory.Sum(x => x.Count); } }

        public int ItemUniqueCount { get { return inventory.Count(x => x.Count > 0); } }

        public int IndexOfObject(MkGameObject gameObject) {
            return inventory.FindIndex(x => x.GameObject == gameObject);
        }

        /** Adds (or with a negative count removes) some of an object; the entry stays when it drops to 0. */
        public void Add(MkGameObject gameObject, int count) {
            int i = IndexOfObject(gameObject);
            if (i < 0) {
                inventory.Add(new MkGameObjectCount(gameObject, count));
            } else {
                // The struct can't be changed, so the entry is replaced; 3 plus -5 stores -2, with
                // no clamping.
                inventory[i] = new MkGameObjectCount(gameObject, inventory[i].Count + count);
            }
        }

        public int GetCount(MkGameObject gameObject) {
            int i = IndexOfObject(gameObject);
            return i < 0 ? 0 : inventory[i].Count;
        }

        /// <summary>
        /// Entries are taken as given; with a duplicate object, lookups find only its first entry.
        /// </summary>
        public void SetInventory(IEnumerable<MkGameObjectCount> newInventory) {
            inventory.Clear();
            inventory.AddRange(newInventory);
        }

        public void RemoveEmpty() {
            inventory.RemoveAll(x => x.Count <= 0);
        }

        /// <summary>
        /// Clears the caller's list first, so one list can be reused across calls.
        /// </summary>
        public void GetInventory(List<MkGameObjectCount> inventoryOut) {
            inventoryOut.Clear();
            inventoryOut.AddRange(inventory);
        }
    }
}
