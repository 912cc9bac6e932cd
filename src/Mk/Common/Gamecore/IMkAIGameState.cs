using System.Collections.Generic;
using Assets.Scripts.MkAI;

namespace Mk.Common.Gamecore {
    /** What an AI playing a client's team can see of the game. */
    public interface IMkAIGameState {
        /** Clears unitInfoOut when the unit is not known yet. */
        void GetAIUnitInfo(int clientNumber, MkCharacter character, MkAIUnitInfo unitInfoOut);

        /** Appends the orbs on the floor. */
        void GetAIDropInfo(int clientNumber, List<MkAIDropSnapshot> dropInfoOut);

        void GetAIStash(int clientNumber, List<MkGameObjectCount> stashInventoryOut);
    }
}
