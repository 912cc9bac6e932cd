/*
 * Represents one battle side keyed by client number, holding its character list, its orb return
 * location and a display color. Enemy checks and color choice depend only on the client number.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mk.Common {
    /** One side of a battle: its client, its heroes as the client added them, and its home. */
    public class MkTeam {
        private static readonly Color[] TeamColors = { new Color(0.2f, 0.8f, 0.2f, 1f), new Color(0.9f, 0.2f, 0.2f, 1f) };

        public MkTeam(int clientNumber, MkDropLocation dropReturnLocation) {
            ClientNumber = clientNumber;
            DropReturnLocation = dropReturnLocation;
        }

        public int ClientNumber { get; private set; }

        /** Where the team's carriers bring orbs. */
        public MkDropLocation DropReturnLocation { get; private set; }

        /// <summary>
        /// Cycles through the two colors by client number: 0 gets green, 1 red, 2 green again.
        /// </summary>
        public Color Color { get { return TeamColors[ClientNumber % TeamColors.Length]; } }

        /// <summary>
        /// The list itself is exposed, so callers can change it without going through AddUnit.
        /// </summary>
        public List<MkCharacter> Team { get; } = new List<MkCharacter>();

        public bool IsEnemy(MkTeam team) {
            // Two distinct team objects with the same client number count as allies.
            return team.ClientNumber != ClientNumber;
        }

        public void AddUnit(MkCharacter character) {
            Team.Add(character);
        }

        public int IndexOf(MkId id) {
            // Position of the character with this id in the list, or -1 when none matches.
            return Team.FindIndex(x => x.Id.Equals(id));
        }

        public bool Contains(MkCharacter character) {
            return Team.Contains(character);
        }

        public override string ToString() {
            return "Team " + ClientNumber;
        }
    }
}
