/*
 * Runs the lockstep battle model without the client. The nested Battle builds a two-team MkGame on
 * a 100 by 60 A* grid, adds heroes by their Unity names and advances game time turn by turn. It
 * keeps every action the model releases for playback, and the tests then check those actions and
 * the unit snapshots that GetAIUnitInfo fills in. The game's clock is a delegate over Battle.T, so
 * game time advances when a test runs turns or sets T. The last test pairs two Battle instances
 * whose send delegates pass each client's messages to the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.MkAI;
using Gve;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using UnityEngine;
using Xunit;

public class GameTests {
    /** A battle floor 100 x 60 grid units (a world unit each) with the homes at grid x 10 and 90. */
    private class Battle {
        public readonly MkGame Game;
        /// <summary>
        /// Every action dequeued for playback across all Run calls, in dequeue order; tests search
        /// it by action type.
        /// </summary>
        public readonly List<MkGameAction2> Actions = new List<MkGameAction2>();
        /// <summary>
        /// Game time in milliseconds; the constructor hands the game a delegate that reads this
        /// field, so each change is seen without being passed in.
        /// </summary>
        public long T;

        /// <summary>
        /// With no aStar, the grid spans world x -50 to 50 and z -30 to 30 at cell size 1, which
        /// gives the 100 by 60 grid. vsAi makes the second slot an AI with number 0 instead of
        /// human player 2, and clientNumber and send let two instances talk to each other.
        /// </summary>
        public Battle(int nUnitsPerTeam, MkAStar aStar = null, bool vsAi = true, int clientNumber = 0, MkGame.SendMessageToOthers send = null, bool isTutorial = false) {
            MkDbGame gameInfo = new MkDbGame { GameId = 7, NTeams = 2, Flags = isTutorial ? MkDbGame.MkGameFlags.TutorialOnBlue : MkDbGame.MkGameFlags.None, NPlayersPerTeam = 1, NUnitsPerTeam = nUnitsPerTeam, Slots = new List<MkPlayerSlot> {
                new MkPlayerSlot(1, MkPlayerSlot.MkMatchType.Human), new MkPlayerSlot(vsAi ? 0 : 2, vsAi ? MkPlayerSlot.MkMatchType.AI : MkPlayerSlot.MkMatchType.Human) } };
            // The return drops at world x -40 and 40 lie at grid x 10 and 90 once the grid's -50
            // origin is taken off, so each home is 10 units from its end.
            List<MkDropLocation> drops = new List<MkDropLocation> {
                MkDropLocation.CreateReturn(new MkVector3(-40, 0, 0), 0), MkDropLocation.CreateReturn(new MkVector3(40, 0, 0), 1),
                MkDropLocation.CreateNeutral(new MkVector3(0, 0, 10), 0, true) };
            List<MkVector3> observers = new List<MkVector3> { new MkVector3(-56, 0, 0), new MkVector3(56, 0, 0) };
            Game = new MkGame(gameInfo, clientNumber, aStar ?? new MkAStar(new Vector3(-50, 0, -30), new Vector3(50, 0, 30), 1f),
                drops.AsReadOnly(), observers.AsReadOnly(), observers.AsReadOnly(), vsAi, () => T, null, send, null);
        }

        /// <summary>
        /// Positions are grid coordinates: x 12 is 2 units from team 0's home at x 10. Each unit
        /// starts facing along +x.
        /// </summary>
        public void Add(int team, string unityName, float x, float y) {
            Game.SendAddUnit(team, GveDb.FindCharacter(unityName), new MkAStarUnitPosition(new MkVector2(x, y), new MkVector2(1, 0)));
        }

        /// <summary>
        /// Index i follows the order of GetTeamCharacters, which the tests take to be the order in
        /// which the team's units were added.
        /// </summary>
        public MkCharacter Unit(int team, int i) {
            return Game.GetTeamCharacters(team)[i];
        }

        /// <summary>
        /// A fresh info is filled for this battle's own client number, so it holds this client's
        /// view of the unit.
        /// </summary>
        public MkAIUnitInfo Info(int team, int i) {
            MkAIUnitInfo info = new MkAIUnitInfo();
            Game.GetAIUnitInfo(Game.ClientNumber, Unit(team, i), info);
            return info;
        }

        /** Runs turns for ms of game time, playing back each action as the client does, by the last turn's end. */
        public void Run(long ms) {
            // Runs whole turns only: T grows by TurnMs on each pass until it reaches tEnd, so a
            // span that is not a multiple of TurnMs ends up to one turn past it. Each turn ticks
            // real-time messaging, lets the AIs act at the new time, then drains the actions whose
            // turn has ended.
            for (long tEnd = T + ms; T < tEnd;) {
                T += MkLockStep.TurnMs;
                Game.RealTimeMessaging.TickConnected();
                Game.UpdateAIs(T);
                MkGameAction2 action;
                // Dequeues until null, so every action due by the reader's turn end is taken in
                // this turn and not spread over later ones.
                while ((action = Game.ActionReader.DequeueActionForPlayback(Game.ActionReader.TTurnEnd)) != null) {
                    Actions.Add(action);
                }
            }
        }

        /** Runs until the condition holds, at most ms. */
        public void RunUntil(Func<bool> condition, long ms) {
            // The condition is checked before each turn, so nothing runs if it already holds; the
            // final assert reports T, so a timeout shows how far the game got.
            for (long tEnd = T + ms; !condition() && T < tEnd;) {
                Run(MkLockStep.TurnMs);
            }
            Assert.True(condition(), "not reached by t " + T);
        }
    }

    [Fact]
    public void AiAgainstAiGameRunsToVictory() {
        // Both teams get an MkAIBase. Team 1's InitAI returns the two units it wants, and their
        // names are added below, while team 0's heroes are fixed here.
        Battle battle = new Battle(2);
        battle.Game.InitAI(new Mk.AI.AI.MkAIBase(), 0);
        List<IMkUnitStats> team1 = battle.Game.InitAI(new Mk.AI.AI.MkAIBase(), 1);
        Assert.Equal(2, team1.Count);
        battle.Add(0, "Orc", 12, 28);
        battle.Add(0, "DarkKnight", 12, 32);
        battle.Add(1, team1[0].Character.UnityName, 88, 28);
        battle.Add(1, team1[1].Character.UnityName, 88, 32);
        // Caps the game at 30 minutes of game time.
        battle.RunUntil(() => battle.Actions.Any(x => x is MkGameAction2Victory), 30 * 60 * 1000);

        MkGameAction2Victory victory = battle.Actions.OfType<MkGameAction2Victory>().Single();
        // There is exactly one victory, and nothing is played back after it.
        Assert.Same(victory, battle.Actions.Last());
        int loser = 1 - victory.ClientNumberThatWon;
        // IndexOf maps each losing character back to its index for Info, and every one of them
        // must be at 0 Hp.
        Assert.All(battle.Game.GetTeamCharacters(loser), x => Assert.Equal(0, battle.Info(loser, battle.Game.GetTeamCharacters(loser).IndexOf(x)).Snapshot.Hp));
        Assert.Contains(battle.Actions, x => x is MkGameAction2AnimateBatchMotion);
    }

    [Fact]
    public void MoveFollowsAStarPathAroundObstruction() {
        MkAStar aStar = new MkAStar(new Vector3(-50, 0, -30), new Vector3(50, 0, 30), 1f);
        // Marks grid column 50, rows 10 to 49, as permanently obstructed: a wall straight across
        // the Orc's line from x 40.5 to 60.5 at y 30.5.
        for (int y = 10; y < 50; y++) {
            aStar.SetObstructions(50, y, aStar.CreatePermanentObstructionMask(0));
        }
        Battle battle = new Battle(1, aStar);
        battle.Add(0, "Orc", 40.5f, 30.5f);
        // The enemy hero is placed far from the wall and the path.
        battle.Add(1, "Warlock", 90.5f, 5.5f);
        // Gives the queued adds turns to execute before the move is sent.
        battle.Run(200);
        battle.Game.SendMoveUnit(battle.Unit(0, 0), new MkAStarUnitPosition(new MkVector2(60.5f, 30.5f), MkVector2.zero));
        battle.Run(200);

        MkGameAction2AnimateMovePath move = battle.Actions.OfType<MkGameAction2AnimateMovePath>().Single();
        // Samples the animated path every 50 ms from trigger to end; no sampled point may lie in
        // an obstructed cell.
        for (long t = move.TTrigger; t <= move.Animation.TEnd; t += 50) {
            MkAStarPoint node = aStar.GetGridPoint(move.ComputePosition(t).Grid);
            Assert.False(aStar.IsObstructed(node.X, node.Y, false), "through obstruction at " + node);
        }
        // The straight line is 20 grid units, so a path around the wall must last longer than 20 /
        // MoveSpeed seconds; for example, a speed of 4 sets a floor of 5 s.
        Assert.True(move.Animation.Duration > 20 / battle.Info(0, 0).Snapshot.MoveSpeed, "not around the wall");
        // Duration is in seconds, hence the factor of 1000 to wait out the whole walk.
        battle.Run((long)(move.Animation.Duration * 1000));
        Assert.True((battle.Info(0, 0).Position - new MkVector2(60.5f, 30.5f)).magnitude < 0.01f);
    }

    [Fact]
    public void AttackInRangeDealsTheDataDamageAndAKilledHeroComesBack() {
        Battle battle = new Battle(2);
        // The Orc at x 40 and the enemy Warlock at x 42 start 2 units apart, which the test takes
        // as attack range; the other two heroes stand far away.
        battle.Add(0, "Orc", 40, 30);
        battle.Add(0, "Warlock", 10, 5);
        battle.Add(1, "Warlock", 42, 30);
        battle.Add(1, "Orc", 90, 5);
        battle.Run(200);
        // Snapshots are taken before the attack, so MaxHp and the attack data come from unhurt
        // units.
        MkUnitSnapshot orc = battle.Info(0, 0).Snapshot;
        MkUnitSnapshot warlock = battle.Info(1, 0).Snapshot;
        battle.Game.SendAttackUnit(battle.Unit(0, 0), battle.Unit(1, 0));
        battle.RunUntil(() => battle.Info(1, 0).Snapshot.Hp < warlock.MaxHp, 3000);

        // Armor scales damage by 100 / (100 + armor): 50 instant damage against 25 armor gives 50
        // * 100 / 125 = 40, and Hp must fall by exactly that amount, rounded.
        float expected = orc.Attack.AttackDamageInstant * 100 / (100 + warlock.GetStat(MkStatKey.Armor));
        Assert.Equal(warlock.MaxHp - (int)Math.Round(expected), battle.Info(1, 0).Snapshot.Hp);

        // Allows up to two minutes of repeated attacks for the kill.
        battle.RunUntil(() => battle.Info(1, 0).Snapshot.Hp == 0, 120000);
        Assert.False(battle.Info(1, 0).Snapshot.IsOnMap);
        // While dead, the unit is off the map and TModeEnd holds its respawn time, which must
        // still lie ahead.
        long tRespawn = battle.Info(1, 0).Snapshot.TModeEnd;
        Assert.True(tRespawn > battle.T);
        // Waits until the respawn time, plus a 200 ms margin.
        battle.RunUntil(() => battle.Info(1, 0).Snapshot.IsOnMap, tRespawn - battle.T + 200);
        Assert.Equal(warlock.MaxHp, battle.Info(1, 0).Snapshot.Hp);
        // The hero comes back at the position it was added at, with full Hp.
        Assert.True((battle.Info(1, 0).Position - new MkVector2(42, 30)).magnitude < 0.01f);
    }

    [Fact]
    public void AreaAbilityHitsOnlyTheHeroesInsideItsArea() {
        Battle battle = new Battle(3);
        battle.Add(0, "Orc", 10, 30);
        battle.Add(0, "Warlock", 10, 5);
        battle.Add(0, "DarkKnight", 10, 55);
        battle.Add(1, "Warlock", 40, 30);
        // The enemy Warlock at 40,30 and Skeleton at 43,32 lie within 3 units of the aim point
        // 41,30, while Alien1 at 40,38 is about 8 units off it.
        battle.Add(1, "Skeleton", 43, 32);
        battle.Add(1, "Alien1", 40, 38);
        battle.Run(200);
        MkAttack cataclysm = battle.Unit(0, 0).Abilities.Single(x => x.UnityName == "Cataclysm_Orc");
        // The Orc at 10,30 is 31 units from the aim point and has to walk into range first.
        battle.Game.SendAbility(battle.Unit(0, 0), cataclysm, null, new MkVector2(41, 30), 1);
        battle.Run(200);
        Assert.Equal(0, battle.Info(0, 0).Snapshot.Abilities.Single(x => x.Attack == cataclysm).UIStateCount); // on its way: not cast yet
        battle.Run(4800); // walked into range, cast, landed; its effect runs 2 s more
        // The move is sent to another hero, team 0's Warlock, while the ability's effect is still
        // running.
        battle.Game.SendMoveUnit(battle.Unit(0, 1), new MkAStarUnitPosition(new MkVector2(10, 15), MkVector2.zero));
        battle.Run(500);
        Assert.Contains(battle.Actions.OfType<MkGameAction2AnimateMovePath>(), x => x.UnitId.Equals(battle.Unit(0, 1).Id)); // a later turn's move is not held behind the effect
        Assert.DoesNotContain(battle.Actions, x => x is MkGameAction2EffectEnd);
        // By now the ability's 2 s effect has had time to end.
        battle.Run(1500);
        Assert.Contains(battle.Actions, x => x is MkGameAction2EffectEnd);

        Assert.True(battle.Info(1, 0).Snapshot.Hp < battle.Info(1, 0).Snapshot.MaxHp);
        Assert.True(battle.Info(1, 1).Snapshot.Hp < battle.Info(1, 1).Snapshot.MaxHp);
        // Alien1, outside the area, and the caster itself both keep full Hp.
        Assert.Equal(battle.Info(1, 2).Snapshot.MaxHp, battle.Info(1, 2).Snapshot.Hp);
        Assert.Equal(battle.Info(0, 0).Snapshot.MaxHp, battle.Info(0, 0).Snapshot.Hp);
        MkAbilitySnapshot cast = battle.Info(0, 0).Snapshot.Abilities.Single(x => x.Attack == cataclysm);
        // The cast started a cooldown that outlasts the run, and UIStateCount went from 0 before
        // the cast to 1.
        Assert.True(cast.TCooldownDoneMs > battle.T);
        Assert.Equal(1, cast.UIStateCount);
    }

    [Fact]
    public void TutorialEnemyGoesWhereToldAndDiesOnlyToTheTaughtAbility() {
        // isTutorial sets the TutorialOnBlue flag, and MkAITutorial then controls team 1.
        Battle battle = new Battle(2, isTutorial: true);
        MkAITutorial ai = new MkAITutorial();
        battle.Game.InitAI(ai, 1);
        battle.Add(0, "Orc", 20, 30);
        battle.Add(0, "Warlock", 10, 5);
        battle.Add(1, "Warlock", 40, 30);
        battle.Add(1, "Skeleton", 90, 55);
        battle.Run(200);
        // The targets go to team 1's units in order; the second lies at y 64.5, beyond the grid's
        // 60.
        ai.SetUnitMoveTargets(new[] { new MkVector2(30, 30), new MkVector2(90, 64.5f) });
        ai.SetSoleLethalAbility("Cataclysm_Orc");
        battle.Run(4000);
        Assert.True((battle.Info(1, 0).Position - new MkVector2(30, 30)).magnitude < 0.01f);
        Assert.True((battle.Info(1, 1).Position - new MkVector2(90, 60)).magnitude < 0.01f); // a target off the grid: at its edge

        battle.Game.SendAttackUnit(battle.Unit(0, 0), battle.Unit(1, 0));
        battle.Run(30000);
        // Thirty seconds of plain attacks leave the Warlock hurt but alive, with 1 to 100 Hp; only
        // the Cataclysm cast below brings it to 0.
        Assert.InRange(battle.Info(1, 0).Snapshot.Hp, 1, 100);
        battle.Game.SendAbility(battle.Unit(0, 0), battle.Unit(0, 0).Abilities.Single(x => x.UnityName == "Cataclysm_Orc"), null, new MkVector2(30, 30), 1);
        battle.Run(60000);
        Assert.Equal(0, battle.Info(1, 0).Snapshot.Hp);
    }

    [Fact]
    public void CommandSentByOneClientExecutesOnBothClientsInTheSameTurn() {
        Battle[] clients = new Battle[2];
        // Until this turns true, messages to client 1 are dropped, as if it had not joined yet;
        // messages to client 0 always arrive.
        bool isListening1 = false;
        for (int c = 0; c < 2; c++) {
            int other = 1 - c;
            // Passes the first length bytes of each message straight into the other client's
            // HandleMessage; the reliable flag is not used.
            clients[c] = new Battle(1, null, false, c, (reliable, bytes, length) => {
                if (other == 0 || isListening1) {
                    clients[other].Game.RealTimeMessaging.HandleMessage(bytes.Take(length).ToArray());
                }
            });
        }
        clients[0].Add(0, "Orc", 20, 30);
        // Client 0 plays 500 ms alone before client 1 listens.
        clients[0].Run(500);
        isListening1 = true;
        // Client 1's clock starts 30 ms in, so the two clocks are out of step.
        clients[1].T = 30;
        clients[1].Add(1, "Orc", 80, 30); // the hero client 0 chose too
        clients[1].Run(300);
        clients[0].Run(300);
        // After one exchange, client 1 has played back no add yet.
        Assert.Empty(clients[1].Actions.OfType<MkGameAction2AddUnit>());
        // Alternates the clients in 100 ms slices, ten each, so each one receives the other's
        // turns as it runs.
        for (int i = 0; i < 20; i++) {
            clients[i % 2].Run(100);
        }
        Assert.All(clients, x => Assert.Equal(2, x.Actions.OfType<MkGameAction2AddUnit>().Count()));
        Assert.Same(GveDb.FindCharacter("Orc"), clients[1].Unit(1, 0)); // its own unit is the hero it chose (its unit button's)

        clients[0].Game.SendMoveUnit(clients[0].Unit(0, 0), new MkAStarUnitPosition(new MkVector2(30, 30), MkVector2.zero));
        clients[0].Run(500);
        // Client 0 alone does not play back its own move while client 1 has not run the matching
        // turns.
        Assert.Empty(clients[0].Actions.OfType<MkGameAction2AnimateMovePath>());
        clients[1].Run(1000);
        clients[0].Run(100);
        MkGameAction2AnimateMovePath[] moves = clients.Select(x => x.Actions.OfType<MkGameAction2AnimateMovePath>().Single()).ToArray();
        Assert.Equal(moves[0].TTrigger, moves[1].TTrigger);
        // Both clients trigger the move at the same time and put the unit on the same grid cell
        // 700 ms into it.
        Assert.Equal(moves[0].ComputePosition(moves[0].TTrigger + 700).Grid, moves[1].ComputePosition(moves[1].TTrigger + 700).Grid);
    }
}
