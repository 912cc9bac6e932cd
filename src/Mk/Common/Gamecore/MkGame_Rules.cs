/*
 * Runs one lockstep turn at a time. The lockstep layer calls ExecuteTurn with the turn number and
 * that turn's commands. Execute first applies each command to the unit records. UpdateUnit then
 * turns each unit's standing order into moves and casts. The event queue runs what was scheduled
 * for later: hits landing, damage ticks, conditions expiring, respawns and orb spawns. UpdateDrops
 * and UpdateVisibility settle orbs and sight, and CheckVictory ends the game. Every step reads and
 * writes the shared units, drops and stashes. Each step appends client actions to turnActions,
 * which goes to ActionReader as the turn's last step. All times are game milliseconds derived from
 * the turn number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Gve;
using Mk.Common.GveInterface;

namespace Mk.Common.Gamecore {
    /** The rules: heroes, their orders, attacks and abilities, orbs, death and victory. Distances are grid units. */
    public partial class MkGame {
        /// <summary>
        /// The first orb is scheduled this long after the turn in which the battle starts, and
        /// SpawnDrop then repeats every DropIntervalMs.
        /// </summary>
        private const long FirstDropMs = 10000;
        private const long DropIntervalMs = 20000;
        /// <summary>
        /// When this many orbs lie OnGround, SpawnDrop skips that spawn but still schedules the
        /// next one.
        /// </summary>
        private const int MaxDropsOnGround = 3;
        /// <summary>
        /// Grid units. It is how near a DropMove unit must get to pick up its orb, and also how far
        /// from the caster a Pull sets its victim.
        /// </summary>
        private const float PickupRange = 1.5f;
        /// <summary>
        /// Grid units from HomeGrid, compared as they stand; HomeDefenseRange, by contrast, is
        /// scaled by GridPerWorld.
        /// </summary>
        private const float ReturnRange = 4f;
        /** Heroes this close to their home (world units) take half damage. */
        private const float HomeDefenseRange = 12f;
        /// <summary>
        /// MoveTo multiplies the speed by this while the hero carries an orb.
        /// </summary>
        private const float CarrySpeedFactor = 0.5f;
        /// <summary>
        /// The respawn delay is RespawnBaseMs plus RespawnPerKillMs times the team's earlier deaths
        /// (see Kill).
        /// </summary>
        private const long RespawnBaseMs = 10000;
        private const long RespawnPerKillMs = 5000;
        /// <summary>
        /// Snapshot.IsUnderAttack stays true for this long after the last Damage call on the hero.
        /// </summary>
        private const long UnderAttackMs = 2000;
        /** Heroes regain their HpRegen every second. */
        private const int RegenTurns = 1000 / MkLockStep.TurnMs;
        /** How far the castle sees, world units. */
        private const float CastleObservationRange = 31f;
        /// <summary>
        /// The clip played by every idle animation this file starts: Stop, Place and respawn.
        /// </summary>
        private const string IdleClipName = "BattleIdle_X_X_X_1";
        private const float Forever = 3600f;

        /// <summary>
        /// The standing order that UpdateUnit acts on every turn. Cast, Place, Kill, a stun and an
        /// orb pickup all reset it to Idle.
        /// </summary>
        private enum Order { Idle, Move, DropMove, Attack, Ability }

        /** A hero in the game and what it is doing. */
        private class Unit {
            /// <summary>
            /// Equals the unit's index in units; commands name units and targets by this number.
            /// </summary>
            public int Number;
            public int Team;
            public MkCharacter Character;
            public MkUnitSnapshot Snapshot;
            public MkAnimationQueue Queue;
            public MkAnimation Animation;
            public MkAStarUnitPosition Home;
            public Order Order;
            /// <summary>
            /// Grid position of the last order. For a direction ability without a target it holds a
            /// direction vector instead (see UpdateUnit).
            /// </summary>
            public MkVector2 Goal;
            public Unit Target;
            /// <summary>
            /// Number of the orb a DropMove order goes for.
            /// </summary>
            public int DropNumber;
            /// <summary>
            /// Index into Snapshot.Abilities of the ability ordered last; EndAbilityOrder reads it
            /// every turn.
            /// </summary>
            public int AbilityIndex;
            /** The client's count of the ability ordered, its UIStateCount once the order ends: cast, or not */
            public int AbilityUIStateCount;
            /// <summary>
            /// UpdateUnit ignores the unit until this time. Cast sets it to the end of the attack
            /// motion, and a stun resets it to the hit time.
            /// </summary>
            public long TBusyUntil;
            public long TUnderAttackUntil;
            /// <summary>
            /// Kept only for debugUpdateUnitMovement.
            /// </summary>
            public MkAStarPath Path;
            /** Shown to the other teams wherever it stands (by the tutorial) */
            public bool IsRevealed;

            public MkId Id { get { return Character.Id; } }
            public bool IsAlive { get { return Snapshot.Hp > 0; } }
            /// <summary>
            /// The position at any game time, computed from the animation queue that Animate feeds.
            /// </summary>
            public MkAStarUnitPosition Position(long t) { return Queue.ComputePosition(t); }
        }

        /** An orb on the battle floor. */
        private class Drop {
            /// <summary>
            /// Equals the orb's index in drops. ReturnDrop also uses it to choose the item.
            /// </summary>
            public int Number;
            public MkDropType DropType;
            public bool IsPillar;
            public long TDrop;
            /// <summary>
            /// OnGround, then Carried, then Returned. A fumbled orb becomes Secured and can be
            /// picked up again.
            /// </summary>
            public MkDropCarryState State;
            /// <summary>
            /// Set only while the orb is Carried.
            /// </summary>
            public Unit Carrier;
            /// <summary>
            /// While the orb is carried, UpdateDrops moves this to the carrier's position every
            /// turn.
            /// </summary>
            public MkVector2 Grid;
        }

        private readonly ReadOnlyCollection<MkDropLocation> dropLocations;
        private readonly ReadOnlyCollection<MkVector3> castleObserverPositions;
        /// <summary>
        /// Never shrinks: dead heroes stay in the list with Hp 0, so Unit.Number stays a valid
        /// index.
        /// </summary>
        private readonly List<Unit> units = new List<Unit>();
        /// <summary>
        /// Never shrinks either; returned orbs remain with state Returned.
        /// </summary>
        private readonly List<Drop> drops = new List<Drop>();
        /// <summary>
        /// One counter per client, indexed by client number and filled in the constructor.
        /// </summary>
        private readonly List<MkGameObjectCounter> stashes = new List<MkGameObjectCounter>();
        /// <summary>
        /// Keyed by team. An empty name counts as lifted, because Damage requires Length &gt; 0.
        /// </summary>
        private readonly Dictionary<int, string> soleLethalAbility = new Dictionary<int, string>();
        private readonly MkEventQueue events = new MkEventQueue();
        /// <summary>
        /// Cleared at the start of each turn, appended to by every step, and handed to ActionReader
        /// at its end.
        /// </summary>
        private readonly List<MkGameAction2> turnActions = new List<MkGameAction2>();
        /// <summary>
        /// Orbs whose state changed since the last report. UpdateDrops reports them and clears the
        /// set.
        /// </summary>
        private readonly HashSet<Drop> changedDrops = new HashSet<Drop>();
        /// <summary>
        /// Deaths so far per team, indexed by team number; Kill uses the count to lengthen the
        /// respawn delay.
        /// </summary>
        private readonly int[] deaths = new int[8];
        /// <summary>
        /// Set once, when all units are placed and all clients are Ready. It gates the first orb
        /// spawn and CheckVictory.
        /// </summary>
        private bool isBattleStarted;
        /// <summary>
        /// Once set, ExecuteTurn returns at once and pending respawns do nothing.
        /// </summary>
        private bool isOver;
        /// <summary>
        /// Round-robin counter over the non-home drop locations.
        /// </summary>
        private int nextDropLocation;
        /// <summary>
        /// Pairs each EffectStart with its EffectEnd.
        /// </summary>
        private int nextEffectInstance = 1;
        /// <summary>
        /// AI queries read unit positions at this time.
        /// </summary>
        private long tLastTurnEnd;

        /// <summary>
        /// Converts world units (ranges, radii, speeds) to grid units. For example, with GridSize
        /// 0.5 a range of 6 world units becomes 12 grid units.
        /// </summary>
        private float GridPerWorld { get { return 1f / AStar.GridSize; } }

        /** Where a team's carriers return orbs. */
        public MkVector2 HomeGrid(int teamNumber) {
            // The team's DropReturnLocation, converted to grid.
            return AStar.WorldToGrid(Battle.Teams[teamNumber].DropReturnLocation.Position.toVector3, false);
        }

        private Unit FindUnit(MkCharacter character) {
            // Matches by reference; the same prototype object is the unit's Character unless
            // AddUnit cloned it.
            Unit unit = units.FirstOrDefault(x => x.Character == character);
            if (unit == null) {
                throw new ArgumentException("MkGame no unit " + character);
            }
            return unit;
        }

        /// <summary>
        /// Called by the lockstep layer with the commands of one turn, in the same order on each
        /// client.
        /// </summary>
        private void ExecuteTurn(int turn, List<MkAction> actions) {
            if (isOver) {
                return;
            }
            // Real time, used only to measure how long the turn takes.
            long tStartExecute = MkUtil.TimeElapsedMs;
            // Game time comes from the turn number: turn 5 covers 5*TurnMs up to 6*TurnMs. The
            // long cast keeps the product from overflowing int.
            long t = (long)turn * MkLockStep.TurnMs;
            long tEnd = t + MkLockStep.TurnMs;
            turnActions.Clear();
            // Commands are applied before units update, so an order given for this turn already
            // acts in this turn.
            foreach (MkAction action in actions) {
                Execute(action, t);
            }
            // Checked every turn until it passes. The battle starts in the first turn with every
            // unit placed and every client Ready.
            if (!isBattleStarted && units.Count == NAllUnits && ClientGameStates.All(x => x == MkGameState.Ready)) {
                isBattleStarted = true;
                if (!GameInfo.IsTutorial) {
                    // SpawnDrop schedules each following spawn itself, so this one event starts
                    // the whole cycle.
                    events.Add(t + FirstDropMs, () => SpawnDrop(t + FirstDropMs));
                }
            }
            foreach (Unit unit in units) {
                // Regeneration happens on turns 0, RegenTurns, 2*RegenTurns and so on, capped at
                // MaxHp.
                if (turn % RegenTurns == 0 && unit.IsAlive) {
                    unit.Snapshot.Hp = Math.Min(unit.Snapshot.MaxHp, unit.Snapshot.Hp + (int)unit.Snapshot.GetStat(MkStatKey.HpRegen));
                }
                UpdateUnit(unit, t);
                // Reports the ability count for a unit whose ability order is over. A cast in
                // UpdateUnit sets Idle, so the report comes in the same turn. Math.Max in
                // EndAbilityOrder makes repeating the report every turn harmless.
                if (unit.Order != Order.Ability) {
                    EndAbilityOrder(unit);
                }
            }
            // Runs after the unit updates, so a hit with zero delay scheduled this turn lands this
            // turn, as do events those events add.
            events.RunUntil(tEnd);
            // Drops and visibility are settled after the events, so deaths, fumbles and teleports
            // from this turn count.
            UpdateDrops(tEnd);
            UpdateVisibility(tEnd);
            if (units.Count > 0) {
                foreach (Unit unit in units) {
                    unit.Snapshot.IsUnderAttack = tEnd < unit.TUnderAttackUntil;
                }
                // A single snapshot action per turn, stamped at turn end, holds Clone() of every
                // unit's snapshot.
                turnActions.Add(new MkGameAction2UnitSnapshot(tEnd, units.Select(x => x.Snapshot.Clone()).ToArray()));
            }
            // Runs after the snapshot, so the Victory action follows the final state in the same
            // turn.
            CheckVictory(tEnd);
            tLastTurnEnd = tEnd;
            // EnqueueTurn sorts by trigger time. Effects from events carry their own times and
            // were appended out of order.
            ActionReader.EnqueueTurn(turnActions, tEnd);
            if (debugUpdateUnitMovement != null) {
                debugUpdateUnitMovement(units.Where(x => x.Path != null && x.Animation is MkAnimationMoveLinear)
                    .Select(x => new DbgUnitMovement(x.Path, x.Animation)).ToList());
            }
            TLastExecuteTurn = MkUtil.TimeElapsedMs;
            ExecuteTurnTime.Add((int)(TLastExecuteTurn - tStartExecute));
        }

        private void Execute(MkAction action, long t) {
            // An out-of-range unit number gives null. The commands handled in the first switch
            // don't need a unit.
            Unit unit = action.Unit >= 0 && action.Unit < units.Count ? units[action.Unit] : null;
            switch (action.Kind) {
                case MkAction.ActionKind.AddUnit:
                    AddUnit(action, t);
                    return;
                case MkAction.ActionKind.ClientGameState:
                    ClientGameStates[action.ClientNumber] = (MkGameState)action.Value;
                    return;
                case MkAction.ActionKind.SoleLethalAbility:
                    soleLethalAbility[action.ClientNumber] = action.Name;
                    return;
                case MkAction.ActionKind.CreateDrop:
                    CreateDrop(action.Position, MkDropType.DropType1, true, t);
                    return;
            }
            // A unit takes orders only from its own team's client. Inventory is exempt here
            // because Equip checks the stash owner itself.
            if (unit == null || (unit.Team != action.ClientNumber && action.Kind != MkAction.ActionKind.Inventory)) {
                log.Error("Execute invalid unit ", action);
                return;
            }
            switch (action.Kind) {
                case MkAction.ActionKind.Inventory:
                    // Inventory and UnitVisible return before the alive check, so they also apply
                    // to dead heroes.
                    Equip(unit, action.ClientNumber, GveDb.FindItem(action.Name), action.Count, t);
                    return;
                case MkAction.ActionKind.UnitVisible:
                    unit.IsRevealed = action.Value != 0;
                    SetConditions(unit, MkSpecialConditionFlags.Invisible, action.Value == 0);
                    return;
                case MkAction.ActionKind.Ability:
                    if (action.Value < 0 || action.Value >= unit.Snapshot.Abilities.Count) {
                        log.Error("Execute no such ability ", action);
                        return;
                    }
                    // Reports the previous ability order as done before it is overwritten, so the
                    // client's earlier count is not lost.
                    EndAbilityOrder(unit);
                    unit.AbilityIndex = action.Value;
                    unit.AbilityUIStateCount = action.Count;
                    // Falls through to the shared order handling below.
                    break;
            }
            // A dead unit keeps its old order. Its ability count is still recorded above.
            if (!unit.IsAlive) {
                return;
            }
            // A target of -1 means none: the order aims at Goal instead.
            unit.Target = action.Target >= 0 ? units[action.Target] : null;
            unit.Goal = action.Position;
            switch (action.Kind) {
                case MkAction.ActionKind.MoveUnit:
                    unit.Order = Order.Move;
                    MoveTo(unit, unit.Goal, t);
                    break;
                case MkAction.ActionKind.DropMoveUnit:
                    unit.Order = Order.DropMove;
                    unit.DropNumber = action.Value;
                    MoveTo(unit, unit.Goal, t);
                    break;
                case MkAction.ActionKind.AttackUnit:
                    // Attack and Ability only set the order; UpdateUnit approaches and casts in
                    // later turns.
                    unit.Order = Order.Attack;
                    break;
                case MkAction.ActionKind.Ability:
                    unit.Order = Order.Ability;
                    break;
                case MkAction.ActionKind.Idle:
                    unit.Order = Order.Idle;
                    Stop(unit, t);
                    break;
            }
        }

        /**
         * The unit is the client's hero (a copy with an id of its own when the hero is already in the game, or is another
         * player's: this client's own team has the heroes it chose), at full health with its skills.
         */
        private void AddUnit(MkAction action, long t) {
            string[] names = action.Name.Split('|');
            MkGameObject prototype;
            // Objects registered by SendGameObjects take precedence over the database.
            if (!gameObjects.TryGetValue(names[0], out prototype)) {
                prototype = GveDb.FindCharacter(names[0]);
            }
            // In PvP, the heroes of the other clients are always clones. Against the AI every team
            // lives on this client, so only duplicates are cloned.
            bool isOtherPlayers = !vsAi && action.Value != ClientNumber;
            MkCharacter character = (MkCharacter)(isOtherPlayers || units.Any(x => x.Character == prototype) ? prototype.CloneWithNewId() : prototype);
            character.Register();
            // Home is also where the hero respawns (see Kill).
            MkAStarUnitPosition home = new MkAStarUnitPosition(action.Position, action.Forward);
            Unit unit = new Unit {
                Number = units.Count, Team = action.Value, Character = character, Home = home,
                Snapshot = MkUnitSnapshot.Create(character, names.Skip(1).Select(x => GveDb.FindSkill(int.Parse(x)))), Queue = new MkAnimationQueue(AStar, home)
            };
            unit.Snapshot.IsOnMap = true;
            units.Add(unit);
            turnActions.Add(new MkGameAction2AddUnit(t, unit.Team, unit.Id, home));
            Stop(unit, t);
        }

        #region Orders

        private void UpdateUnit(Unit unit, long t) {
            // Dead, busy or stunned units skip the turn entirely and keep their order.
            if (!unit.IsAlive || t < unit.TBusyUntil || unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Stunned)) {
                return;
            }
            MkAStarUnitPosition position = unit.Position(t);
            // The attack motion started by Cast has finished, so the unit goes back to idling.
            if (unit.Animation is MkAnimationBatchMotion && t >= unit.Animation.TEnd) {
                Stop(unit, t);
            }
            switch (unit.Order) {
                case Order.Move:
                case Order.DropMove:
                    // Move ends when the path is walked. DropMove also ends then, unless its orb
                    // is still uncarried, not returned and within PickupRange; the order then
                    // stays, so UpdateDrops hands the orb to this unit.
                    if (t >= unit.Animation.TEnd && (unit.Order == Order.Move || !drops.Any(x => x.Number == unit.DropNumber && x.Carrier == null
                            && x.State != MkDropCarryState.Returned && (x.Grid - position.Grid).magnitude <= PickupRange))) {
                        unit.Order = Order.Idle;
                        Stop(unit, t);
                    }
                    break;
                case Order.Attack:
                    // The attack is dropped as soon as the target dies or the unit's team loses
                    // sight of it.
                    if (!unit.Target.IsAlive || !IsVisibleTo(unit.Target, unit.Team)) {
                        unit.Order = Order.Idle;
                        Stop(unit, t);
                    } else {
                        // Chases the target's current position each turn.
                        ApproachAndCast(unit, unit.Snapshot.Attack, unit.Target, unit.Target.Position(t).Grid, position, t);
                    }
                    break;
                case Order.Ability:
                    MkAbilitySnapshot ability = unit.Snapshot.Abilities[unit.AbilityIndex];
                    // An ability still on cooldown, or aimed at a dead or hidden target, drops the
                    // order; the loop in ExecuteTurn then reports the count.
                    if (t < ability.TCooldownDoneMs || (unit.Target != null && (!unit.Target.IsAlive || !IsVisibleTo(unit.Target, unit.Team)))) {
                        unit.Order = Order.Idle;
                    } else if (IsSelfCast(ability.Attack) || unit.Target == unit) {
                        Cast(unit, ability, unit, position.Grid, t);
                    } else {
                        MkVector2 goal = unit.Target != null ? unit.Target.Position(t).Grid : unit.Goal;
                        if (IsDirection(ability.Attack.TargetType) && unit.Target == null) {
                            // For example, range 8, GridPerWorld 0.5, Goal (1,0) and position
                            // (10,10) aim at (14,10).
                            Cast(unit, ability, null, position.Grid + ability.Range * GridPerWorld * unit.Goal, t); // Goal: the client's direction
                        } else {
                            ApproachAndCast(unit, ability, unit.Target, goal, position, t);
                        }
                    }
                    break;
                case Order.Idle:
                    // An idle unit auto-attacks the nearest enemy that is alive, visible to its
                    // team and within attack range.
                    if (!DbgDisableAutoAttack && t >= unit.Snapshot.Attack.TCooldownDoneMs) {
                        float range = unit.Snapshot.Attack.Range * GridPerWorld;
                        Unit enemy = units.Where(x => x.Team != unit.Team && x.IsAlive && IsVisibleTo(x, unit.Team)
                                && (x.Position(t).Grid - position.Grid).magnitude <= range)
                            .OrderBy(x => (x.Position(t).Grid - position.Grid).magnitude).FirstOrDefault();
                        if (enemy != null) {
                            Cast(unit, unit.Snapshot.Attack, enemy, enemy.Position(t).Grid, t);
                        }
                    }
                    break;
            }
        }

        /** Reports the ability ordered last as done with, cast or not (its UIStateCount), so the client's button takes orders again. */
        private void EndAbilityOrder(Unit unit) {
            // For example, with UIStateCount 5 and an order count of 4 the value stays 5; it never
            // goes down.
            MkAbilitySnapshot ability = unit.Snapshot.Abilities[unit.AbilityIndex];
            ability.UIStateCount = Math.Max(ability.UIStateCount, unit.AbilityUIStateCount);
        }

        /** Casts when the target is in range, else runs toward it. */
        private void ApproachAndCast(Unit unit, MkAbilitySnapshot ability, Unit target, MkVector2 goal, MkAStarUnitPosition position, long t) {
            float distance = (goal - position.Grid).magnitude;
            if (distance <= ability.Range * GridPerWorld) {
                if (t >= ability.TCooldownDoneMs) {
                    Cast(unit, ability, target, goal, t);
                } else if (unit.Animation is MkAnimationMoveLinear) {
                    Stop(unit, t);
                }
            } else if (!(unit.Animation is MkAnimationMoveLinear) || (((MkAnimationMoveLinear)unit.Animation).Path.Points.Last() - goal).magnitude > 1f) {
                MoveTo(unit, goal, t);
            }
        }

        private void MoveTo(Unit unit, MkVector2 goal, long t) {
            MkAStarUnitPosition start = unit.Position(t);
            // For example, MoveSpeed 4 with GridPerWorld 0.5, while carrying and Slowed, gives
            // 4*0.5*0.5*0.5 = 0.5. Slowed and Hasted together cancel out.
            float speed = unit.Snapshot.MoveSpeed * GridPerWorld * (unit.Snapshot.IsCarryingDrop ? CarrySpeedFactor : 1f)
                * (unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Slowed) ? 0.5f : 1f)
                * (unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Hasted) ? 2f : 1f);
            unit.Path = new MkAStarPath(AStar);
            bool isReached = AStar.PathToGoal(AStar.GetGridPoint(start.Grid), AStar.GetGridPoint(goal), MkAStar.ComputeH_Euclidian,
                1f, 0f, false, unit.Path, int.MaxValue);
            // The first node is replaced by the exact start. The last node is replaced by the goal
            // only when the goal was reached; otherwise all later nodes are walked.
            List<MkVector2> points = new List<MkVector2> { start.Grid };
            List<MkAStarPoint> nodes = unit.Path.Path;
            for (int i = 1; i < nodes.Count - (isReached ? 1 : 0); i++) {
                points.Add(AStar.GetPointCenter(nodes[i]));
            }
            if (isReached) {
                points.Add(AStar.ClipGridPoint(goal)); // a goal off the grid is reached at its edge
            }
            MkMovePathLinear path = new MkMovePathLinear();
            path.Create(points.ToArray());
            // A path shorter than 0.01, zero speed or a Rooted unit means standing still instead.
            if (path.EndDistance < 0.01f || speed <= 0 || unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Rooted)) {
                Stop(unit, t);
                return;
            }
            Animate(unit, new MkAnimationMoveLinear(unit.Queue, t, start, speed, 0, path.EndDistance, path, Forever), new MkGameAction2AnimateMovePath(), t);
        }

        /** Stands where the unit is. */
        private void Stop(Unit unit, long t) {
            Animate(unit, new MkAnimationIdle(unit.Queue, t, unit.Position(t), IdleClipName, 1f, 0.2f, 0.2f, Forever), new MkGameAction2AnimateIdle(), t);
        }

        /// <summary>
        /// Replaces the unit's current animation and reports it to the client in this turn's
        /// actions.
        /// </summary>
        private void Animate(Unit unit, MkAnimation animation, MkGameAction2Animate action, long t) {
            unit.Animation = animation;
            action.Init(t, unit.Id, animation);
            turnActions.Add(action);
        }

        #endregion Orders

        #region Attacks

        /// <summary>
        /// Self-cast abilities fire where the caster stands, with no approach.
        /// </summary>
        private static bool IsSelfCast(MkAttack attack) {
            return attack.IsStim || attack.TargetType == MkAttackTargetType.Area || attack.TargetType == MkAttackTargetType.AreaInitialize
                || attack.TargetType == MkAttackTargetType.Flock;
        }

        /// <summary>
        /// Direction abilities travel from the caster along a direction for their range, rather
        /// than landing on a point.
        /// </summary>
        private static bool IsDirection(MkAttackTargetType targetType) {
            return targetType == MkAttackTargetType.Direction || targetType == MkAttackTargetType.Beam
                || targetType == MkAttackTargetType.DirectionLine || targetType == MkAttackTargetType.DirectionCone;
        }

        /** Plays the attack and lands it after its trigger delay (and the projectile's flight). */
        private void Cast(Unit unit, MkAbilitySnapshot ability, Unit target, MkVector2 goal, long t) {
            MkAttack attack = ability.Attack;
            MkAStarUnitPosition position = unit.Position(t);
            MkVector2 toGoal = goal - position.Grid;
            // No facing is given when the goal is the caster's own spot.
            MkAStarUnitPosition facing = toGoal.magnitude > 0 ? new MkAStarUnitPosition(goal, toGoal.normalized) : MkAStarUnitPosition.NotSet;
            if (attack.AttackMotion != null) {
                Animate(unit, new MkAnimationBatchMotion(unit.Queue, t, position, attack.AttackMotion, 0.1f, 1f, facing, 0), new MkGameAction2AnimateBatchMotion(), t);
            } else {
                Stop(unit, t);
            }
            // Animation durations are seconds. For example, a 0.8 s attack motion keeps the unit
            // busy for 800 ms; without a motion it is one turn.
            unit.TBusyUntil = t + (long)(unit.Animation is MkAnimationBatchMotion ? unit.Animation.Duration * 1000 : MkLockStep.TurnMs);
            // At least one turn, so a zero cooldown still allows only one cast per turn.
            ability.TCooldownDoneMs = t + Math.Max(ability.CooldownMs, MkLockStep.TurnMs);
            unit.Snapshot.TargetId = target != null ? target.Id : MkId.NotSet;
            if (unit.Order == Order.Ability) {
                unit.Order = Order.Idle;
            }
            // A direction ability aimed at the caster's own spot uses the way the caster faces.
            MkVector2 direction = IsDirection(attack.TargetType) ? (toGoal.magnitude > 0 ? toGoal.normalized : position.Forward) : MkVector2.zero;
            // For example, 6 grid units at speed 10 with GridPerWorld 0.5 fly 6/5 s = 1200 ms. A
            // speed of 0 means the attack lands without flight.
            long flightMs = attack.ProjectileSpeed > 0 ? (long)(toGoal.magnitude / (attack.ProjectileSpeed * GridPerWorld) * 1000) : 0;
            long tHit = t + (long)(ability.TriggerDuration * 1000) + flightMs;
            // Taken now, so the later EffectEnd action can name the same instance.
            int instance = nextEffectInstance++;
            MkGameAction2EffectStart effect = new MkGameAction2EffectStart {
                TTrigger = t, InstanceId = instance, EffectTag = attack.UnityName, MotionType = attack.EffectMotion,
                AttackerUnitId = unit.Id, FollowUnitId = target != null ? target.Id : MkId.NotSet,
                IsInvisibleToEnemy = unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Invisible),
                Radius = ability.Radius > 0 ? ability.Radius : -1f, DurationMs = (int)(tHit - t + ability.AttackDuration * 1000),
                StartPosition = position.Grid, EndPosition = IsDirection(attack.TargetType) ? position.Grid + ability.Range * GridPerWorld * direction : goal,
                Velocity = attack.ProjectileSpeed * direction, Positions = new List<MkVector2> { position.Grid, goal }
            };
            turnActions.Add(effect);
            // The hit and its effect end are both scheduled events. The start point is the
            // caster's position at cast time, captured here.
            events.Add(tHit, () => {
                Land(unit, ability, target, goal, position.Grid, direction, tHit);
                long tEffectEnd = tHit + (long)(ability.AttackDuration * 1000);
                events.Add(tEffectEnd, () => turnActions.Add(new MkGameAction2EffectEnd(tEffectEnd, instance)));
            });
        }

        /** The units the attack hits where it lands, and what it does to them and to the caster. */
        private void Land(Unit unit, MkAbilitySnapshot ability, Unit target, MkVector2 goal, MkVector2 start, MkVector2 direction, long t) {
            MkAttack attack = ability.Attack;
            float radius = ability.Radius * GridPerWorld;
            float range = ability.Range * GridPerWorld;
            // Aiming at a unit follows it to where it stands when the hit lands.
            MkVector2 center = target != null ? target.Position(t).Grid : goal;
            if (attack.HasFlag(MkAttackFlag.Teleport)) {
                // Teleport moves the caster before hits are counted, so hits around the caster use
                // the new position.
                Place(unit, IsDirection(attack.TargetType) ? start + range * direction : center, t);
            }
            MkVector2 caster = unit.Position(t).Grid;
            List<Unit> enemies = units.Where(x => x.Team != unit.Team && x.IsAlive).ToList();
            List<Unit> hit;
            switch (attack.TargetType) {
                case MkAttackTargetType.Self:
                    hit = new List<Unit> { target ?? unit };
                    break;
                case MkAttackTargetType.Flock:
                    // Flock hits allies in range, never the caster itself.
                    hit = units.Where(x => x.Team == unit.Team && x != unit && x.IsAlive && (x.Position(t).Grid - caster).magnitude <= range).ToList();
                    break;
                case MkAttackTargetType.DirectionCone:
                    hit = enemies.Where(x => (x.Position(t).Grid - caster).magnitude <= range).ToList();
                    break;
                case MkAttackTargetType.Area:
                case MkAttackTargetType.AreaInitialize:
                case MkAttackTargetType.DirectionLine:
                    // These hit enemies within the radius around the caster.
                    hit = enemies.Where(x => (x.Position(t).Grid - caster).magnitude <= radius).ToList();
                    break;
                case MkAttackTargetType.Direction:
                case MkAttackTargetType.Beam:
                    // The beam's half width is the larger of the ability radius and the projectile
                    // radius.
                    float halfWidth = Math.Max(radius, ability.ProjectileRadius * GridPerWorld);
                    hit = enemies.Where(x => IsNearSegment(x.Position(t).Grid, start, direction, range, halfWidth))
                        .OrderBy(x => (x.Position(t).Grid - start).magnitude).ToList();
                    break;
                default:
                    hit = radius > 0 ? enemies.Where(x => (x.Position(t).Grid - center).magnitude <= radius).ToList()
                        : target != null && target.IsAlive ? new List<Unit> { target } : new List<Unit>();
                    break;
            }
            // A stim affects only the caster, whatever was hit.
            if (attack.IsStim) {
                hit = new List<Unit> { unit };
            } else if (attack.HasFlag(MkAttackFlag.FirstHit)) {
                hit = hit.Take(1).ToList();
            }
            foreach (Unit victim in hit) {
                // Only enemies take damage; allies hit by Flock get only the conditions.
                if (victim.Team != unit.Team) {
                    Damage(victim, ability.AttackDamageInstant, attack, t);
                    // Ticks come every 100 ms within AttackDuration. For example, 0.5 s gives
                    // ticks at 100, 200, 300, 400 and 500 ms after the hit.
                    for (int i = 1; i * 100 <= ability.AttackDuration * 1000 && ability.AttackDamageContinuous > 0; i++) {
                        long tTick = t + i * 100;
                        events.Add(tTick, () => Damage(victim, ability.AttackDamageContinuous, attack, tTick));
                    }
                }
                // A victim killed by the instant damage gets no stun, pull or conditions.
                if (!victim.IsAlive) {
                    continue;
                }
                bool isStun = (attack.Condition & MkSpecialConditionFlags.Stunned) != 0;
                if (isStun || attack.HasFlag(MkAttackFlag.Fumble)) {
                    FumbleDrops(victim, t);
                }
                if (attack.HasFlag(MkAttackFlag.Pull)) {
                    MkVector2 away = victim.Position(t).Grid - caster;
                    // The victim is set PickupRange away from the caster on its own side; when
                    // both stand on the same spot it goes toward +x.
                    Place(victim, caster + (away.magnitude > 0 ? away.normalized : new MkVector2(1, 0)) * PickupRange, t);
                } else if (isStun) {
                    // A stun cancels what the victim was doing; the Stunned condition set below
                    // then makes UpdateUnit skip it.
                    victim.TBusyUntil = t;
                    victim.Order = Order.Idle;
                    Stop(victim, t);
                }
                if (attack.Condition != 0) {
                    SetConditions(victim, attack.Condition, true);
                    int condition = attack.Condition;
                    // The condition is copied into a local for the closure and cleared again after
                    // AttackDuration.
                    events.Add(t + (long)(ability.AttackDuration * 1000), () => SetConditions(victim, condition, false));
                }
            }
        }

        /** Moves a unit at once as far toward grid as the floor lets it, where it stands. */
        private void Place(Unit unit, MkVector2 grid, long t) {
            // Without a full path it stops at the centre of the last node A* reached; with one it
            // stands at the clipped grid point. The facing is kept and the order is reset to Idle.
            MkAStarUnitPosition from = unit.Position(t);
            MkAStarPath path = new MkAStarPath(AStar);
            MkVector2 to = AStar.PathToGoal(AStar.GetGridPoint(from.Grid), AStar.GetGridPoint(grid), MkAStar.ComputeH_Euclidian, 1f, 0f, false, path, int.MaxValue)
                ? AStar.ClipGridPoint(grid) : AStar.GetPointCenter(path.Path.Last());
            unit.Order = Order.Idle;
            Animate(unit, new MkAnimationIdle(unit.Queue, t, new MkAStarUnitPosition(to, from.Forward), IdleClipName, 1f, 0.2f, 0.2f, Forever), new MkGameAction2AnimateIdle(), t);
        }

        /// <summary>
        /// Direction must have length 1: along is then the distance along the line and across the
        /// distance from it. For example, p (3,0.5) from start (0,0) with direction (1,0) gives
        /// along 3 and across 0.5.
        /// </summary>
        private static bool IsNearSegment(MkVector2 p, MkVector2 start, MkVector2 direction, float length, float halfWidth) {
            MkVector2 d = p - start;
            float along = d.x * direction.x + d.y * direction.y;
            float across = Math.Abs(d.x * direction.y - d.y * direction.x);
            return along >= 0 && along <= length && across <= halfWidth;
        }

        private void SetConditions(Unit unit, int conditions, bool isSet) {
            // Conditions are bit flags, set with OR and cleared with AND NOT.
            unit.Snapshot.Conditions = isSet ? unit.Snapshot.Conditions | conditions : unit.Snapshot.Conditions & ~conditions;
        }

        private void Damage(Unit victim, float amount, MkAttack attack, long t) {
            if (!victim.IsAlive || victim.Snapshot.IsConditionSet(MkSpecialConditionFlags.Protected)) {
                return;
            }
            // For example, 100 damage against resist 25 gives 100*100/125 = 80, and 40 within
            // HomeDefenseRange of home.
            float resist = victim.Snapshot.GetStat(attack.IsMagic ? MkStatKey.MagicResist : MkStatKey.Armor);
            string sole;
            bool isSoleLethal = soleLethalAbility.TryGetValue(victim.Team, out sole) && sole.Length > 0;
            // Under a sole lethal ability, only that ability kills, in one hit; otherwise the
            // debug flags choose a one-hit kill.
            bool isOneHit = isSoleLethal ? sole == attack.UnityName : victim.Team == ClientNumber ? DbgOneHitSuicide : DbgOneHitKill;
            bool isHome = (victim.Position(t).Grid - HomeGrid(victim.Team)).magnitude <= HomeDefenseRange * GridPerWorld;
            int damage = isOneHit ? victim.Snapshot.Hp : (int)Math.Round(amount * 100 / (100 + resist) * (isHome ? 0.5f : 1f));
            // Under a sole lethal ability any other damage leaves the hero at 1 Hp at least.
            victim.Snapshot.Hp = Math.Max(isSoleLethal && !isOneHit ? 1 : 0, victim.Snapshot.Hp - damage);
            // The hero counts as under attack even when the damage rounds to 0.
            victim.TUnderAttackUntil = t + UnderAttackMs;
            if (victim.Snapshot.Hp == 0) {
                Kill(victim, t);
            }
        }

        /** Dead heroes come back home after a time that grows with each death of their team; the tutorial's enemies stay dead. */
        private void Kill(Unit unit, long t) {
            // A dying carrier drops its orbs where it falls.
            FumbleDrops(unit, t);
            unit.Snapshot.IsOnMap = false;
            unit.Order = Order.Idle;
            Stop(unit, t);
            // These units keep Hp 0 and never get a respawn event.
            if (GameInfo.IsTutorial && unit.Team != ClientNumber) {
                return;
            }
            // The count goes up after it is read. For example, a team's third death waits 10000 +
            // 5000*2 = 20000 ms.
            long tRespawn = t + RespawnBaseMs + RespawnPerKillMs * deaths[unit.Team]++;
            unit.Snapshot.TModeEnd = tRespawn;
            events.Add(tRespawn, () => {
                if (isOver) {
                    return;
                }
                unit.Snapshot.Hp = unit.Snapshot.MaxHp;
                unit.Snapshot.IsOnMap = true;
                // A respawned hero comes back at Home with full Hp and no conditions.
                unit.Snapshot.Conditions = 0;
                Animate(unit, new MkAnimationIdle(unit.Queue, tRespawn, unit.Home, IdleClipName, 1f, 0.2f, 0.2f, Forever), new MkGameAction2AnimateIdle(), tRespawn);
            });
        }

        private void CheckVictory(long t) {
            if (!isBattleStarted) {
                return;
            }
            // A team wins when only its units are alive, including while the others wait to
            // respawn. When no team is alive there is no winner.
            List<int> teamsAlive = units.Where(x => x.IsAlive).Select(x => x.Team).Distinct().ToList();
            if (teamsAlive.Count == 1) {
                isOver = true;
                turnActions.Add(new MkGameAction2Victory(t, teamsAlive[0]));
            }
        }

        #endregion Attacks

        #region Drops and items

        /** The next orb at the next drop location, then again after an interval. */
        private void SpawnDrop(long t) {
            // Home locations never get orbs. The others take turns in list order, and a primary
            // location gives a DropType2 pillar.
            List<MkDropLocation> locations = dropLocations.Where(x => !x.IsHome).ToList();
            if (locations.Count > 0 && drops.Count(x => x.State == MkDropCarryState.OnGround) < MaxDropsOnGround) {
                MkDropLocation location = locations[nextDropLocation++ % locations.Count];
                CreateDrop(AStar.WorldToGrid(location.Position.toVector3, false), location.IsPrimary ? MkDropType.DropType2 : MkDropType.DropType1, location.IsPrimary, t);
            }
            // Rescheduled even when this spawn was skipped.
            events.Add(t + DropIntervalMs, () => SpawnDrop(t + DropIntervalMs));
        }

        private void CreateDrop(MkVector2 grid, MkDropType dropType, bool isPillar, long t) {
            // Number is drops.Count before the Add, which keeps Number equal to the list index.
            Drop drop = new Drop { Number = drops.Count, DropType = dropType, IsPillar = isPillar, TDrop = t, State = MkDropCarryState.OnGround, Grid = grid };
            drops.Add(drop);
            changedDrops.Add(drop);
        }

        private void UpdateDrops(long t) {
            foreach (Drop drop in drops) {
                if (drop.State == MkDropCarryState.OnGround || drop.State == MkDropCarryState.Secured) {
                    // When several units qualify, the one with the lowest Number takes the orb.
                    // The taker's DropMove order ends at the pickup.
                    Unit taker = units.FirstOrDefault(x => x.IsAlive && x.Order == Order.DropMove && x.DropNumber == drop.Number
                        && (x.Position(t).Grid - drop.Grid).magnitude <= PickupRange);
                    if (taker != null) {
                        drop.State = MkDropCarryState.Carried;
                        drop.Carrier = taker;
                        taker.Snapshot.NDropsCarried++;
                        taker.Order = Order.Idle;
                        Stop(taker, t);
                        changedDrops.Add(drop);
                    }
                } else if (drop.State == MkDropCarryState.Carried) {
                    drop.Grid = drop.Carrier.Position(t).Grid;
                    // The orb is returned once its carrier comes within ReturnRange of the team's
                    // home.
                    if ((drop.Grid - HomeGrid(drop.Carrier.Team)).magnitude <= ReturnRange) {
                        ReturnDrop(drop, t);
                    }
                }
            }
            if (changedDrops.Count > 0) {
                // All orbs changed this turn are reported in a single action, ordered by Number.
                turnActions.Add(new MkGameAction2Drops(t, changedDrops.OrderBy(x => x.Number).Select(x => new MkGameAction2Drops.ActionDropState(
                    x.Number, x.DropType, x.IsPillar, x.TDrop, x.State, x.Carrier != null ? x.Carrier.Id : MkId.NotSet, x.Grid)).ToList()));
                changedDrops.Clear();
            }
        }

        /** A returned orb becomes an item of its grade in the team's stash. */
        private void ReturnDrop(Drop drop, long t) {
            Unit carrier = drop.Carrier;
            drop.State = MkDropCarryState.Returned;
            carrier.Snapshot.NDropsCarried--;
            changedDrops.Add(drop);
            // The item is chosen by the orb's number. For example, 5 matching items and orb 7 give
            // item 2. With no matching items the orb is returned and nothing is added.
            List<MkSkill> items = GveDb.Items.Where(x => x.DropType == drop.DropType).ToList();
            if (items.Count > 0) {
                stashes[carrier.Team].Add(items[drop.Number % items.Count], 1);
                AddTeamInfo(carrier.Team, t);
            }
        }

        private void FumbleDrops(Unit unit, long t) {
            // Fumbled orbs become Secured where the unit stands and can be picked up again.
            foreach (Drop drop in drops.Where(x => x.State == MkDropCarryState.Carried && x.Carrier == unit)) {
                drop.State = MkDropCarryState.Secured;
                drop.Carrier = null;
                drop.Grid = unit.Position(t).Grid;
                changedDrops.Add(drop);
            }
            unit.Snapshot.NDropsCarried = 0;
        }

        /** An equipped item raises the hero's stats. */
        private void Equip(Unit unit, int clientNumber, MkSkill item, int count, long t) {
            MkGameObjectCounter stash = stashes[clientNumber];
            // An invalid request is logged and ignored, with no change to stash or hero.
            if (item == null || unit.Team != clientNumber || count <= 0 || stash.GetCount(item) < count) {
                log.Warn("Equip invalid ", item, " x", count, " for ", unit.Character, " from client ", clientNumber);
                return;
            }
            // The items leave the stash before they are equipped; empty entries are then dropped
            // from the stash.
            stash.Add(item, -count);
            stash.RemoveEmpty();
            for (int i = 0; i < count; i++) {
                unit.Snapshot.Equip(item);
            }
            AddTeamInfo(clientNumber, t);
        }

        private void AddTeamInfo(int clientNumber, long t) {
            // Sends the client's whole stash, not just what changed.
            turnActions.Add(new MkGameAction2TeamInfo(t, clientNumber, stashes[clientNumber].Inventory.ToList()));
        }

        #endregion Drops and items

        #region Visibility

        /** Enemies see a unit within their heroes' or their castle's observation range, or one revealed, unless it is invisible. */
        private void UpdateVisibility(long t) {
            foreach (Unit unit in units) {
                // A dead unit is never visible to the enemy.
                unit.Snapshot.IsVisibleToEnemy = unit.IsAlive && Enumerable.Range(0, NPlayers).Any(x => x != unit.Team && IsSeenBy(unit, x, t));
            }
        }

        private bool IsSeenBy(Unit unit, int team, long t) {
            MkVector2 p = unit.Position(t).Grid;
            // Invisibility hides a unit from a team unless that team has a living IsSuperAwake
            // hero; it also overrides IsRevealed.
            if (unit.Snapshot.IsConditionSet(MkSpecialConditionFlags.Invisible)
                    && !units.Any(x => x.Team == team && x.IsAlive && x.Snapshot.IsConditionSet(MkSpecialConditionFlags.IsSuperAwake))) {
                return false;
            }
            if (unit.IsRevealed) {
                return true;
            }
            // A team's castle sees around its observer position, if the team has one.
            if (team < castleObserverPositions.Count
                    && (AStar.WorldToGrid(castleObserverPositions[team].toVector3, false) - p).magnitude <= CastleObservationRange * GridPerWorld) {
                return true;
            }
            // Each living hero sees within its own ObservationRange.
            return units.Any(x => x.Team == team && x.IsAlive && (x.Position(t).Grid - p).magnitude <= x.Snapshot.ObservationRange * GridPerWorld);
        }

        private bool IsVisibleTo(Unit unit, int team) {
            // Reads the flag from the last UpdateVisibility run. Units updated in a turn therefore
            // see what was visible at the end of the previous turn.
            return unit.Snapshot.IsVisibleToEnemy || unit.Team == team;
        }

        #endregion Visibility
    }
}
