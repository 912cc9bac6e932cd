using System.Collections.Generic;

namespace Mk.Common.Gamecore {
    /** The teams of a game, by client number. */
    public class MkBattle {
        public MkBattle(IList<MkTeam> teams) {
            Teams = teams;
        }

        public IList<MkTeam> Teams { get; private set; }

        /** Null when no team has the client number. */
        public MkTeam FindTeam(int clientNumber) {
            foreach (MkTeam team in Teams) {
                if (team.ClientNumber == clientNumber) {
                    return team;
                }
            }
            return null;
        }
    }
}
