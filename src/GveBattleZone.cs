/*
 * Reads a battle scene's named marker objects into read-only layouts: unit start points per team,
 * drop locations, castle and observer positions, home buff spots, start cameras and drop-return
 * effects. The constructor does all the work in one pass. It finds parent objects by name and
 * matches their children's names against the regular expressions below. Most missing or
 * unrecognized markers are logged, but a team without start markers throws. Castle setup reads
 * DropLocations, so drop parsing must run first.
 */
using System.Text.RegularExpressions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Gve;
using UnityEngine;

public class GveBattleZone {
	public const int MinNTeams = 2, MaxNTeams = 2, MaxNUnitsPerTeam = 5;

	private static readonly MkLog log = new MkLog(typeof(GveBattleZone));
	/// <summary>
	/// Groups are team, index and an optional P for primary; for example "DropTeam1_3P" gives team
	/// 1, index 3, primary.
	/// </summary>
	private static readonly Regex parseDropTeam = new Regex(@"DropTeam(\d+)_(\d+)(P?)");
	private static readonly Regex parseDropNeutral = new Regex(@"Drop_(\d+)(P?)");
	private static readonly Regex parseDropReturn = new Regex(@"DropReturn(\d+)");
	private static readonly Regex parseHomeBuff = new Regex(@"HomeTeam_(\d+)");
	private static readonly Regex parseStartCamera = new Regex(@"StartTeam(\d+)");

	public readonly int NTeams;
	public readonly GameObject UnitParent;
	public readonly ReadOnlyCollection<MkDropLocation> DropLocations;
	public ReadOnlyCollection<GveDropReturn> DropReturnEffects { get; private set; }
	public readonly ReadOnlyCollection<MkVector3> CastlePositions;
	/// <summary>
	/// The observer sits this far along x from its home castle, pushed further from x = 0 on the
	/// castle's own side.
	/// </summary>
	private const float castleObserverOffsetX = 16.599998f;
	public readonly ReadOnlyCollection<MkVector3> CastleObserverPositions;
	public readonly ReadOnlyCollection<Vector3> HomeBuffPositions;
	public readonly ReadOnlyCollection<Transform> StartCameraPositions;
	/// <summary>
	/// One slot per team; the slots stay null if StartPositions is not found.
	/// </summary>
	private readonly ReadOnlyCollection<GameObject>[] teamsStartPositions = new ReadOnlyCollection<GameObject>[MaxNTeams];

	public GveBattleZone() {
		GameObject startParent = GameObject.Find("StartPositions");
		if (startParent == null) {
			log.Error("GveBattleZone did not find ", "StartPositions");
		} else {
			int nTeams = 0;
			for (int iTeam = 0; iTeam < MaxNTeams; iTeam++) {
				List<GameObject> starts = new List<GameObject>();
				// Markers are looked up as StartTeam{team}_{unit}. An ArgumentException from the
				// lookup is swallowed, so a missing marker just leaves a gap.
				for (int iUnit = 0; iUnit < MaxNUnitsPerTeam; iUnit++) {
					string name = "StartTeam" + iTeam + "_" + iUnit;
					try {
						GameObject go = startParent.FindGameObject(name);
						// UnitParent is the parent of the first start marker found.
						if (UnitParent == null) {
							UnitParent = go.transform.parent.gameObject;
						}
						// Only a contiguous run from unit 0 is kept. If StartTeam0_1 is missing,
						// Count stays 1 when iUnit is 2, so StartTeam0_2 is logged and dropped.
						if (starts.Count == iUnit) {
							starts.Add(go);
							go.SetActive(false); // For debug use
						} else {
							log.Error("Awake found ", name, " but a prior unit's start point is missing");
						}
					} catch (ArgumentException) { }
				}
				teamsStartPositions[iTeam] = starts.AsReadOnly();
				if (starts.Count > 0) {
					nTeams++;
				} else if (iTeam < MaxNTeams) {
					throw new InvalidOperationException("No start markers for Team " + iTeam);
				}
			}
			NTeams = nTeams;
		}

		GameObject dropParent = GameObject.Find("DropPositions");
		List<MkDropLocation> drops = new List<MkDropLocation>(); 
		if (dropParent == null) {
			log.Error("GveBattleZone did not find ", "DropPositions");
		} else {
			foreach (Transform dropTf in dropParent.transform) {
				MkDropLocation dropLoc = null;
				// Patterns are tried in the order team, neutral, return; the first match decides
				// the kind.
				Match match = parseDropTeam.Match(dropTf.name);
				MkVector3 dropPos = new MkVector3(dropTf.position);
				if (match.Success) {
					int iTeam = MkUtil.ParseInt(match.Groups[1].Value);
					int index = MkUtil.ParseInt(match.Groups[2].Value);
					bool primary = "P".Equals( match.Groups[3].Value);
					dropLoc = MkDropLocation.CreateTeam(dropPos, iTeam, index, primary);
				} else {
					match = parseDropNeutral.Match(dropTf.name);
					if (match.Success) {
						int index = MkUtil.ParseInt(match.Groups[1].Value);
						bool primary = "P".Equals( match.Groups[2].Value);
						dropLoc = MkDropLocation.CreateNeutral(dropPos, index, primary);
					} else {
						match = parseDropReturn.Match(dropTf.name);
						if (match.Success) {
							int iTeam = MkUtil.ParseInt(match.Groups[1].Value);
							dropLoc = MkDropLocation.CreateReturn(dropPos, iTeam);
						} else {
							log.Error("GveBattleZone unrecognized drop child ", dropTf.name);
						}
					}
				}

				if (dropLoc != null) {
					drops.Add(dropLoc);
					// Only markers that parsed are hidden; unrecognized children stay active.
					dropTf.gameObject.SetActive(false); // Prevent seeing these during Play dev
				}
			}
		}
		GveDrop.Init(dropParent);
		DropLocations = drops.AsReadOnly();

		if (NTeams > 2) {
			throw new ArgumentException("GveBattleZone TODO castle setup for >2 teams");
		}
		List<MkVector3> homeCastles = new List<MkVector3>();
		List<MkVector3> castleObservers= new List<MkVector3>();
		for (int iTeam = 0; iTeam < MaxNTeams; iTeam++) {
			try {
				// First throws when a team has no home drop. That is caught and logged, so the
				// team is left out and later castle entries move down an index. Example: a home at
				// x = -40 gives an observer at x ≈ -56.6.
				MkDropLocation home = DropLocations.First(x => x.TeamIndex == iTeam && x.IsHome);
				homeCastles.Add(home.Position);
				castleObservers.Add(home.Position + new MkVector3(home.Position.x < 0 ? -castleObserverOffsetX : castleObserverOffsetX, 0, 0));
			} catch (Exception ex) {
				log.Error("GveBattleZone could not find home drop for Team", iTeam, ": ", ex);
			}
		}
		CastlePositions = homeCastles.AsReadOnly();
		CastleObserverPositions = castleObservers.AsReadOnly();

		GameObject techContainer = GameObject.Find("Tech_Objects");
		// Without Tech_Objects, HomeBuffPositions, StartCameraPositions and DropReturnEffects stay
		// null.
		if (techContainer != null) {
			GameObject buffParent = techContainer.FindChild("Buffs");
			Vector3[] buffs = new Vector3[MaxNTeams];
			foreach (Transform buff in buffParent.transform) {
				Match match = parseHomeBuff.Match(buff.name);
				if (match.Success) {
					int iTeam = MkUtil.ParseInt(match.Groups[1].Value);
					// The buff is stored at the parsed team index; an index of MaxNTeams or more
					// throws from the array write. Teams with no buff keep Vector3.zero.
					buffs[iTeam] = buff.transform.position;
				} else {
					log.Error("GveBattleZone bad Buffs/ child ", buff.name);
				}

			}
			HomeBuffPositions = new List<Vector3>(buffs).AsReadOnly();

			GameObject cameraParent = techContainer.FindChild("Cameras");
			Transform[] cameras = new Transform[MaxNTeams];
			foreach (Transform cameraTf in cameraParent.transform) {
				Match match = parseStartCamera.Match(cameraTf.name);
				if (match.Success) {
					int iTeam = MkUtil.ParseInt(match.Groups[1].Value);
					// Same indexing as the buffs; a team with no camera keeps a null slot.
					cameras[iTeam] = cameraTf.transform;
				} else {
					log.Error("GveBattleZone bad Cameras/ child ", cameraTf.name);
				}

			}
			StartCameraPositions = new List<Transform>(cameras).AsReadOnly();
			GameObject returnParent = techContainer.gameObject.FindChild("DropReturn");
			List<GveDropReturn> dropReturns = new List<GveDropReturn>();
			for (int iTeam = 0; iTeam < MaxNTeams; iTeam++) {
				// Expects one orb per team, named DropReturnOrb0, DropReturnOrb1 and so on.
				GameObject returnOb = returnParent.FindChild("DropReturnOrb" + MkUtil.ToStringInvarient(iTeam));
				dropReturns.Add(GveDropReturn.Init(returnOb));
			}
			DropReturnEffects = dropReturns.AsReadOnly();
		}
	}

	public ReadOnlyCollection<GameObject> GetTeamStartPositions(int iTeam) {
		// Returns null if the StartPositions parent was not found. An index outside 0..MaxNTeams-1
		// throws.
		return teamsStartPositions[iTeam];
	}

	public override string ToString() {
		return "NTeams " + NTeams;
	}
}
