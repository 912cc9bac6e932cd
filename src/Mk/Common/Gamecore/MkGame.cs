using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gve;
using Mk.Common.GveInterface;

namespace Mk.Common.Gamecore {
    /**
     * The deterministic lockstep game. Client commands (Send…) go to every client through the
     * real-time messaging, execute in the same turn on each, and produce the actions the client
     * plays back (ActionReader), ending in MkGameAction2Victory. AI teams play through the same
     * commands from the client that hosts them.
     */
    public partial class MkGame : IMkAIGameState {
        private static readonly MkLog log = new MkLog(typeof(MkGame));

        /** Sends bytes to the other clients of the game (GvePhoton2 in PvP). */
        public delegate void SendMessageToOthers(bool sendReliable, byte[] bytes, int length);

        /** A client's progress from team select to battle. */
        public enum MkGameState {
            TeamSelect,
            TeamAssignmentDone,
            Ready,
        }

        public static bool DbgSlowMo { get; set; }
        public static bool DbgHideDebugInfo { get; set; }
        public static bool DbgOneHitKill { get; set; }
        public static bool DbgOneHitSuicide { get; set; }
        public static bool DbgApplyAllSkills { get; set; }
        public static bool DbgNetworkStats { get; set; }
        public static bool DbgUnlockAll { get; set; }
        public static bool DbgDisableFOWShader { get; set; }
        public static bool DbgDisableAutoAttack { get; set; }
        /** World units a touch may miss a unit by and still hit it. */
        public static float GlobalHitTestTouchErrorRadius { get; set; }

        private readonly MkLockStep lockStep;
        private readonly bool vsAi;
        private readonly IMkAIGameState aiGameState;
        private readonly List<MkAI> ais = new List<MkAI>();
        private readonly Dictionary<string, MkGameObject> gameObjects = new Dictionary<string, MkGameObject>();
        private MkDropLocation tutorialCreateDrop;

        /** gameState gives the AIs what they see; null gives them the model's own state. */
        public MkGame(MkDbGame gameInfo, int myClientNumber, MkAStar aStar, ReadOnlyCollection<MkDropLocation> dropLocations,
                ReadOnlyCollection<MkVector3> castlePositions, ReadOnlyCollection<MkVector3> castleObserverPositions, bool vsAi,
                Func<long> getGameTime, Action sendFlush, SendMessageToOthers sendMessageToOthers, IMkAIGameState gameState) {
            GameInfo = gameInfo;
            ClientNumber = myClientNumber;
            this.vsAi = vsAi;
            AStar = aStar;
            this.dropLocations = dropLocations;
            this.castleObserverPositions = castleObserverPositions;
            aiGameState = gameState ?? this;
            Battle = new MkBattle(Enumerable.Range(0, NPlayers)
                .Select(i => new MkTeam(i, dropLocations.FirstOrDefault(x => x.IsHome && x.TeamIndex == i))).ToList().AsReadOnly());
            ClientGameStates = Enumerable.Range(0, NPlayers)
                .Select(i => vsAi && i != myClientNumber ? MkGameState.TeamAssignmentDone : MkGameState.TeamSelect).ToList();
            for (int i = 0; i < NPlayers; i++) {
                stashes.Add(new MkGameObjectCounter());
            }
            lockStep = new MkLockStep(NPlayers, myClientNumber, vsAi, getGameTime, sendFlush, sendMessageToOthers, ExecuteTurn);
        }

        public MkDbGame GameInfo { get; private set; }

        public int ClientNumber { get; private set; }

        public int NPlayers { get { return GameInfo.NPlayers; } }

        public MkAStar AStar { get; private set; }

        public MkBattle Battle { get; private set; }

        public MkTeam ThisTeam { get { return Battle.Teams[ClientNumber]; } }

        /** Each client's state, as the executed turns set them. */
        public List<MkGameState> ClientGameStates { get; private set; }

        /** The units the game has once every team is placed. */
        public int NAllUnits { get { return NPlayers * GameInfo.NUnitsPerTeam; } }

        public IMkRealTimeMessaging RealTimeMessaging { get { return lockStep; } }

        public MkActionReader ActionReader { get; } = new MkActionReader();

        /** Real time (MkUtil.TimeElapsedMs) the last turn was executed. */
        public long TLastExecuteTurn { get; private set; }

        /** How long executing a turn took, ms. */
        public MkSamplerInt ExecuteTurnTime { get; } = new MkSamplerInt(50);

        /** Called after each turn with the units that move, for the A* gizmos. */
        public Action<List<DbgUnitMovement>> debugUpdateUnitMovement { get; set; }

        /** Setting it makes the tutorial's orb appear there. */
        public MkDropLocation TutorialCreateDrop {
            get { return tutorialCreateDrop; }
            set {
                if (value != null && value != tutorialCreateDrop) {
                    Send(new MkAction { Kind = MkAction.ActionKind.CreateDrop, ClientNumber = ClientNumber, Position = AStar.WorldToGrid(value.Position.toVector3, false) });
                }
                tutorialCreateDrop = value;
            }
        }

        #region Commands

        private void Send(MkAction action) {
            lockStep.Send(action);
        }

        /** The command for a unit, from the client that plays its team. */
        private MkAction UnitAction(MkAction.ActionKind kind, MkCharacter character) {
            Unit unit = FindUnit(character);
            return new MkAction { Kind = kind, ClientNumber = unit.Team, Unit = unit.Number };
        }

        /** Registers the objects by name; the units of SendAddUnit are made from them. */
        public void SendGameObjects(IEnumerable<MkGameObject> objects) {
            foreach (MkGameObject gameObject in objects) {
                gameObjects[gameObject.UnityName] = gameObject;
            }
        }

        /** The hero takes the skills this client's player has into the battle (by number, the same on every client). */
        public void SendAddUnit(int teamNumber, MkCharacter fighter, MkAStarUnitPosition position) {
            IEnumerable<MkSkill> skills = teamNumber == ClientNumber ? GveDb.InitBattleInventory(GameInfo, true)[fighter.UnityName].StatSnapshot.Bonuses : new List<MkSkill>();
            Send(new MkAction { Kind = MkAction.ActionKind.AddUnit, ClientNumber = teamNumber, Value = teamNumber,
                Name = string.Join("|", new[] { fighter.UnityName }.Concat(skills.Select(x => x.SkillNumber.ToString()))),
                Position = position.Grid, Forward = position.Forward });
        }

        public void SendMoveUnit(MkCharacter character, MkAStarUnitPosition position) {
            MkAction action = UnitAction(MkAction.ActionKind.MoveUnit, character);
            action.Position = position.Grid;
            Send(action);
        }

        public void SendDropMoveUnit(MkCharacter character, MkAStarUnitPosition position, int dropNumber) {
            MkAction action = UnitAction(MkAction.ActionKind.DropMoveUnit, character);
            action.Position = position.Grid;
            action.Value = dropNumber;
            Send(action);
        }

        public void SendAttackUnit(MkCharacter character, MkCharacter target) {
            MkAction action = UnitAction(MkAction.ActionKind.AttackUnit, character);
            action.Target = FindUnit(target).Number;
            Send(action);
        }

        /**
         * Casts one of the unit's abilities at a unit, or at a grid position (or direction) when target
         * is null. The ability's UIStateCount becomes uiStateCount when the unit casts it, or its order ends uncast.
         */
        public void SendAbility(MkCharacter character, MkAttack ability, MkCharacter target, MkVector2 position, int uiStateCount) {
            MkAction action = UnitAction(MkAction.ActionKind.Ability, character);
            action.Value = character.Abilities.IndexOf(ability);
            action.Count = uiStateCount;
            action.Target = target != null ? FindUnit(target).Number : -1;
            action.Position = position;
            Send(action);
        }

        public void SendIdle(MkCharacter character) {
            Send(UnitAction(MkAction.ActionKind.Idle, character));
        }

        /** Equips count of an item from the client's stash to a hero of its team. */
        public void SendInventory(int myClientNumber, int count, MkGameObject item, MkCharacter toCharacter) {
            MkAction action = UnitAction(MkAction.ActionKind.Inventory, toCharacter);
            action.ClientNumber = myClientNumber;
            action.Count = count;
            action.Name = item.UnityName;
            Send(action);
        }

        public void SendClientGameState(MkGameState state) {
            Send(new MkAction { Kind = MkAction.ActionKind.ClientGameState, ClientNumber = ClientNumber, Value = (int)state });
        }

        /** Tutorial: hides a unit from the enemy, or shows it. */
        public void SendUnitVisible(MkCharacter character, bool isVisible) {
            MkAction action = UnitAction(MkAction.ActionKind.UnitVisible, character);
            action.Value = isVisible ? 1 : 0;
            Send(action);
        }

        /** Tutorial: the named ability kills the client's heroes it hits, and nothing else kills them; null lifts it. */
        public void SendSoleLethalAbility(int clientNumber, string attackUnityName) {
            Send(new MkAction { Kind = MkAction.ActionKind.SoleLethalAbility, ClientNumber = clientNumber, Name = attackUnityName ?? "" });
        }

        #endregion Commands

        #region AI

        /** Hands the AI a team and returns the heroes it chose, for the client to place. */
        public List<IMkUnitStats> InitAI(MkAI ai, int aiClientNumber) {
            ai.Init(this, aiClientNumber, aiGameState, MkAISettings.Get(GameInfo));
            ais.Add(ai);
            ClientGameStates[aiClientNumber] = MkGameState.Ready;
            List<IMkUnitStats> available = GveDb.InitBattleInventory(GameInfo, false).Values.ToList();
            return ai.ChooseTeam(available, GameInfo.NUnitsPerTeam);
        }

        public void UpdateAIs(long tGameNow) {
            foreach (MkAI ai in ais) {
                ai.Update(tGameNow);
            }
        }

        /** The heroes of a team, as the game made them. */
        public List<MkCharacter> GetTeamCharacters(int teamNumber) {
            return units.Where(x => x.Team == teamNumber).Select(x => x.Character).ToList();
        }

        public void GetAIUnitInfo(int clientNumber, MkCharacter character, Assets.Scripts.MkAI.MkAIUnitInfo unitInfoOut) {
            Unit unit = FindUnit(character);
            MkAStarUnitPosition position = unit.Position(tLastTurnEnd);
            unitInfoOut.Character = character;
            unitInfoOut.Snapshot.Set(unit.Snapshot);
            unitInfoOut.Position = position.Grid;
            unitInfoOut.Forward = position.Forward;
        }

        public void GetAIDropInfo(int clientNumber, List<MkAIDropSnapshot> dropInfoOut) {
            foreach (Drop drop in drops.Where(x => x.State != MkDropCarryState.Returned)) {
                dropInfoOut.Add(new MkAIDropSnapshot(drop.Number, drop.TDrop, drop.Grid, drop.Carrier != null ? drop.Carrier.Id : MkId.NotSet, drop.State));
            }
        }

        public void GetAIStash(int clientNumber, List<MkGameObjectCount> stashInventoryOut) {
            stashes[clientNumber].GetInventory(stashInventoryOut);
        }

        #endregion AI

        public void GetAllEffectTags(HashSet<string> allGameEffects) {
            foreach (Unit unit in units) {
                foreach (MkAttack attack in unit.Character.GetAllAttacks()) {
                    allGameEffects.Add(attack.UnityName);
                }
            }
        }

        public void Destroy() {
            lockStep.Stop();
            foreach (Unit unit in units) {
                MkGameObject.Forget(unit.Id);
            }
        }
    }
}
