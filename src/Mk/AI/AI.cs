/*
 * Each think, the practice AI decides an order for every living hero of its team. It gathers its
 * living heroes and the living enemy heroes it can see, and it refreshes the orb list and the
 * stash. Then it sorts each hero into one of three groups: carriers, fighters and free heroes.
 * Free heroes are then handed orbs to fetch, and the ones left over march on the enemy base. Move
 * orders pass through Order, which compares them with lastOrders so that a repeated order is not
 * sent on every think.
 */
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.MkAI;
using Mk.Common;
using Mk.Common.Gamecore;

namespace Mk.AI {
    public class AI {
        /**
         * The AI of practice games: carriers run home, heroes near a seen enemy fight it (with their
         * abilities when ready), the nearest free hero fetches each orb, the rest march on the enemy
         * base; stash items go to the weakest hero.
         */
        public class MkAIBase : MkAI {
            /// <summary>
            /// This holds the last move tag given to each hero. A hero starts fighting only through
            /// a call that bypasses this map, so its entry is removed at that point.
            /// </summary>
            private readonly Dictionary<MkCharacter, string> lastOrders = new Dictionary<MkCharacter, string>();
            private readonly List<MkAIDropSnapshot> drops = new List<MkAIDropSnapshot>();
            private readonly List<MkGameObjectCount> stash = new List<MkGameObjectCount>();

            protected override void Think(long tGameNow) {
                List<MkAIUnitInfo> own = GetUnitInfos(ClientNumber).Where(IsAlive).ToList();
                // These are the heroes of every other player, kept only while alive and visible to
                // this AI.
                List<MkAIUnitInfo> enemies = Enumerable.Range(0, Game.NPlayers).Where(x => x != ClientNumber)
                    .SelectMany(GetUnitInfos).Where(x => IsAlive(x) && x.Snapshot.IsVisibleToEnemy).ToList();
                drops.Clear();
                GameState.GetAIDropInfo(ClientNumber, drops);
                GameState.GetAIStash(ClientNumber, stash);
                if (Settings.UseItems && stash.Count > 0 && own.Count > 0) {
                    // One of the first stash item goes to the hero with the lowest MaxHp. For
                    // heroes with MaxHp 300 and 200, the 200 hero gets it.
                    Game.SendInventory(ClientNumber, 1, stash[0].GameObject, own.OrderBy(x => x.Snapshot.MaxHp).First().Character);
                }
                // This converts ranges in world units into the units of Position. With GridSize
                // 0.5, an AggroRange of 25 becomes 50.
                float gridPerWorld = 1f / Game.AStar.GridSize;
                List<MkAIUnitInfo> free = new List<MkAIUnitInfo>();
                foreach (MkAIUnitInfo unit in own) {
                    MkAIUnitInfo enemy = enemies.OrderBy(x => (x.Position - unit.Position).magnitude).FirstOrDefault();
                    // Carrying an orb comes before fighting, so a carrier heads home even with an
                    // enemy beside it.
                    if (unit.Snapshot.IsCarryingDrop) {
                        Order(unit.Character, "home", () => Game.SendMoveUnit(unit.Character, new MkAStarUnitPosition(Game.HomeGrid(ClientNumber), MkVector2.zero)));
                    } else if (enemy != null && (enemy.Position - unit.Position).magnitude <= Settings.AggroRange * gridPerWorld) {
                        // The AI picks the first ability that is off cooldown, deals instant
                        // damage and reaches this enemy. If no ability qualifies, the hero makes a
                        // plain attack.
                        MkAbilitySnapshot ability = Settings.UseAbilities ? unit.Snapshot.Abilities.FirstOrDefault(x => x.TCooldownDoneMs <= tGameNow
                            && x.AttackDamageInstant > 0 && (enemy.Position - unit.Position).magnitude <= x.Range * gridPerWorld) : null;
                        if (ability != null) {
                            Game.SendAbility(unit.Character, ability.Attack, enemy.Character, enemy.Position, 0);
                        } else {
                            Game.SendAttackUnit(unit.Character, enemy.Character);
                        }
                        lastOrders.Remove(unit.Character);
                    } else {
                        free.Add(unit);
                    }
                }
                // Each orb claims at most one free hero, the nearest one. Once no free heroes
                // remain, the remaining orbs get no fetcher.
                foreach (MkAIDropSnapshot drop in drops.Where(x => x.State == MkDropCarryState.OnGround || x.State == MkDropCarryState.Secured)) {
                    MkAIUnitInfo fetcher = free.OrderBy(x => (x.Position - drop.Grid).magnitude).FirstOrDefault();
                    if (fetcher != null) {
                        free.Remove(fetcher);
                        Order(fetcher.Character, "drop" + drop.DropNumber, () => Game.SendDropMoveUnit(fetcher.Character, new MkAStarUnitPosition(drop.Grid, MkVector2.zero), drop.DropNumber));
                    }
                }
                // Client 0 marches on team 1's home, and every other client marches on team 0's
                // home.
                int enemyTeam = ClientNumber == 0 ? 1 : 0;
                foreach (MkAIUnitInfo unit in free) {
                    Order(unit.Character, "march", () => Game.SendMoveUnit(unit.Character, new MkAStarUnitPosition(Game.HomeGrid(enemyTeam), MkVector2.zero)));
                }
                // The keys are copied with ToList because removing entries while enumerating the
                // dictionary would throw.
                foreach (MkCharacter dead in lastOrders.Keys.Where(x => !own.Any(u => u.Character == x)).ToList()) {
                    lastOrders.Remove(dead);
                }
            }

            /** Sends an order unless the unit already has it. */
            private void Order(MkCharacter character, string order, System.Action send) {
                string last;
                if (!lastOrders.TryGetValue(character, out last) || last != order) {
                    lastOrders[character] = order;
                    send();
                }
            }
        }
    }
}
