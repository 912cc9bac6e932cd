using Mk.Common;
using Mk.Common.Gamecore;

namespace Assets.Scripts.MkAI {
    /** A unit as an AI sees it; Snapshot is not set while the unit is unknown. */
    public class MkAIUnitInfo {
        public MkCharacter Character { get; set; }

        public MkUnitSnapshot Snapshot { get; private set; } = new MkUnitSnapshot();

        public MkVector2 Position { get; set; }

        public MkVector2 Forward { get; set; }

        public void Clear() {
            Character = null;
            Snapshot = new MkUnitSnapshot();
        }
    }
}
