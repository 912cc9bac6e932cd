using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.MkAI;

namespace Mk.Common.Gamecore {
    /** An AI that plays a client's team through the game's commands, thinking every so often. */
    public abstract class MkAI {
        private long tNextThink;

        protected MkGame Game { get; private set; }
        protected int ClientNumber { get; private set; }
        protected IMkAIGameState GameState { get; private set; }
        protected MkAISettings Settings { get; private set; }

        public void Init(MkGame game, int clientNumber, IMkAIGameState gameState, MkAISettings settings) {
            Game = game;
            ClientNumber = clientNumber;
            GameState = gameState;
            Settings = settings;
        }

        /** The game has the AI's heroes. */
        public bool IsInitialized { get { return Game != null && Game.GetTeamCharacters(ClientNumber).Count > 0; } }

        /** Picks n heroes at random, the same for the same game. */
        public virtual List<IMkUnitStats> ChooseTeam(List<IMkUnitStats> available, int n) {
            Random random = new Random((int)Game.GameInfo.GameId + ClientNumber);
            return available.OrderBy(x => random.Next()).Take(n).ToList();
        }

        public void Update(long tGameNow) {
            if (tGameNow < tNextThink || !IsInitialized) {
                return;
            }
            tNextThink = tGameNow + Settings.ThinkIntervalMs;
            Think(tGameNow);
        }

        protected abstract void Think(long tGameNow);

        /** The heroes of a team as this AI sees them; the unknown ones are left out. */
        protected List<MkAIUnitInfo> GetUnitInfos(int teamNumber) {
            List<MkAIUnitInfo> infos = new List<MkAIUnitInfo>();
            foreach (MkCharacter character in Game.GetTeamCharacters(teamNumber)) {
                MkAIUnitInfo info = new MkAIUnitInfo();
                GameState.GetAIUnitInfo(ClientNumber, character, info);
                if (info.Snapshot.IsSet) {
                    infos.Add(info);
                }
            }
            return infos;
        }

        protected static bool IsAlive(MkAIUnitInfo info) {
            return info.Snapshot.Hp > 0 && info.Snapshot.IsOnMap;
        }
    }
}
