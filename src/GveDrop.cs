using System;
using System.Collections.Generic;
using Mk.Common;
using Mk.Common.GveInterface;
using Mk.Common.Gamecore;
using Mk.Common.Json;
using UnityEngine;
using ActionDropState = Mk.Common.GveInterface.MkGameAction2Drops.ActionDropState;

/// <summary>
/// Represents an instance of a drop (a pickup object.)
///
/// It implements a state machine for pickup, carry, and depositing. 
///
/// Most of the state machine tasks are written with "MakeshiftAI"
/// in mind, that is, the AI wil need to be aware to use the rules 
/// such that only one player character ("Unit") can reliably trigger
/// a DropClaim action. 
///
/// Once a drop is returned, it is removed from the set of active drops
/// and animated to its stash position before being destroyed.
///
/// Currently there are the possibility for drop chains - units will
/// lock into a "follow" with one another. However, this is not used
/// by AI and currently unclear how much effort to make on part
/// of AI.
/// </summary>
public class GveDrop : MonoBehaviour {
    /// <summary>
    /// Common logger object for MakeshiftArena.
    /// </summary>
    private static readonly MkLog log = new MkLog(typeof(GveDrop));
    
    private const bool Verbose = true;
    /// <summary>
    /// Chain drop to the unit sprite when picked up, or another drop sprite.
    /// </summary>
    private const bool FollowAsChain = true;
    /// <summary>
    /// Horizontal distance below which a carried drop does not move toward its follow point.
    /// </summary>
    private const float MinFollowRange = 0.7f; 
    /// <summary>
    /// Horizontal distance at which a carried drop follows at full speed.
    /// </summary>
    private const float MaxFollowRange = 2f; 
    /// <summary>
    /// Height off ground for "chained" drop sprite.
    /// </summary>
    private const float FollowElevation = 5.3299994f;
    /// <summary>
    /// Lerp scale per second for the Update loop.
    /// </summary>
    private const float FollowAccelerationScale = 2f; 
    
    private const float DropBallElevation = 3.7309995f;
    /// <summary>
    /// Height off ground for sprite on a pillar.
    /// </summary>
    private const float DropBallElevationPillar = 2.5f;
    /// <summary>
    /// The move-to-stash (or return to neutral) should take 1 second
    /// </summary>
    private const float MoveToStashDurationSec = 1f;

    private const float DropScaleWeapons = 2f;
    private const float DropElevation = 1.5f;
    private const float DropMaxWeaponLength = 1.5f;

    /// <summary>
    /// Base radius of the hit test collider, widened by the global touch error radius.
    /// </summary>
    private const float DropHitTestRadius = 1f;
    private const float DropHitTestHeight = 4.5f;

    /// <summary>
    /// Minimum time in milliseconds between return animations of drops carried by the same unit.
    /// </summary>
    private const int DTMinBetweenDropReturnAnimsMs = 300;

    /// <summary>
    /// Prepare the drop registry for a new game.
    /// </summary>
    /// <param name="dropPositionsParent">Parent object for new drop instances.</param>
    public static void Init(GameObject dropPositionsParent) {
        // A leftover drop from a previous game is logged and dropped from the registry; its game
        // object is not destroyed here.
        if (allActiveDrops.Count != 0) {
            log.Error("Init allActiveDrops is not empty, was ReleaseResources called? ", MkUtil.Join(allActiveDrops.Keys, ", ", redact: true));
            allActiveDrops.Clear();
        }
        unitTLastDropReturn.Clear();
        GveDrop.dropPositionsParent = dropPositionsParent;
    }

    public static void ReleaseResources() {
        foreach (var drop in allActiveDrops.Values) {
            Destroy(drop.gameObject);
        }
        allActiveDrops.Clear();
        dropPositionsParent = null;
    }

    public static void UpdateDropState(long tNow, ActionDropState dropInfo, GveCharacter unit, Vector3 position) {
        GveDrop drop;
        // The first update for an unknown drop number creates its instance, so the server state
        // alone decides when drops appear.
        if (!allActiveDrops.TryGetValue(dropInfo.DropNumber, out drop)) {
            drop = CreateDropInstance(dropInfo, unit, position);
            allActiveDrops[dropInfo.DropNumber] = drop;
        }
        drop.SetDropState(tNow, dropInfo.State, unit, position);
    }

    private static GveDrop CreateDropInstance(ActionDropState dropInfo, GveCharacter unit, Vector3 position) {
        if (dropPositionsParent == null) {
            throw new InvalidOperationException("CreateDropInstance drop parent null; is init done?");
        }
        var dropObject = new GameObject("Drop #" + dropInfo.DropNumber);
        dropObject.transform.SetParent(dropPositionsParent.transform, /* worldPositionStays: */ false);
        // A drop first seen as Carried starts at the carrier instead of the reported position.
        if (dropInfo.State == MkDropCarryState.Carried) {
            log.Debug("CreateDropInstance initial state Carried ", dropInfo, ", replace position ", position,
                " with unit.position ", unit.transform.position);
            position = unit.transform.position;
        }
        if (position.isNaN()) {
            log.Error("CreateDropInstance position is NaN ", position, " for ", dropInfo);
        }
        dropObject.transform.position = position;
        var component = dropObject.AddComponent<GveDrop>();
        component.DropInfo = dropInfo;
        // Starts as OnGround even when the first state is different, so the SetDropState call
        // right after treats it as a transition and links, announces and plays sounds.
        component.dropState = MkDropCarryState.OnGround;
        var c = dropObject.AddComponent<CapsuleCollider>();
        // the elevator sprites are 5.5, the pillars are 6.5.
        const float totalHeight = 6.5f;
        // The capsule is 6.5 tall and its base sits 1 below the ground, so its center is at 6.5 /
        // 2 - 1 = 2.25.
        c.center = new Vector3(0f, totalHeight*0.5f - 1f, 0f); // base is 1f below ground
        c.radius = DropHitTestRadius;
        c.height = totalHeight;
        c.direction = 1; // "y axis"
        component.dropHitTestCollider = c;
        dropObject.layer = GveGameController.LayerDrops;
        component.objectToFollow = null;
        component.followElevationOffset = dropInfo.IsPillar ? DropBallElevationPillar : DropBallElevation;
        component.followPoint = position + new Vector3(0f, component.followElevationOffset, 0f);
        // With both ranges 0 the follow speed scale is always 1.
        component.minFollowRange = component.maxFollowRange = 0f;
        component.dropBall = GveEffect.CreateIndicatorInstance("DropBall");
        component.dropBall.transform.SetParent(dropObject.transform, false);
        component.dropBall.transform.position = position + new Vector3(0f, -1f, 0f);
        component.dropBeacon = GveEffect.CreateIndicatorInstance("DropBeacon");
        component.dropBeacon.transform.SetParent(dropPositionsParent.transform, false);
        component.dropBeacon.transform.position = new Vector3(position.x, 0f, position.z);
        GveGame.SoundPlayCombatOrCharacterTracking("DropAppear", dropObject, 0f);
        
        
        log.Debug("CreateDropInstance ", component);
        return component;
    }

    public static void GetActiveDropPositions(List<Vector3> positionsOut) {
        positionsOut.Clear();
        foreach (var drop in allActiveDrops.Values) {
            // Only chain heads are reported, so a carried chain counts as one position.
            if (drop.IsFirstInChain) {
                var position = drop.transform.position;
                if (!position.isNaN()) {
                    positionsOut.Add(position);
                } else {
                    log.Error("GetActiveDropPositions position.isNaN ", position, "; ", drop);
                }
            }
        }
    }

    /// <summary>
    /// Appends without clearing dropInfoOut; the caller owns clearing the list.
    /// </summary>
    public static void GetAIDropInfo(MkAStar AStar,  List<MkAIDropSnapshot> dropInfoOut) {
        foreach (var drop in allActiveDrops.Values) {
            var unit = drop.carryingUnit;
            dropInfoOut.Add(new MkAIDropSnapshot(
                drop.DropInfo.DropNumber,
                drop.DropInfo.TDrop,
                AStar.WorldToGrid(drop.transform.position),
                unit != null ? unit.Character.Id : MkId.NotSet,
                drop.dropState));
        }
    }

    /// <summary>
    /// The tail is the carried drop of this unit that has no next link. The Carried state is
    /// checked so drops that were secured or returned are ignored.
    /// </summary>
    private static GveDrop FindLastDropInChain(GveCharacter unit) {
        var hasAny = false;
        foreach (var drop in allActiveDrops.Values) {
            if (drop.dropState == MkDropCarryState.Carried && drop.carryingUnit == unit) {
                hasAny = true;
                if (drop.IsLastInChain) {
                    return drop;
                }
            }
        }
        if (hasAny) { //  shouldn't be possible
            log.Error("FindLastDropInChain ", unit, " has drops but none have nextChainedDrop == null?");
        }
        return null;
    }
    public ActionDropState DropInfo { get; private set; }

    /// <summary>
    /// Check to see if we are the last drop in chain; then the unit is left to collect
    /// other drops we hit with our weapon.
    /// </summary>
    private bool IsLastInChain => nextChainedDrop == null;
    private bool IsFirstInChain => prevChainedDrop == null;

    /// <summary>
    /// Perform actions when the state transitions from DropState1OnGround to DropState2Carried,
    /// IOW when the unit hits the drop.
    ///
    /// Alternatively change the direction that the drop is chasing, from the (central) chase-point
    /// to another drop component. These will actually chase each other in turn toward the unit
    /// instead of assembling on site.
    /// </summary>
    /// <param name="tNow">Current server time, used for sequencing.</param>
    /// <param name="newState">Future server state.</param>
    /// <param name="newUnit">Unit that hit the pickup with his weapon.</param>
    /// <param name="newPosition">Current pickup position.</param>
    private void SetDropState(long tNow, MkDropCarryState newState, GveCharacter newUnit, Vector3 newPosition) {
        // Announcements and sounds only fire when the state or the carrier changes, so repeated
        // updates with the same values stay silent.
        if (newState != dropState || newUnit != carryingUnit) {
            log.Debug("SetDropState newState ", newState, " ", this);

            MkUIString announce = null;
            switch (newState) {
                case MkDropCarryState.Carried:
                    if (newUnit.IsThisTeam) {
                        // A pickup by this team is announced when the drop was not carried before,
                        // or when it is taken from the other team. A hand-off between two units of
                        // this team is not announced.
                        if (dropState != MkDropCarryState.Carried || 
                            (carryingUnit != null && !carryingUnit.IsThisTeam)) {
                            announce = Mks.OrbCollected;
                            GveGame.SoundPlayCombatOrCharacterTracking("DropPickup", gameObject);
                            GveGameController.GetGameController().Music.TriggerDropClaim();
                        }
                    } else {
                        // Loss is announced only when the drop leaves a carrier of this team; a
                        // transfer between two enemy units is silent.
                        if (dropState == MkDropCarryState.Carried && carryingUnit != null && carryingUnit.IsThisTeam) {
                            announce = Mks.OrbLost;
                            GveGame.SoundPlayCombatOrCharacterTracking("DropFumble", gameObject);
                        }
                    }
                    break;
                case MkDropCarryState.Secured:
                    if (dropState == MkDropCarryState.Carried && carryingUnit != null && carryingUnit.IsThisTeam) {
                        announce = Mks.OrbLost;
                        GveGame.SoundPlayCombatOrCharacterTracking("DropFumble", gameObject);
                    }
                    break;
                case MkDropCarryState.Returned:
                    if (newUnit.IsThisTeam) {
                        announce = Mks.OrbSecured;
                    }
                    break;
            }
            if (announce != null) {
                var (dropType, style) = (announce == Mks.OrbLost) ? 
                    (this.DropInfo.DropType, GveUI_Announce.Style.Bad) :
                    (this.DropInfo.DropType, GveUI_Announce.Style.Good);
                GveGame.GetGame().ShowAnnouncement(style, announce.Format(Mks.GetLabel(dropType).V));            
            }
        }

        switch (newState) {
            case MkDropCarryState.OnGround:
                ShowBeacon(true);
                break;
            case MkDropCarryState.Carried:
                //drop follows unit as a chain, and stops when unit stops.
                ShowBeacon(false);
                // Relinking happens only on a real change. Repeated Carried updates for the same
                // unit keep the chain as it is.
                if (dropState != newState || carryingUnit != newUnit) {
                    // Unlink must run while dropState still holds the old value, because
                    // UnlinkIfCarried only acts when the drop is currently Carried.
                    UnlinkIfCarried();
                    // Searched before carryingUnit is set, so this drop still has its old carrier
                    // and cannot find itself as the tail.
                    var lastInChain = FindLastDropInChain(newUnit);
                    carryingUnit = newUnit;
                    if (lastInChain != null) {
                        // the chain is L<-prev..prev..outside-prev<-this<-unit
                        lastInChain.nextChainedDrop = this;
                        prevChainedDrop = lastInChain;
                        objectToFollow = lastInChain.gameObject;
                    } else {
                        prevChainedDrop = null;
                        objectToFollow = newUnit.gameObject; // follow the unit
                    }
                    nextChainedDrop = null;
                }
                followElevationOffset = FollowElevation;
                minFollowRange = MinFollowRange;
                maxFollowRange = MaxFollowRange;
                dropHitTestCollider.enabled = false;
                break;
            case MkDropCarryState.Secured:
                dropBeacon.transform.position = new Vector3(newPosition.x, 0f, newPosition.z);
                ShowBeacon(true);
                UnlinkIfCarried();
                objectToFollow = null;
                prevChainedDrop = nextChainedDrop = null;
                carryingUnit = null;
                followPoint = newPosition + new Vector3(0f, DropBallElevation, 0f);
                followElevationOffset = DropBallElevation;
                minFollowRange = maxFollowRange = 0f;
                dropHitTestCollider.enabled = true;
                break;
            case MkDropCarryState.Returned:
                // A second Returned is only logged, so the stash animation and the delay
                // bookkeeping are never started twice.
                if (dropState == MkDropCarryState.Returned) {
                    log.Error("SetDropState newState ", newState, " already in ", dropState);
                } else {
                    returnedToTeam = newUnit.Team;
                    DestroyBeacon();
                    UnlinkIfCarried();
                    prevChainedDrop = nextChainedDrop = null;
                    // StartMoveToStash is called while carryingUnit and the chain are already
                    // cleared, so it uses newUnit for the per-unit delay.
                    StartMoveToStash(tNow, newUnit, newPosition);
                    dropHitTestCollider.enabled = false;
                    // The drop leaves the registry now, so it is no longer reported to the
                    // computer players or positions list while it animates home.
                    allActiveDrops.Remove(DropInfo.DropNumber);
                    carryingUnit = null;
                }
                break;
            default:
                log.Error("SetDropState newState ", newState);
                break;
        }

        // Set last, because every branch above compares against the previous state.
        dropState = newState;
    }

    private void UnlinkIfCarried() {
        if (dropState == MkDropCarryState.Carried) {
            if (prevChainedDrop != null) {
                // Splices this drop out of the chain. The next drop takes over whatever this one
                // followed (the unit or the previous drop), so the chain closes the gap.
                prevChainedDrop.nextChainedDrop = nextChainedDrop;
            }
            if (nextChainedDrop != null) {
                nextChainedDrop.prevChainedDrop = prevChainedDrop;
                nextChainedDrop.objectToFollow = objectToFollow;
            }
            objectToFollow = null;
            nextChainedDrop = prevChainedDrop = null;
        }
    }

    /// <summary>
    /// Runs after the followed objects have moved, so the drop tracks their
    /// current position. While returning, plays the move-to-stash animation.
    /// </summary>
    private void LateUpdate() {
        if (moveToStashEase != null) {
            // Once the ease finishes, the whole drop object is destroyed, and OnDestroy then
            // removes the beacon; the return effect uses the team recorded when the state became
            // Returned.
            if (moveToStashEase.Update(Time.deltaTime)) {
                Destroy(gameObject);
                GveGame.GetGame().PlayDropReturnEffect(returnedToTeam);
            } else {
                dropBall.transform.position = Vector3.Lerp(moveToStashPStart, followPoint, moveToStashEase.W);
            }
        } else {
            if (objectToFollow != null) {
                followPoint = objectToFollow.transform.position + new Vector3(0f, followElevationOffset, 0f);
            }
            var ballPosition = dropBall.transform.position;
            var toFollowPoint = followPoint - ballPosition;
            var projectXZ = new Vector2(toFollowPoint.x, toFollowPoint.z);
            var dist = projectXZ.magnitude;
            // Speed ramps with horizontal distance: below minFollowRange it is 0, at
            // maxFollowRange or beyond it is 1. With 0.7 and 2, a gap of 1.35 gives (1.35 - 0.7) /
            // 1.3 = 0.5. When maxFollowRange is 0 (on ground or secured) the drop always moves at
            // full rate, which also avoids dividing by zero.
            var scale = maxFollowRange == 0 ? 1f : Mathf.Clamp01((dist - minFollowRange) / (maxFollowRange - minFollowRange));
            
            // The lerp factor is 2 * scale * deltaTime; at 60 frames per second and full scale the
            // ball closes about 3.3% of the remaining gap each frame. A frame longer than 0.5 s
            // makes the factor reach 1, and Lerp clamps it, so the ball lands on the follow point.
            var newBallPosition = Vector3.Lerp(ballPosition, followPoint, FollowAccelerationScale * scale * Time.deltaTime);
            // Height uses its own lerp without the distance scale, so the ball still rises or
            // sinks to its elevation while it sits inside the dead zone.
            newBallPosition.y = Mathf.Lerp(ballPosition.y, followPoint.y, FollowAccelerationScale * Time.deltaTime);
            // base follows the object being chased
            transform.position = new Vector3(newBallPosition.x, transform.position.y, newBallPosition.z);
            // the ball follows the "follow point"
            dropBall.transform.position = newBallPosition;
        }

        var newTouchError = GveGame.GlobalHitTestTouchErrorRadius;
        // The collider radius is only rewritten when the global touch radius changes, for example
        // 1 plus 0.5 gives a radius of 1.5.
        if (newTouchError != colliderTouchErrorRadius) {
            dropHitTestCollider.radius = DropHitTestRadius + newTouchError;
            colliderTouchErrorRadius = newTouchError;
        }
    }
                                                            
    /// <summary>
    /// Signal that it should move to stashPosition. This will also destroy the drop instance,
    /// after a set second.
    /// </summary>
    /// <param name="tNow">current server time.</param>
    /// <param name="unitCarryingDrop">The unit that returned the drop.</param>
    /// <param name="stashPosition">The position in the arena where the drop should be returned.</param>
    private void StartMoveToStash(long tNow, GveCharacter unitCarryingDrop, Vector3 stashPosition) {
        // Enforce a minimum delay between return animations of the same unit's drops,
        // so several drops returned at once are staggered.
        long tLastDropReturn = 0;
        // TryGetValue leaves 0 when the unit has no entry, so its first return plays right away.
        unitTLastDropReturn.TryGetValue(unitCarryingDrop.Character.Id, out tLastDropReturn);
        long tNextMin = tLastDropReturn + DTMinBetweenDropReturnAnimsMs;
        // Each return is scheduled at least 300 ms after the previous one from the same unit.
        // Three drops returned in one tick at tNow get delays of 0, 300 and 600 ms.
        long tAnim = Math.Max(tNextMin, tNow);
        // The stored time is the scheduled animation time, not tNow, so later returns queue behind
        // ones that have not played yet.
        unitTLastDropReturn[unitCarryingDrop.Character.Id] = tAnim;

        // Milliseconds to seconds; the same delay is given to both the sound and the ease so they
        // start together.
        float dt = (tAnim - tNow) * 0.001f;

        GveGame.SoundPlayCombatOrCharacterFixed("DropSubmit", stashPosition, dt);
        
        moveToStashPStart = dropBall.transform.position;
        // From here on followPoint is the ball's target during the stash animation, and LateUpdate
        // lerps toward it without applying the follow elevation.
        this.followPoint = stashPosition;
        moveToStashEase = new MkEase(MoveToStashDurationSec, default(MkEase.EaseStyle), dt);
    }

    private void OnDestroy() {
        DestroyBeacon();
    }

    private void ShowBeacon(bool show) {
        // ReferenceEquals tests the plain C# reference, so a beacon that Unity destroyed but the
        // field still holds is not caught here.
        if (ReferenceEquals(dropBeacon, null)) {
            throw new InvalidOperationException("ShowBeacon dropBeacon is null");
        }
        dropBeacon.SetActive(show);
    }

    private void DestroyBeacon() {
        if (!ReferenceEquals(dropBeacon, null)) {
            Destroy(dropBeacon);
            dropBeacon = null;
        }
    }
    //
    // Private variable section
    //
    
    /// <summary>
    /// Singleton object which is parent for all drop instances.
    /// </summary>
    private static GameObject dropPositionsParent = null;

    /// <summary>
    /// Drop state maintained in terms of MkDropCarryState.
    /// </summary>
    private MkDropCarryState dropState;

    /// <summary>
    /// Object to follow; either the carrying unit or the previous (chained) drop.
    /// </summary>
    private GameObject objectToFollow = null;
    private GveDrop prevChainedDrop = null; // if not null, this drop is part of a chain.
    private GveDrop nextChainedDrop = null; // ditto

    private readonly static Dictionary<int, GveDrop> allActiveDrops = new Dictionary<int, GveDrop>();

    private readonly static Dictionary<MkId, long> unitTLastDropReturn = new Dictionary<MkId, long>();
    
    private float followElevationOffset = 0f;
    private Vector3 followPoint;
    /// <summary>
    /// Cleared on Secured and Returned, so only a Carried drop has a carrier.
    /// </summary>
    private GveCharacter carryingUnit = null; // needed to filter hit events so that only the carrier can trigger.
    private float minFollowRange;
    private float maxFollowRange;
    private MkEase moveToStashEase = null;
    private Vector3 moveToStashPStart;
    private CapsuleCollider dropHitTestCollider = null;
    private float colliderTouchErrorRadius = 0f;
    private GameObject dropBall = null; // the animated ball
    private GameObject dropBeacon = null; // if not null, displays a beacon icon on "neutral space"
    private MkTeam returnedToTeam; // used in LateUpdate for moveToStash event
}
