using System.Collections.Generic;
using System.Linq;

namespace Mk.Common.Gamecore {
    /** The tutorial's enemy: it stands where the tutorial steps send it, shows itself when told, and dies to the ability the step teaches. */
    public class MkAITutorial : MkAI {
        private List<MkVector2> pendingMoveTargets;
        private bool[] pendingVisible;

        /** One target per AI unit, in unit order; NaN leaves a unit where it is. */
        public void SetUnitMoveTargets(IList<MkVector2> targets) {
            pendingMoveTargets = targets.ToList();
        }

        public void SetUnitVisible(bool[] isVisible) {
            pendingVisible = isVisible;
        }

        public void SetSoleLethalAbility(string attackUnityName) {
            Game.SendSoleLethalAbility(ClientNumber, attackUnityName);
        }

        protected override void Think(long tGameNow) {
            List<MkCharacter> units = Game.GetTeamCharacters(ClientNumber);
            if (pendingMoveTargets != null) {
                for (int i = 0; i < units.Count && i < pendingMoveTargets.Count; i++) {
                    if (!pendingMoveTargets[i].isNaN()) {
                        Game.SendMoveUnit(units[i], new MkAStarUnitPosition(pendingMoveTargets[i], MkVector2.zero));
                    }
                }
                pendingMoveTargets = null;
            }
            if (pendingVisible != null) {
                for (int i = 0; i < units.Count && i < pendingVisible.Length; i++) {
                    Game.SendUnitVisible(units[i], pendingVisible[i]);
                }
                pendingVisible = null;
            }
        }
    }
}
