/*
 * Covers the game's model code on its own: A* pathfinding and grid conversion on a walled 10 by 10
 * grid, unit snapshots changed by equipped items, and the battle inventory with skills applied. It
 * also covers hero locking by ownership and free windows, and the animation queue with its clip
 * events. Tests that turn on MkGame's static debug flags turn them off in finally, so other tests
 * see the normal rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using Gve;
using Mk.Common;
using Mk.Common.Gamecore;

public class ModelDataTests {
    /** A 10x10 grid (2 world units a node) with a wall at column 5, rows 0-8 (and row 9 too when closed). */
    private static MkAStar CreateWalledGrid(bool closed) {
        // Extents 0 to 20 in x and z at 2 units a node give 10 nodes each way; grid y is world z.
        MkAStar aStar = new MkAStar(new Vector3(0, 0, 0), new Vector3(20, 0, 20), 2);
        int wall = aStar.CreatePermanentObstructionMask(0);
        for (int y = 0; y < (closed ? 10 : 9); y++) {
            aStar.SetObstructions(5, y, wall);
        }
        return aStar;
    }

    private static MkAStarPath FindPath(MkAStar aStar, int x0, int y0, int x1, int y1) {
        MkAStarPath path = new MkAStarPath(aStar);
        // PathToGoal fills the path object passed in, and callers read IsGoalReached and Path from
        // it afterwards.
        aStar.PathToGoal(new MkAStarPoint(x0, y0), new MkAStarPoint(x1, y1), MkAStar.ComputeH_Euclidian, 1, 0, false, path, int.MaxValue);
        return path;
    }

    [Fact]
    public void PathToUnreachableGoalEndsNearestIt() {
        MkAStar aStar = CreateWalledGrid(true);
        // With column 5 fully closed, the goal (8,2) cannot be reached, so the path ends at (4,2),
        // the reachable node beside the wall nearest the goal. The wall counts 10 obstructed
        // nodes, one per row.
        MkAStarPath path = FindPath(aStar, 1, 2, 8, 2);
        Assert.False(path.IsGoalReached);
        Assert.Equal(new MkAStarPoint(4, 2), path.Path.Last());
        Assert.Equal(10, aStar.FindAllObstructedNodes(MkAStar.PermanentObstructionMasks).Count);
    }

    [Fact]
    public void GridCoordinatesAndOffGridPoints() {
        MkAStar aStar = CreateWalledGrid(false);
        // World coordinates are divided by the node size, so x 5 gives 2.5 and z 2 gives 1. A
        // point off the grid throws unless the last argument is false, in which case x -1 clamps
        // to 0.
        Assert.Equal(new MkVector2(2.5f, 1), aStar.WorldToGrid(new Vector3(5, 0, 2)));
        Assert.Throws<ArgumentException>(() => aStar.WorldToGrid(new Vector3(-1, 0, 2)));
        Assert.Equal(new MkVector2(0, 1), aStar.WorldToGrid(new Vector3(-1, 0, 2), false));
        // Grid 2 maps to world 4 at 2 units a node, while x 12, which would be 24, lands on the
        // grid's edge at 20.
        Assert.Equal(new Vector3(20, 0, 4), aStar.GridToWorld(new MkVector2(12, 2)));
    }

    [Fact]
    public void EquippedItemUpgradesSnapshot() {
        MkUnitSnapshot warlock = MkUnitSnapshot.Create(GveDb.FindCharacter("Warlock"), new MkSkill[0]);
        int i = warlock.FindAbilityIndex("FireStrike_Warlock");
        float damage = warlock.Abilities[i].AttackDamageInstant;
        // The cooldowns and the lost hp are set before equipping, so the test can see that Equip
        // changes stats without resetting them.
        warlock.Abilities[i].TCooldownDoneMs = 5000;
        warlock.Attack.TCooldownDoneMs = 700;
        warlock.Hp -= 100;
        int maxHp = warlock.MaxHp;

        warlock.Equip(GveDb.FindItem("RingSpellDamage1"));
        // The spell-damage ring raises the ability's instant damage by 10%, while both cooldown
        // timers keep their values.
        Assert.Equal(damage * 1.1f, warlock.Abilities[i].AttackDamageInstant, 3);
        Assert.Equal(5000, warlock.Abilities[i].TCooldownDoneMs);
        Assert.Equal(700, warlock.Attack.TCooldownDoneMs);

        warlock.Equip(GveDb.FindItem("RingHealth2"));
        // The health ring raises max hp by 20%, rounded, and current hp keeps the 100 already lost
        // instead of refilling.
        Assert.Equal((int)Math.Round(maxHp * 1.2f), warlock.MaxHp);
        Assert.Equal(warlock.MaxHp - 100, warlock.Hp);

        MkUnitSnapshot copy = new MkUnitSnapshot();
        // Set gives the copy its own ability objects with equal values, so the two snapshots share
        // none of them.
        copy.Set(warlock);
        Assert.Equal(warlock.Abilities[i].AttackDamageInstant, copy.Abilities[i].AttackDamageInstant);
        Assert.NotSame(warlock.Abilities[i], copy.Abilities[i]);
    }

    [Fact]
    public void BattleInventoryAppliesSkills() {
        MkGame.DbgApplyAllSkills = true;
        try {
            // With the debug flag on, passing true applies skills: the Orc gets more max hp than
            // with false and more armor than its base character, and the default call lists 20
            // units.
            IMkUnitStats orc = GveDb.InitBattleInventory(null, true)["Orc"];
            Assert.Equal(20, GveDb.InitBattleInventory().Count);
            Assert.True(orc.StatSnapshot.MaxHp > GveDb.InitBattleInventory(null, false)["Orc"].StatSnapshot.MaxHp);
            Assert.True(orc.StatSnapshot.GetStat(MkStatKey.Armor) > GveDb.FindCharacter("Orc").GetStat(MkStatKey.Armor));
        } finally {
            MkGame.DbgApplyAllSkills = false;
        }
    }

    /// <summary>
    /// A minimal IMkUnitStats whose character is the Orc and whose snapshot is null, so only its
    /// Product affects locking.
    /// </summary>
    private class Hero : IMkUnitStats {
        public MkCharacter Character { get { return GveDb.FindCharacter("Orc"); } }
        public long StatSnapshotVersion { get { return 0; } }
        public MkUnitSnapshot StatSnapshot { get { return null; } }
        public MkDbProduct Product { get; set; }
    }

    [Fact]
    public void HeroIsLockedUnlessOwnedOrFree() {
        Hero hero = new Hero { Product = new MkDbProduct { ProductId = "Hero.Orc", Gold = 30, TFreeStart = 1000, TFreeEnd = 2000 } };
        // The free window runs from 1000 to 2000: at 500 the hero is locked, and at 1500 it is
        // free and so not locked. A hero with no product counts as owned, and DbgUnlockAll unlocks
        // even the locked case.
        Assert.True(MkUtil.IsLocked(hero, 500));
        Assert.True(hero.IsFree(1500));
        Assert.False(MkUtil.IsLocked(hero, 1500));
        Assert.True(new Hero().IsOwned());
        MkGame.DbgUnlockAll = true;
        try {
            Assert.False(MkUtil.IsLocked(hero, 500));
        } finally {
            MkGame.DbgUnlockAll = false;
        }
    }

    [Fact]
    public void AnimationQueueAndClipEvents() {
        // The unit starts at (2,2) facing +x, and the attack motion begins at 1000 heading to
        // (2,5).
        MkAStarUnitPosition start = new MkAStarUnitPosition(new MkVector2(2, 2), new MkVector2(1, 0));
        MkAnimationQueue queue = new MkAnimationQueue(null, start);
        MkAttack smash = GveDb.FindAttack("DarkSmash_DarkKnight");
        MkAnimationBatchMotion attack = new MkAnimationBatchMotion(queue, 1000, start, smash.AttackMotion, 0.25f, 2,
            new MkAStarUnitPosition(new MkVector2(2, 5), MkVector2.zero), 0);
        // Before the attack starts, the queue returns the very start position object. By 1500 the
        // unit faces +y, toward (2,5), and the motion lasts half the clip's Duration.
        Assert.Same(start, queue.ComputePosition(999));
        Assert.Equal(new MkVector2(0, 1), queue.ComputePosition(1500).Forward);
        Assert.Equal(smash.AttackMotion.Duration / 2, attack.Duration, 3);
        new MkAnimationIdle(queue, 1200, queue.ComputePosition(1200), "Idle", 1, 0.25f, 0.25f, 1);
        // The idle added at 1200 is the newest animation covering 1500, so Find returns it rather
        // than the attack.
        Assert.IsType<MkAnimationIdle>(queue.Find(1500));

        MkClipEventFactory.Clip(smash.AttackMotion.Name, MkClipEventFactory.Whip(12), MkClipEventFactory.Hit(18));
        List<MkClipEvent> events = new List<MkClipEvent>();
        // Event times are fractions of the clip, so 0.5 / Duration turns the time 0.5 into that
        // fraction. Only the Whip falls before it and only the Hit after it, and each call refills
        // the list, as the second result holds only the Hit.
        smash.AttackMotion.FindAllEvents(0, 0.5f / smash.AttackMotion.Duration, events);
        Assert.Equal(new[] { MkClipEvent.ClipEventType.Whip }, events.Select(x => x.EventType));
        smash.AttackMotion.FindAllEvents(0.5f / smash.AttackMotion.Duration, 1, events);
        Assert.Equal(new[] { MkClipEvent.ClipEventType.Hit }, events.Select(x => x.EventType));
    }
}
