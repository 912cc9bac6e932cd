using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace Mk.Common {
    /** Something the game names by UnityName and tells apart by Id: a hero, a skill, an item. */
    [JsonObject(MemberSerialization.OptIn)]
    public class MkGameObject {
        private static readonly Dictionary<MkId, MkGameObject> registered = new Dictionary<MkId, MkGameObject>();
        private static int lastCloneId = 1000;

        [JsonProperty] public string UnityName { get; protected set; }

        public MkId Id { get; internal set; }

        /** A copy with an id of its own, for a second unit of the same hero in a game. */
        public MkGameObject CloneWithNewId() {
            MkGameObject clone = (MkGameObject)MemberwiseClone();
            clone.Id = new MkId(Interlocked.Increment(ref lastCloneId));
            return clone;
        }

        /** Makes Find find the object by its id: a unit of a game. */
        public void Register() {
            lock (registered) {
                registered[Id] = this;
            }
        }

        /** The registered object with the id, or null. */
        public static MkGameObject Find(MkId id) {
            MkGameObject gameObject;
            lock (registered) {
                return registered.TryGetValue(id, out gameObject) ? gameObject : null;
            }
        }

        /** Lets a game's units go. */
        public static void Forget(MkId id) {
            lock (registered) {
                registered.Remove(id);
            }
        }

        public override string ToString() {
            return UnityName;
        }
    }
}
