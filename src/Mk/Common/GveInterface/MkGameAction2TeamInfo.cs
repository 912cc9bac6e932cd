/*
 * At TTrigger, reports a team's new stash contents, as a count per game object, for the team's
 * client number.
 */
using System.Collections.Generic;

namespace Mk.Common.GveInterface {
    /** A team's stash changed. */
    public class MkGameAction2TeamInfo : MkGameAction2 {
        /// <summary>
        /// Keeps the caller's list reference rather than a copy.
        /// </summary>
        public MkGameAction2TeamInfo(long tTrigger, int clientNumber, IList<MkGameObjectCount> stashInventory) : base(MkGameAction2Type.TeamInfo) {
            TTrigger = tTrigger;
            ClientNumber = clientNumber;
            StashInventory = stashInventory;
        }

        public int ClientNumber { get; private set; }

        public IList<MkGameObjectCount> StashInventory { get; private set; }
    }
}
