/*
 * At TTrigger, the unit UnitId joins team UnitTeamNumber at Position.
 */
namespace Mk.Common.GveInterface {
    /** A unit joins a team at a position. */
    public class MkGameAction2AddUnit : MkGameAction2 {
        /// <summary>
        /// Sets TTrigger itself, because the base constructor sets only the action type.
        /// </summary>
        public MkGameAction2AddUnit(long tTrigger, int unitTeamNumber, MkId unitId, MkAStarUnitPosition position) : base(MkGameAction2Type.AddUnit) {
            TTrigger = tTrigger;
            UnitTeamNumber = unitTeamNumber;
            UnitId = unitId;
            Position = position;
        }

        public int UnitTeamNumber { get; private set; }

        public MkId UnitId { get; private set; }

        public MkAStarUnitPosition Position { get; private set; }
    }
}
