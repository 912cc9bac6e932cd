using System.Collections.Generic;
using System.Linq;

namespace Mk.Common {

    /** A cache of at most capacity values; writing past it evicts the least recently read or written. */
    public class MkLRU<K, V> where V : class {
        private readonly int capacity;
        /** Most recent first. */
        private readonly LinkedList<KeyValuePair<K, V>> order = new LinkedList<KeyValuePair<K, V>>();
        private readonly Dictionary<K, LinkedListNode<KeyValuePair<K, V>>> nodes = new Dictionary<K, LinkedListNode<KeyValuePair<K, V>>>();

        public MkLRU(int capacity) {
            this.capacity = capacity;
        }

        /** The value for key, now the most recent; null if absent. */
        public V Read(K key) {
            LinkedListNode<KeyValuePair<K, V>> node;
            if (!nodes.TryGetValue(key, out node)) {
                return null;
            }
            order.Remove(node);
            order.AddFirst(node);
            return node.Value.Value;
        }

        /** Stores value as the most recent; returns the value it pushed out (the key's old one, or the
         * least recent when over capacity), or null. */
        public V Write(K key, V value) {
            V retired = null;
            LinkedListNode<KeyValuePair<K, V>> node;
            if (nodes.TryGetValue(key, out node)) {
                order.Remove(node);
                retired = ReferenceEquals(node.Value.Value, value) ? null : node.Value.Value;
            } else if (nodes.Count >= capacity) {
                var last = order.Last;
                order.RemoveLast();
                nodes.Remove(last.Value.Key);
                retired = last.Value.Value;
            }
            nodes[key] = order.AddFirst(new KeyValuePair<K, V>(key, value));
            return retired;
        }

        /** The values, most recent first. */
        public List<V> ToList() {
            return order.Select(x => x.Value).ToList();
        }

        public void Clear() {
            order.Clear();
            nodes.Clear();
        }
    }
}
