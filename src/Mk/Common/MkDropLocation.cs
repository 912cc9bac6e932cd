namespace Mk.Common {
    /**
     * A place on the battle floor where orbs appear (a team's side or neutral ground), or a team's
     * home, where its carriers return orbs.
     */
    public class MkDropLocation {
        public const int NeutralTeam = -1;

        private MkDropLocation(MkVector3 position, int teamIndex, int index, bool isPrimary, bool isHome) {
            Position = position;
            TeamIndex = teamIndex;
            Index = index;
            IsPrimary = isPrimary;
            IsHome = isHome;
        }

        public static MkDropLocation CreateTeam(MkVector3 position, int teamIndex, int index, bool primary) {
            return new MkDropLocation(position, teamIndex, index, primary, false);
        }

        public static MkDropLocation CreateNeutral(MkVector3 position, int index, bool primary) {
            return new MkDropLocation(position, NeutralTeam, index, primary, false);
        }

        public static MkDropLocation CreateReturn(MkVector3 position, int teamIndex) {
            return new MkDropLocation(position, teamIndex, 0, false, true);
        }

        /** The tutorial's one drop on the team's side, at the centre of the grid node holding position. */
        public static MkDropLocation CreateTutorial(MkVector3 position, MkAStar aStar, int clientNumber) {
            MkAStarPoint node = aStar.GetGridPoint(aStar.WorldToGrid(position.toVector3));
            return CreateTeam(new MkVector3(aStar.GridToWorld(aStar.GetPointCenter(node))), clientNumber, 0, true);
        }

        public MkVector3 Position { get; private set; }
        /** The team whose side or home this is, or NeutralTeam. */
        public int TeamIndex { get; private set; }
        public int Index { get; private set; }
        /** Primary locations get the higher grade orbs. */
        public bool IsPrimary { get; private set; }
        public bool IsHome { get; private set; }

        public override string ToString() {
            return "MkDropLocation " + (IsHome ? "home " : "") + TeamIndex + "#" + Index + (IsPrimary ? "P" : "");
        }
    }
}
