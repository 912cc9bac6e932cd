using Assets.Scripts.MkAI;
using Facebook.Unity;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using Mk.Common.GveInterface;
using Mk.Common.Json;
using Mk.Common.Server;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public partial class GveGame : IMkAIGameState
{        
    public MkAStarUnitPosition ComputeUnitPosition(GveCharacter character)
    {
        var unitTransform = character.transform;
        var grid = AStar.WorldToGrid(unitTransform.position);

        // Compares the facing's vertical tilt against MinDragThresholdInches; a unit facing up or
        // down only logs an error and is then flattened onto the XZ plane.
        if (Math.Abs(unitTransform.forward.y) > MinDragThresholdInches)
        {
            log.Error("ComputeUnitPosition forward has large Y ", unitTransform.forward);
        }
        // World Z maps to grid Y; normalizing keeps the facing a unit vector whatever the tilt, so
        // a forward of (0.6, 0, 0.8) stays (0.6, 0.8).
        var forward = new MkVector2(unitTransform.forward.x, unitTransform.forward.z).normalized;

        return new MkAStarUnitPosition(grid, forward);
    }

    private void InitCameras()
    {
        if (initCameraDone)
        {
            throw new InvalidOperationException("InitCameras already called");
        }
        // Set before the cameras exist so the flag is already true if camera creation throws;
        // ExecuteUnitSnapshot also reads this flag to decide whether units exist.
        initCameraDone = true;

        CreateAllUnitsCamera();
        CreateUnitCameras();
        
        // Assumes at least one unit on this team; with an empty thisTeamUnits the index throws.
        trackCamera.BlendToCamera(thisTeamUnits[0].UnitCamera, 3.0f, MkEase.EaseStyle.EaseInOut);
    }

    public void SetGameCameraEnabled(bool enabled)
    {
        // trackCamera is null until InitTrackCamera has run
        if (trackCamera != null)
        {
            trackCamera.UnityCamera.enabled = enabled;
        }
    }

    /// <summary>
    /// Starts the game after a specified number of milliseconds. No Unity coroutines.
    /// </summary>
    private void DbgCheckStartGameTest()
    {
        // Polled rather than run as a coroutine; tCharactersReady of 0 means the readiness time
        // has not been recorded yet.
        if (CharactersAreReady)
        {
            if (tCharactersReady == 0)
            {
                tCharactersReady = MkUtil.TimeElapsedMs;
            }
            // GetAndSet makes the start fire only once even though this check runs repeatedly
            // after the delay passes.
            if (MkUtil.TimeElapsedMs - tCharactersReady > DelayStartGameMs && !gameIsStarted.GetAndSet())
            {
                DbgStartGameTest();
            }
        }
    }

    private void DbgStartGameTest()
    {
    }

    /// <summary>
    /// Creates the camera system and assigns initial cameras.
    /// </summary>
    private void InitTrackCamera(int teamNumber)
    {
        // The track camera is created once per game; a second call throws instead of replacing the
        // cameras already added to it.
        if (trackCamera != null)
        {
            throw new InvalidOperationException("InitTrackCamera already called");
        }

        // Find the Unity camera and configure it
        var cameraObj = GameObject.FindGameObjectWithTag("MainCamera");
        // The scene must contain an object tagged MainCamera that holds a Camera component; both
        // asserts stop setup early otherwise.
        log.AssertNotNull(cameraObj, "No object with tag ", "MainCamera");
        var theCamera = cameraObj.GetComponent<Camera>();
        log.AssertNotNull(theCamera, "No camera on object with tag ", "MainCamera");
        theCamera.fieldOfView = 60;
        theCamera.transparencySortMode = TransparencySortMode.Orthographic;
        // Clears only the panel-character layer bits and leaves every other layer in the mask as
        // it was.
        theCamera.cullingMask &= ~GveGameController.LayerPanelCharacterMask;     // Never show the panel preview characters

        // Track camera
        trackCamera = cameraObj.GetComponent<GveCamera>();
        // Reuses a GveCamera already on the camera object so there is never more than one.
        if (trackCamera == null)
        {
            trackCamera = cameraObj.AddComponent<GveCamera>();
        }
        Transform startPosition;
        // When the battle zone has start camera positions, the team number indexes them, so the
        // list needs an entry for every team; otherwise the camera keeps its scene position.
        if (battleZone.StartCameraPositions != null)
        {
            startPosition = battleZone.StartCameraPositions[teamNumber];
        }
        else
        {
            startPosition = theCamera.transform;
        }
        trackCamera.CutToCamera(new GveCamera.GveCamFixed(battleZone.UnitParent.transform, startPosition));
    }

    /// <summary>
    /// Returns the track camera.
    /// </summary>
    /// <returns>the track camera, fails if not set</returns>
    private GveCamera GetTrackCamera()
    {
        // Callers need InitTrackCamera to have run first; this throws instead of returning null.
        if (trackCamera == null)
        {
            throw new InvalidOperationException("GetTrackCamera not set; did you call InitTrackCamera?");
        }
        return trackCamera;
    }

    /// <summary>
    /// Creates camera for examining all units, as one camera.
    /// </summary>
    private void CreateAllUnitsCamera()
    {
        // Uses the units in allUnits at this moment, so it has to run after every unit has been
        // added.
        allUnitsCam = new GveCamera.GveCameraGroupOrbit(battleZone.UnitParent.transform, allUnits.Select(x => x.gameObject));
        GetTrackCamera().AddCamera(allUnitsCam);
    }

    /// <summary>
    /// Creates camera for each unit, displayed as lead unit or "zoom to unit".
    /// </summary>
    private void CreateUnitCameras()
    {
        foreach (var unit in allUnits)
        {
            // Back up away from towards the team's side
            Vector3 teamDirection = GetTeamStartPositionVector();
            Vector3 teamDirectionNorm = new Vector3(teamDirection.x, 0, teamDirection.z).normalized;
            // Crossing with up turns the team-to-team line a quarter turn in the horizontal plane;
            // pan bounds are axis-aligned, so anything other than +Z only logs an error.
            Vector3 lookDirection = -Vector3.Cross(teamDirectionNorm, Vector3.up);
            var expectedLookDirection = new Vector3(0, 0, 1);
            if (lookDirection.AlmostEquals(expectedLookDirection, 0.01f))
            {
                // Snaps a nearly matching direction to exactly +Z so the pan bounds line up with
                // the grid axes.
                lookDirection = expectedLookDirection;
            }
            else
            {
                log.Error("CreateUnitCameras lookDirection ", lookDirection, " != expectedLookDirection ", expectedLookDirection, "; pan bounds will not work");
            }

            const float WorldToGridMarginX = 15, WorldToGridMarginZ = 10;
            // Pulls the pan area inside the grid edges by 15 along X and 10 along Z at both
            // corners.
            var worldPanMin = AStar.WorldGridMinXZ + new Vector3(WorldToGridMarginX, 0, WorldToGridMarginZ);
            var worldPanMax = AStar.WorldGridMaxXZ - new Vector3(WorldToGridMarginX, 0, WorldToGridMarginZ);
            var unitCam = GveCamera.GveCameraPinchZoom.CreatePinchZoom(lookDirection, battleZone.UnitParent.transform, unit, worldPanMin, worldPanMax);
            unitCams.Add(unitCam);
            unit.UnitCamera = unitCam;

            GetTrackCamera().AddCamera(unitCam);
        }
    }

    /// <summary>
    /// Linear search by reference equality; returns null when the character has no unit in this
    /// scene.
    /// </summary>
    public GveCharacter FindGveCharacter(MkCharacter character)
    {
        foreach (var unit in allUnits)
        {
            if (unit.Character == character)
            {
                return unit;
            }
        }
        return null;
    }

    /// <summary>
    /// Sends placement commands to the server.
    /// </summary>
    private void PlaceUnits(int teamNumber, IList<MkCharacter> units)
    {

        // Gameobjects already have ID in the object, but adding as strings is faster, so we add first as objects (strings)
        game.SendGameObjects(units);

        ReadOnlyCollection<GameObject> startPositionMarkers = battleZone.GetTeamStartPositions(teamNumber);

        // Never place more units than we have starting positions for
        for (int i = 0; i < units.Count && i < startPositionMarkers.Count; i++)
        {
            SendAddUnitCommand(teamNumber, i, units[i], startPositionMarkers[i]);
        }
    }

    /// <summary>
    /// Gets the vector from one team's position to the other team's position.
    /// </summary>
    /// <returns>the vector to the other team</returns>
    private Vector3 GetTeamStartPositionVector()
    {
        // The assert condition is always true, so this only works for two teams, 0 and 1, each
        // with at least one start marker.
        log.AssertTrue(true, "GetTeamStartPositionVector TODO nTeams ", 2);
        var team0Start = battleZone.GetTeamStartPositions(0);
        var team1Start = battleZone.GetTeamStartPositions(1);

        // Points from team 1's first marker to team 0's first marker.
        return team0Start[0].transform.position - team1Start[0].transform.position;
    }

    /// <summary>
    /// Sends the AddUnit command to the server.
    /// </summary>
    private void SendAddUnitCommand(int teamNumber, int fighterNumber, MkCharacter fighter, GameObject startPositionMarker)
    {
        var position = startPositionMarker.transform.position;
        // From lower left vertex to lower left vertex, not between vertices, so round off
        MkVector2 grid = AStar.WorldToGrid(position);

        // Only the horizontal part of the marker's facing is sent, and it is not normalized here.
        MkVector2 forward = new MkVector2(startPositionMarker.transform.forward.x, startPositionMarker.transform.forward.z);

        game.SendAddUnit(teamNumber, fighter, new MkAStarUnitPosition(grid, forward));
    }

    /// <summary>
    /// Whether the team is controlled by the local player, for online or local 2P.
    /// </summary>
    /// <param name="teamNumber">index into the teams array, always 0 or 1</param>
    public bool IsThisTeam(int teamNumber)
    {
        // Team numbers and client numbers are the same index space: the local team is the one
        // whose number equals this client's.
        return teamNumber == MyClientNumber;
    }

    /// <summary>
    /// Executes the AddUnit command.
    /// </summary>
    /// <param name="action">the command</param>
    private void ExecuteAddUnit(MkGameAction2AddUnit action)
    {
        int teamNumber = action.UnitTeamNumber;
        var unitId = action.UnitId;
        var position = action.Position;

        // The unit is added to the battle team first so IndexOf can give its fighter number, which
        // then names its objects, for example "Team1_2".
        game.Battle.Teams[teamNumber].AddUnit((MkCharacter)unitId.GameObject);
        int fighterNumber = game.Battle.Teams[teamNumber].IndexOf(unitId);

        // Put the fighter as a 3D GameObject in the scene
        Vector3 startPosition = AStar.GridToWorld(position.Grid);

        MkCharacter fighter = game.Battle.Teams[teamNumber].Team[fighterNumber];

        bool isThisTeam = IsThisTeam(teamNumber);        
        Quaternion spawnRotation = new Quaternion();
        // Grid forward (x, y) becomes world (x, 0, y), so the unit spawns upright and faces along
        // the ground.
        spawnRotation.SetLookRotation(new Vector3(position.Forward.x, 0, position.Forward.y), Vector3.up);
        var unit = GveCharacter.Create(this, fighter, startPosition, spawnRotation, "Team" + teamNumber + "_" + fighterNumber, battleZone.UnitParent.transform, game.Battle.Teams[teamNumber],
            IsThisTeam(teamNumber) ? GveGameController.LayerUnitsTeammate : GveGameController.LayerUnitsEnemy,
            false // Intentionally disabled until the unit gets its first position snapshot
        );
        var unitMarker = GveUI_UnitMarkerWorld.Create(unit, "Marker" + teamNumber + "_" + fighterNumber, battleZone.UnitParent, isThisTeam);
        unitMarkers.Add(unitMarker);

        if (isThisTeam)
        {
            // The combat handler has to exist before this team's units arrive, because each unit's
            // button is bound to it here.
            if (unitButtonCombatHandler == null)
            {
                throw new InvalidOperationException("ExecuteAddUnit with null unitButtonCombatHandler");
            }

            GveUI_UnitButton unitButton = null;
            foreach (var b in unitButtons)
            {
                if (fighter.Equals(b.UnitPreview.Character))
                {
                    unitButton = b;
                    break;
                }
            }

            // Every unit of this team needs a preview button for its character; a missing one
            // throws and stops the setup.
            if (unitButton == null)
            {
                throw new ArgumentException("ExecuteAddUnit " + fighter + " not found in buttons " + MkUtil.Join(unitButtons, ", ", true));
            }
            unitButton.Init(unit, unitButtonCombatHandler);
        }
        else
        {
            // Put the unit in the first empty dead button
            var deadUnitButton = deadEnemyButtons.First(x => x.Unit == null);
            deadUnitButton.SetUnit(unit);
            unit.DeadUnitButton = deadUnitButton;
        }

        // Enabled only after markers and buttons are linked, which lets the unit's activation find
        // them.
        unit.gameObject.SetActive(true);

        // Keep our own list and dictionary to make serving 3D game commands easier
        allUnits.Add(unit);
        // A repeated unit ID overwrites the earlier dictionary entry, while allUnits still gains
        // another entry.
        idToCharacter[unit.Character.Id] = unit;
        if (game.Battle.Teams[MyClientNumber].Contains(fighter))
        {
            // The count before adding is this unit's slot in the position and ID arrays, so all
            // three collections stay in step.
            int nTeamUnits = thisTeamUnits.Count;
            thisTeamUnits.Add(unit);
            thisTeamUnitPositions[nTeamUnits] = position;
            thisTeamUnitIds[nTeamUnits] = unit.Character.Id;
        }
        else
        {
            enemyTeamUnits.Add(unit);
        }

        // Wait until all characters are in the game, then initialize the game UI
        // We use the count in allUnits because it lets them initialize as teams differ in character counts
        if (allUnits.Count == game.NAllUnits)
        {
            InitUIWithAllUnits();

            // Effect tags are gathered once so the effects and the sound manager load the same set
            // of assets.
            HashSet<string> allGameEffects = new HashSet<string>();
            game.GetAllEffectTags(allGameEffects);

            // Load the effects for the game; this triggers the loading of all the assets for the effects and sounds
            GameObject effectParent = GveEffect.Init(allGameEffects);

            // Create the game manager for sounds
            var soundManagerGameParent = new GameObject("TrackingAudio");
            soundManagerGameParent.transform.SetParent(effectParent.transform, false);
            SoundManagerGame = GveSoundManager.CreateGame(SoundManagerNAudioSources, soundManagerGameParent, allGameEffects);

            // Create the targeting UI
            uiTargeting = new GveUI_Targeting(this, unitButtons, textAbilityHint, IndicatorParent);

            // The local characters have been added to the game
            CharactersAreReady = true;
            // Ready is sent only after effects, sounds and targeting exist, so the server does not
            // start the battle before the client can play it.
            game.SendClientGameState(MkGame.MkGameState.Ready);

            if (game.GameInfo.IsPvP)
            {
                // Only PvP matches move the match state to all-joined.
                MkServerGames.AdvanceSelfMatchState(game.GameInfo, MkMatchState.BattleAllJoined, null);
            }
        }
    }

    /// <summary>
    /// Whether the game object was placed for this client's team.
    /// </summary>
    private bool IsThisTeam(GveCharacter unit)
    {
        // Unlike IsThisTeam(int), this compares the unit's team with the game's ClientNumber
        // instead of MyClientNumber.
        return unit.Team.ClientNumber == game.ClientNumber;
    }
    
    /// <summary>
    /// Plays an effect.
    /// </summary>
    /// <param name="action">the command</param>
    private void ExecuteEffectPlay(MkGameAction2EffectPlay action)
    {
        // It can have either a unit ID or a position
        if (action.UnitId.IsSet)
        {
            // When a unit ID is set, the effect plays on that unit and the position is ignored.
            GveEffect.PlayEffectInstance(action.EffectTag, action.TTrigger, IdToCharacter(action.UnitId),
                false, Vector2.zero, action.Radius, action.InstanceId);
        }
        else
        {
            GveEffect.PlayEffectInstance(action.EffectTag, action.TTrigger, null,
                false, AStar.GridToWorldNoCheck(action.Position), action.Radius, action.InstanceId);
        }
    }

    /// <summary>
    /// Starts an effect.
    /// </summary>
    /// <param name="action">the command</param>
    private void ExecuteEffectStart(MkGameAction2EffectStart action)
    {
        // Lookup the GameObjects
        GveCharacter attackerObj = action.AttackerUnitId.IsSet ? IdToCharacter(action.AttackerUnitId) : null;
        GveCharacter followObj = action.FollowUnitId.IsSet ? IdToCharacter(action.FollowUnitId) : null;

        // These three flags apply only when an attacker is known; invisibility counts for enemy
        // attackers, while observer and detector count for this team's attackers.
        bool isEnemyInvisible = action.IsInvisibleToEnemy && attackerObj != null && !attackerObj.IsThisTeam;
        bool isObserver = action.IsObserver && attackerObj != null && attackerObj.IsThisTeam;
        bool isDetector = action.IsDetector && attackerObj != null && attackerObj.IsThisTeam;
        switch (action.MotionType)
        {
            case MkEffectMotionType.Blast:
            case MkEffectMotionType.Link:
                GveEffect.StartTrackedEffectInstance(action.TTrigger, action.EffectTag, isEnemyInvisible, isObserver, isDetector,
                    action.MotionType, action.Radius, action.DurationMs, action.InstanceId,
                    attackerObj, followObj, GveUtil.Vector3NaN, GveUtil.Vector3NaN, GveUtil.Vector3NaN);
                break;
            case MkEffectMotionType.Arc:
            case MkEffectMotionType.Beam:
            case MkEffectMotionType.Track:
                // Need terrain Y positions, these do not include height
                var startPositionWorld = AStar.GridToWorldNoCheck(action.StartPosition);
                // The end position is not placed on the terrain, only the start.
                var endPositionWorld = AStar.GridToWorldNoCheck(action.EndPosition);
                float groundHeight;
                if (GetTerrainY(startPositionWorld, out groundHeight))
                {
                    startPositionWorld.y = groundHeight;
                }
                else
                {
                    log.Error("ExecuteEffectStart startPosition ", startPositionWorld, " did not intersect terrain");
                }
                // Zero it in the right plane, up is never part of the motion
                var velocity = new Vector3(action.Velocity.x, 0, action.Velocity.y);
                GveEffect.StartTrackedEffectInstance(action.TTrigger, action.EffectTag, isEnemyInvisible, isObserver, isDetector,
                    action.MotionType, action.Radius, action.DurationMs, action.InstanceId,
                    attackerObj, followObj, startPositionWorld, endPositionWorld, velocity);
                break;
            case MkEffectMotionType.ShapeRoute:
                var startPositionsWorld = new List<Vector3>(action.Positions.Count);
                foreach (var grid in action.Positions)
                {
                    startPositionsWorld.Add(AStar.GridToWorldNoCheck(grid));
                }
                GveEffect.StartTrackedEffectInstanceShape(action.TTrigger, action.EffectTag, isEnemyInvisible, isObserver, isDetector,
                    action.MotionType, action.Radius, action.DurationMs, action.InstanceId,
                    attackerObj, startPositionsWorld);
                break;
            default:
                log.Error("ExecuteEffectStart TODO MotionType ", action.MotionType);
                break;
        }
    }

    /// <summary>
    /// Ends an effect.
    /// </summary>
    /// <param name="action">the command</param>
    private void ExecuteEffectEnd(MkGameAction2EffectEnd action)
    {
        GveEffect.StopTrackedEffectInstance(action.InstanceId);
    }   

    private void ExecuteDrops(MkGameAction2Drops action)
    {
        // An empty list only logs an error, and the loop below then does nothing.
        if (action.DropStates.Count == 0)
        {
            log.Error("ExecuteDrops has zero DropStates?");
        }
        foreach (var dropState in action.DropStates)
        {
            var unitCarrying = dropState.UnitCarryingId.IsSet ? IdToCharacter(dropState.UnitCarryingId) : null;

            // Compute its position in world space
            Vector3 position;
            if (dropState.State == MkDropCarryState.Returned)
            {
                position = unitCarrying.Team.DropReturnLocation.Position.toVector3;
            }
            else
            {
                position = AStar.GridToWorldNoCheck(dropState.GridPosition);
            }

            // Update the drop now that we can lookup its object and know its position
            GveDrop.UpdateDropState(action.TTrigger, dropState, unitCarrying, position);
        }
    }

    private void ExecuteVictory(MkGameAction2Victory action)
    {
        TeamThatWon = game.Battle.FindTeam(action.ClientNumberThatWon);
        // A reference comparison; if FindTeam finds no team, this reads as a defeat.
        bool myVictory = myTeam == TeamThatWon;
        ExecuteVictoryDefeat(myVictory, false, TutorialFirstHintDelayMs);
    }

    private void ExecuteTeamInfo(MkGameAction2TeamInfo action)
    {
        // The local client's stash goes to the inventory UI, and every other client's goes to the
        // AI stash.
        if (action.ClientNumber == MyClientNumber)
        {
            stashInventory.SetInventory(action.StashInventory, false);
        }
        else
        {
            UpdateAIStash(action.ClientNumber, action.StashInventory);
        }
    }

    /// <summary>
    /// Executes the victory/defeat.
    /// </summary>
    /// <param name="myVictory">whether victory</param>
    /// <param name="networkDefault">whether victory came from network default</param>
    /// <param name="showDelayMs">how long to stay in combat before going to victory/defeat</param>
    public void ExecuteVictoryDefeat(bool myVictory, bool networkDefault, int showDelayMs)
    {
        log.Info("ExecuteVictory myVictory ", myVictory);
        gameController.Music.SetMode(GveMusic.ThemeMode.VictoryDefeat);
        opponentProfiles = usersMonitor.Service.GetUserProfiles(humanOpponentUserIds);
        // The panel is shown before messaging stops, with the delay keeping combat visible for
        // showDelayMs.
        panelVictoryDefeat.Show(this, myVictory, networkDefault, opponentProfiles, showDelayMs);
        HideStatsPanel();

        // The final client state is sent immediately, before Stop ends real-time messaging.
        RealTimeMessaging.SetAndSendImmediate(myVictory ? MkClientState.InBattleComplete : MkClientState.InBattleFailed);
        RealTimeMessaging.Stop();
        networkConnectionMonitor.SetGameOver();

        GveAnalytics.LogScreenGame(GameInfo, myVictory ? "/Victory" : "/Defeat");
        GveAnalytics.LogEventGame(GameInfo, myVictory ? "Victory" : "Defeat");
        // Records 1 for a win and 0 for a loss for each character on this team.
        GveAnalytics.LogEventCharacter(thisTeamUnits.Select(x => x.Character), "WinLoss", myVictory ? 1 : 0);

        if (GameInfo.IsTutorial)
        {
            // Tutorial games other than the basic tutorial count as the second tutorial in the
            // funnel.
            bool isTutorialQuest = GameInfo.QuestType == MkDbQuestType.TutorialBasic;
            GveAnalytics.LogFunnel(
                myVictory ?
                    isTutorialQuest ? GveAnalytics.FunnelEvents.Tutorial1BattleWin : GveAnalytics.FunnelEvents.Tutorial2BattleWin :
                    isTutorialQuest ? GveAnalytics.FunnelEvents.Tutorial1BattleLoss : GveAnalytics.FunnelEvents.Tutorial2BattleLoss
                );
        }
        else
        {
            GveAnalytics.LogFunnel(
                myVictory ?
                    GameInfo.IsPvP ? GveAnalytics.FunnelEvents.BattleWinPvp : GveAnalytics.FunnelEvents.BattleWinPve :
                    GameInfo.IsPvP ? GveAnalytics.FunnelEvents.BattleLossPvp : GveAnalytics.FunnelEvents.BattleLossPve
                );
        }
    }

    private void ExecuteUnitSnapshot(MkGameAction2UnitSnapshot action)
    {
        int nSnapshots = action.NSnapshots;
        var snapshots = action.Snapshots;

        // Don't apply snapshots until the units exist
        if (initCameraDone)
        {
            long timestamp = action.TTrigger;
            for (int i = 0; i < nSnapshots; i++)
            {
                // Only the first NSnapshots entries count, because the array can be longer than
                // that.
                var snapshot = snapshots[i];
                var gameObj = IdToCharacter(snapshot.Id);
                gameObj.SetSnapshot(snapshot);

                if (snapshot.TargetId.IsSet)
                {
                    GveCharacter unit0 = IdToCharacter(snapshot.Id);
                    GveCharacter unit1 = IdToCharacter(snapshot.TargetId);
                    // Both directions are stored so a unit of this team remembers the last time it
                    // targeted or was targeted by another unit.
                    if (IsThisTeam(unit0))
                    {
                        unit0.RelevantUnitTimestamps[unit1] = timestamp;
                    }
                    if (IsThisTeam(unit1))
                    {
                        unit1.RelevantUnitTimestamps[unit0] = timestamp;
                    }
                }
            }
        }
    }

    private void UpdateSelectedCamera(float blendTime)
    {
        // Zooms to a unit only when exactly one is selected and zoom is on; otherwise the camera
        // shows the whole group.
        if (selectedUnits.Count == 1 && IsCameraZoomedIn)
        {
            // Track the one on-screen unit
            trackCamera.BlendToCamera(selectedUnits[0].UnitCamera, blendTime, MkEase.EaseStyle.EaseIn);
        }
        else
        {
            // See all the on-screen units
            trackCamera.BlendToCamera(allUnitsCam, blendTime, MkEase.EaseStyle.EaseIn);
        }
    }

    /// <summary>
    /// Used to clean up after a battle.
    /// </summary>
    private void Destroy()
    {
        // Nulling the manager makes the static sound helpers log an error instead of playing on
        // released resources.
        if (SoundManagerGame != null)
        {
            // Release loaded audio resources to reduce memory usage
            SoundManagerGame.ReleaseResources();
            SoundManagerGame = null;
        }

        // Must remove 3D objects withing a shared GameObject because they get added to it
        foreach (var character in allUnits)
        {
            UnityEngine.Object.Destroy(character.gameObject);
        }

        foreach (var unitMarker in unitMarkers)
        {
            UnityEngine.Object.Destroy(unitMarker.gameObject);
        }

        // Destroy button views after game objects so they can check game objects for destroying views
        foreach (var button in unitButtons)
        {
            UnityEngine.Object.Destroy(button.gameObject);
        }

        if (CanvasScreenCombat != null)
        {
            // Hide the UI so it does not appear while the battle zone remains active
            CanvasScreenCombat.gameObject.SetActive(false);
        }

        // Every step checks for null so cleanup still runs after a setup that was only partly
        // done.
        if (dbgAStar != null)
        {
            UnityEngine.Object.Destroy(dbgAStar);
        }

        if (trackCamera != null)
        {
            trackCamera.RemoveAllCameras();
        }

        // Close the game server
        if (game != null)
        {
            // The game server closes last, after every scene object that might reference it.
            game.Destroy();
        }
    }

    /// <summary>
    /// Destroys a component's GameObject.
    /// </summary>
    /// <param name="component">the component whose GameObject to destroy</param>
    private void DestroyComponentGameObject(Component component)
    {
        if (component != null)
        {
            UnityEngine.Object.Destroy(component.gameObject);
        }
    }

    /// <summary>
    /// The test move unit command
    /// MoveUnit: "Check if moving left and right works"
    /// </summary>
    private void SendTestMove()
    {
        GameObject moveUnitTarget = GameObject.Find("DbgMoveTarget");

        // Move to the target's spot and facing, or the middle of the grid
        MkVector2 grid = moveUnitTarget != null ?
            AStar.WorldToGrid(moveUnitTarget.transform.position) : new MkVector2(AStar.Width / 2f, AStar.Height / 2f);
        MkVector2 forward = moveUnitTarget != null ?
            new MkVector2(moveUnitTarget.transform.forward.x, moveUnitTarget.transform.forward.z) : new MkVector2(0, 1);

        var position = new MkAStarUnitPosition(grid, forward);

        var mover = DbgGetTestMoveUnits();
        foreach (var unit in mover)
        {
            game.SendMoveUnit(unit.Character, position);
        }
    }

    /// <summary>
    /// The test attack unit command
    /// AttackUnit: "Check if attacking static target does damage and updates animation"
    /// </summary>
    private void SendTestAttack()
    {
        // Needs two teams; defenderTeam is then always the other team, and that team has to have
        // at least two units because index 1 is used.
        if (NPlayers < 2)
        {
            throw new InvalidOperationException("SendTestAttack in 1P game");
        }
        int attackerTeam = MyClientNumber;
        int defenderTeam = NPlayers == 1 ? attackerTeam : 1 - attackerTeam;
        log.Debug("attackerTeam ", attackerTeam, " defenderTeam ", defenderTeam);
        game.SendAttackUnit(game.Battle.Teams[attackerTeam].Team[0], game.Battle.Teams[defenderTeam].Team[1]);
    }

    /// <summary>
    /// Returns the units which the DbgMoveUnits field specifies as moving in SendTestMove.
    /// Integers are 0 based indices into this team.
    /// </summary>
    /// <returns>the units which the test will move</returns>
    private List<GveCharacter> DbgGetTestMoveUnits()
    {
        var units = new List<GveCharacter>();
        for (int i = 0; i < myTeam.Team.Count; i++)
        {
            // A listed index with no matching unit adds null to the result.
            if (DbgMoveUnits.Contains(i))
            {
                units.Add(allUnits.Find(x => x.Character == myTeam.Team[i]));
            }
        }
        return units;
    }

    /// <summary>
    /// Returns a position in grid space.
    /// </summary>
    /// <param name="character">a character</param>
    /// <returns>the grid position of the character</returns>
    private MkVector2 GetGridPosition(GveCharacter character)
    {
        Vector3 position = character.gameObject.transform.position;
        return AStar.WorldToGrid(position);
    }

    /// <summary>
    /// Gets unit properties for an AI.
    /// Note it is possible to see enemy unit positions but not stats.
    /// </summary>
    /// <param name="character">a character</param>
    /// <param name="unitInfoOut">a unit info structure to fill with snapshot and location information</param>
    public void GetAIUnitInfo(int clientNumber, MkCharacter character, MkAIUnitInfo unitInfoOut)
    {
        // We don't track characters by id here
        var unit = FindGveCharacter(character);
        // Whether the unit has a stat snapshot
        if (unit.StatSnapshot.IsSet)
        {
            // Character, snapshot, position, forward
            unitInfoOut.Character = character;
            unitInfoOut.Snapshot.Set(unit.StatSnapshot);
            unitInfoOut.Position = AStar.WorldToGrid(unit.transform.position);
            unitInfoOut.Forward = new MkVector2(unit.transform.forward.x, unit.transform.forward.z);
        }
        else
        {
            // Mark unavailable if never been in combat
            unitInfoOut.Clear();
        }
    }

    public void GetAIDropInfo(int clientNumber, List<MkAIDropSnapshot> dropInfoOut)
    {
        GveDrop.GetAIDropInfo(AStar, dropInfoOut);
    }

    public void GetAIStash(int clientNumber, List<MkGameObjectCount> stashInventoryOut)
    {
        // A client with no stash yet gets an empty inventory instead of an error.
        try
        {
            AIStashes[clientNumber].GetInventory(stashInventoryOut);
        }
        catch (KeyNotFoundException)
        {
            // No entry in the stashes dictionary for that team
            stashInventoryOut.Clear();
        }
    }

    private void UpdateAIStash(int clientNumber, IList<MkGameObjectCount> stashInventory)
    {
        if (!AIStashes.ContainsKey(clientNumber))
        {
            AIStashes[clientNumber] = new MkGameObjectCounter();
        }

        var stash = AIStashes[clientNumber];
        // RemoveEmpty runs after the inventory is set so items with a zero count are not reported
        // to the AI.
        stash.SetInventory(stashInventory);
        stash.RemoveEmpty();
    }

    /// <summary>
    /// Returns the enemy unit closest to the argument unit; for testing
    /// </summary>
    /// <param name="unit">a unit</param>
    /// <returns>the enemy unit closest to the unit</returns>
    public GveCharacter DbgFindClosestEnemy(GveCharacter unit)
    {
        GveCharacter closest = null;
        float closestRange = float.PositiveInfinity;
        foreach (var otherUnit in allUnits)
        {
            if (otherUnit != unit && otherUnit.Team.IsEnemy(unit.Team))
            {
                float range = (otherUnit.transform.position - unit.transform.position).magnitude;
                if (range < closestRange)
                {
                    closestRange = range;
                    closest = otherUnit;
                }
            }
        }
        return closest;
    }

    private void SetDbgString(String s)
    {
        gameController.DbgString = s;
    }    

    /// <summary>
    /// Plays a sound attached to a game object  
    /// </summary>
    /// <param name="tag">a unique identifier for the sound</param>
    /// <param name="trackedObject">a GameObject in the scene; the sound follows its movement</param>
    public static void SoundPlayCombatOrCharacterTracking(String tag, GameObject trackedObject, float delay = 0f)
    {
        GveGame game = GetGame();
        if (game != null && game.SoundManagerGame != null)
        {
            game.SoundManagerGame.PlayCombatOrCharacterTracking(tag, trackedObject, delay);
        }
        else
        {
            log.Error("SoundPlayCombatOrCharacterTracking no manager, game ", game);
        }
    }

    /// <summary>
    /// Plays a sound only at a fixed position  
    /// </summary>
    /// <param name="tag">a unique identifier for the sound</param>
    /// <param name="fixedPosition">a fixed point in world space</param>
    public static void SoundPlayCombatOrCharacterFixed(String tag, Vector3 fixedPosition, float delay)
    {
        GveGame game = GetGame();
        if (game != null && game.SoundManagerGame != null)
        {
            game.SoundManagerGame.PlayCombatOrCharacterFixed(tag, fixedPosition, delay);
        }
        else
        {
            log.Error("SoundPlayCombatOrCharacterFixed no manager, game ", game);
        }
    }

    public static Sprite GetUISpriteCached(string spritePath)
    {
        try
        {
            // A cache miss loads the sprite and stores it, so later calls return the same
            // instance.
            return UISpriteCache[spritePath];
        }
        catch (KeyNotFoundException)
        {
            return UISpriteCache[spritePath] = GveGameController.GetUIAsset<Sprite>(spritePath);
        }
    }

    public static Sprite GetIconImage(MkAttack attack)
    {
        return GetIconImage(attack == null ? IconImageNameNone : ("Attacks/" + attack.UnityName));
    }

    public static Sprite GetIconImageItem(MkGameObject item)
    {
        return GetIconImage(item == null ? IconImageNameNone : ("Items/" + item.UnityName));
    }

    public static Sprite GetIconImage(MkWeapon weapon)
    {
        return GetIconImage("Weapons/sword");
    }

    public static Sprite GetIconImage(MkCharacter character)
    {
        return GetIconImage("Characters/" + character.UnityName);
    }

    /// <summary>
    /// Loads the icon image.
    /// </summary>
    /// <param name="uiResourcePartialPath">the part of the path after Assets/Resources/Icons: e.g. Characters/Skeleton</param>
    /// <returns>the Sprite</returns>
    public static Sprite GetIconImage(string uiResourcePartialPath)
    {
        // Separates images fromn more global UI images
        var imagePath = "Icons/" + uiResourcePartialPath;
        // Any load failure falls back to the shared DefaultUnknown sprite, so this does not throw
        // for a missing icon.
        try
        {
            return GveGameController.GetUIAsset<Sprite>(imagePath);
        }
        catch (Exception e)
        {
            log.Error("GetIconImage could not load ", imagePath, ", using default; ", e);
            return GetIconDefaultUnknown();
        }
    }

    // Cached: calling GetUIAsset here for all the fallback images made too many allocations (100+)
    private static Sprite GetIconDefaultUnknown()
    {
        return GetUISpriteCached("Icons/DefaultUnknown");
    }

    public static bool IsIconDefaultUnknown(Sprite sprite)
    {
        // Works by reference, which only holds because the fallback sprite is cached and always
        // the same instance.
        return ReferenceEquals(sprite, GetIconDefaultUnknown());
    }

    public static void SetDragThreshold()
    {
        EventSystem current = EventSystem.current;
        if (current != null)
        {
            // With a zero DPI the threshold is left as it was; otherwise, for example, 0.1 inch at
            // 320 dpi gives 32 pixels.
            if (Screen.dpi != 0)
            {
                current.pixelDragThreshold = (int)Math.Round(MinDragThresholdInches * Screen.dpi);
                log.Info("SetDragThreshold ", current.pixelDragThreshold, " dpi ", Screen.dpi);
            }
            else
            {
                log.Error("SetDragThreshold Screen.dpi is 0");
            }
        }
        else
        {
            log.Error("SetDragThreshold EventSystem.current is null");
        }
    }

    public static float GlobalCameraZoom { get; private set; }

    public static float VerticalFOVMeters { get; private set; }

    public static float IndicatorGlobalZoom { get; private set; }

    public static bool TargetingHideUI { get; private set; }

    public static float GlobalHitTestTouchErrorRadius { get; private set; }

    public GveUI_ImageButton StashButtonTop { get; private set; }

    public GameObject StashImageTopOpen { get; private set; }

    public GameObject StashImageBottomOpen { get; private set; }
}
