using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;

namespace Mk.Common {
    /** Something the game names by UnityName and tells apart by Id: a hero, a skill, an item. */
    [JsonObject(MemberSerialization.OptIn)]
    public class MkGameObject {
        private static readonly Dictionary<MkId, MkGameObject> clonesById = new Dictionary<MkId, MkGameObject>();
        private static int lastCloneId = 1000;

        [JsonProperty] public string UnityName { get; protected set; }

        public MkId Id { get; internal set; }

        /** A copy with an id of its own, for one unit of a game; Find finds it by that id. */
        public MkGameObject CloneWithNewId() {
            MkGameObject clone = (MkGameObject)MemberwiseClone();
            clone.Id = new MkId(Interlocked.Increment(ref lastCloneId));
            lock (clonesById) {
                clonesById[clone.Id] = clone;
            }
            return clone;
        }

        /** The copy CloneWithNewId made with the id, or null. */
        public static MkGameObject Find(MkId id) {
            MkGameObject gameObject;
            lock (clonesById) {
                return clonesById.TryGetValue(id, out gameObject) ? gameObject : null;
            }
        }

        /** Lets a game's copies go. */
        public static void Forget(MkId id) {
            lock (clonesById) {
                clonesById.Remove(id);
            }
        }

        public override string ToString() {
            return UnityName;
        }
    }
}
