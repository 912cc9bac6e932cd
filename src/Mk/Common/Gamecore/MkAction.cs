using System.IO;

namespace Mk.Common.Gamecore {
    /** A client's command to the game; it executes in a turn on every client. Units are named by their number in the game. */
    public class MkAction {
        public enum ActionKind : byte {
            AddUnit,
            MoveUnit,
            DropMoveUnit,
            AttackUnit,
            Ability,
            Idle,
            Inventory,
            ClientGameState,
            UnitVisible,
            SoleLethalAbility,
            CreateDrop,
        }

        public ActionKind Kind;
        public int ClientNumber;
        public int Unit = -1;
        public int Target = -1;
        /** The team, drop number, ability index or state the command gives. */
        public int Value;
        /** The item count, or the client's count of ability casts (MkAbilitySnapshot.UIStateCount). */
        public int Count;
        public MkVector2 Position = MkVector2.zero;
        public MkVector2 Forward = MkVector2.zero;
        /** The names of game objects, separated by '|'. */
        public string Name = "";

        public void Write(BinaryWriter w) {
            w.Write((byte)Kind);
            w.Write((byte)ClientNumber);
            w.Write((short)Unit);
            w.Write((short)Target);
            w.Write(Value);
            w.Write(Count);
            w.Write(Position.x);
            w.Write(Position.y);
            w.Write(Forward.x);
            w.Write(Forward.y);
            w.Write(Name);
        }

        public static MkAction Read(BinaryReader r) {
            return new MkAction {
                Kind = (ActionKind)r.ReadByte(), ClientNumber = r.ReadByte(), Unit = r.ReadInt16(), Target = r.ReadInt16(),
                Value = r.ReadInt32(), Count = r.ReadInt32(), Position = new MkVector2(r.ReadSingle(), r.ReadSingle()),
                Forward = new MkVector2(r.ReadSingle(), r.ReadSingle()), Name = r.ReadString()
            };
        }

        public override string ToString() {
            return Kind + " client " + ClientNumber + " unit " + Unit + " target " + Target + " value " + Value + " " + Position + " " + Name;
        }
    }
}
