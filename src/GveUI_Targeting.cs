/*
 * Drives the on-screen aiming aids while the player picks a target for an attack. UITargetingStart
 * binds an attacker and attack and clears any touch, SetTargetingUITouchPosition stores a ground
 * touch and derives a flat direction from it, and Update, run every frame, chooses which
 * indicators to show from the attack's target type: range circle, blast circle, direction arrow,
 * hint text and per-unit target markers. UITargetingEnd hides everything and unbinds. While no
 * attacker is bound, Update instead shows or hides the ability description stored by
 * ShowAbilityDetail.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Gamecore;
using Mk.Common.GveInterface;
using System;
using Mk.Common.Json;

public class GveUI_Targeting
{
	static readonly MkLog log = new MkLog(typeof(GveUI_Targeting));
	public const bool Verbose = true;
	const bool ShowRangeAlways = true;
	const bool ShowDirectionArrowWithoutTouch = true;

	readonly GveGame game;
	readonly IEnumerable<GveUI_UnitButton> unitButtons;
	readonly Text textAbilityHint;
	readonly GveUI_Arrow uiArrow;
	readonly GveUI_Circle uiRange;
	readonly GveUI_Circle uiBlast;
	GveCharacter attacker;
	MkAttack attack;
	public bool IsTouchPositionSet { get; private set; } = false;  // if this is false, direction is invalid
	Vector3 /*{y==0}*/ uiTouchPosition;  // units
	Vector3 /*{y==0}*/ uiTouchDirection; // meaningless if !isTouchPositionSet // units
	string abilityUIDetail;

	/// <summary>
	/// Creates the arrow and the two circles once under indicatorParent and starts them hidden.
	/// Later sessions reuse them and only toggle them active.
	/// </summary>
	public GveUI_Targeting(GveGame game, IEnumerable<GveUI_UnitButton> unitButtons, Text textAbilityHint, GameObject indicatorParent)
	{
		this.game             = game            ;	
		this.unitButtons      = unitButtons     ;
		this.textAbilityHint  = textAbilityHint ;

		uiArrow = GveUI_Indicator .CreateUIArrow          (indicatorParent, "TargetingArrow"); 
		uiRange = GveUI_Indicator .CreateUICircleGreen    (indicatorParent, "TargetingRange"); 
		uiBlast = GveUI_Indicator .CreateUICircleRed      (indicatorParent, "TargetingBlast"); 
		uiArrow.Init(false, false, 0, null);
		uiRange.Init(false, false, 0, null);
		uiBlast.Init(false, false, 0, null);
		uiArrow.gameObject.SetActive(false);
		uiRange.gameObject.SetActive(false);
		uiBlast.gameObject.SetActive(false);
	}

	/// <summary>
	/// Logs an error but still overwrites the binding if a session is already open. The touch is
	/// cleared so a position from an earlier session is never used, and the arrow points along +x
	/// until a touch arrives.
	/// </summary>
	public void UITargetingStart(GveCharacter attacker, MkAttack attack)
	{
		if (this.attacker != null) { log.Error("UITargetingStart attacker already set"); }
		if (attack.IsStim        ) { log.Error("UITargetingStart attack IsStim ", attack); }

		log.Debug("UITargetingStart attacker ", attacker, " attack ", attack);

		this.attacker = attacker;
		this.attack   = attack;

		ClearTargetingUITouchPosition();

		uiArrow.transform.forward = Vector3.right;
	}

	public MkAttack CurrentTargetingAttack { get { return attack; } }
	/// <summary>
	/// The direction is recomputed here, so GetTargetingUIDirection is valid right after this call
	/// without waiting for Update.
	/// </summary>
	public void SetTargetingUITouchPosition(Vector3 touchPosition)
	{
		if (!IsTouchPositionSet)
		{
			log.Debug("SetTargetingUITouchPosition first set attacker ", attacker, " attack ", attack);
		}

		uiTouchPosition = touchPosition;
		IsTouchPositionSet = true;
		UpdateTargetingDirection();
	}
	/// <summary>
	/// The direction is the horizontal unit vector from attacker to touch. y is zeroed before
	/// normalizing so a height difference does not tilt it; attacker (1,0,1) and touch (4,2,5) give
	/// diff (3,0,4), so direction (0.6,0,0.8). A touch on the attacker's own spot yields Unity's
	/// zero vector.
	/// </summary>
	void UpdateTargetingDirection()
	{
		if (!IsTouchPositionSet) 
		{ 
			log.Error("UpdateTargetingDirection position not set"); 
			uiTouchDirection = GveUtil.Vector3NaN;
			return; 
		} 

		if (attacker == null) 
		{ 
			log.Error("SetTargetingUITouchPosition attacker is null"); 
			uiTouchDirection = GveUtil.Vector3NaN;
			return; 
		} 

		var diff = uiTouchPosition - attacker.transform.position;
		diff.y = 0;  // {y==0}
		uiTouchDirection = diff.normalized;
	}
	public void ClearTargetingUITouchPosition()
	{
		log.Debug("ClearTargetingUITouchPosition attacker ", attacker, " attack ", attack);

		IsTouchPositionSet = false;
		uiTouchPosition  = GveUtil.Vector3NaN;
		uiTouchDirection = GveUtil.Vector3NaN;
	}
	/// <summary>
	/// When unset this logs an error but still returns the stored value, which after a clear is
	/// GveUtil.Vector3NaN.
	/// </summary>
	public Vector3 GetTargetingUITouchPosition()
	{
		if (!IsTouchPositionSet) { log.Error("GetTargetingUITouchPosition !isTouchPositionSet attacker ", attacker, " attack ", attack); }

		return uiTouchPosition;
	}
	public Vector3 GetTargetingUIDirection()
	{
		if (!IsTouchPositionSet) { log.Error("GetTargetingUIDirection !isTouchPositionSet attacker ", attacker, " attack ", attack); }

		return uiTouchDirection;
	}

	/// <summary>
	/// After this, attacker is null, so Update falls back to ability-detail mode.
	/// </summary>
	public void UITargetingEnd()
	{
		if (attacker == null) { log.Error("UITargetingEnd no attacker set"); }

		log.Debug("UITargetingEnd attacker ", attacker, " attack ", attack);

		HideAllTargetingUI();

		attacker = null;
		attack   = null;

		ClearTargetingUITouchPosition();
	}

	/// <summary>
	/// Undoes everything any target-type branch of Update can turn on: every indicator, the marker
	/// of every unit in the game, and the targetable highlight of every unit button.
	/// </summary>
	void HideAllTargetingUI()
	{
		textAbilityHint.gameObject.SetActive(false);
		uiArrow        .gameObject.SetActive(false);
		uiRange        .gameObject.SetActive(false);
		uiBlast        .gameObject.SetActive(false);

		foreach (var u in game.allUnits)
		{
			u.TargetingUIUnit.gameObject.SetActive(false);
		}

		foreach (var u in unitButtons)
		{
			u.IsUnitTargetable = false;
		}
	}

	/// <summary>
	/// The circle follows the attacker, so it moves with the unit.
	/// </summary>
	void ShowAttackerRange(float range)
	{
		uiRange.SetRadius(range);
		uiRange.SetUnitToFollow(attacker);
		uiRange.gameObject.SetActive(true);
	}
	/// <summary>
	/// Detaches the blast circle from any unit and pins it to a ground point at height 0.1,
	/// whatever y the input has.
	/// </summary>
	void SetBlastPosition(float radius, Vector3 position)
	{
		uiBlast.gameObject.SetActive(true);
		uiBlast.SetRadius       (radius);
		uiBlast.SetUnitToFollow (null);
		uiBlast.transform.position = new Vector3(position.x, .1f, position.z);
	}

	/// <summary>
	/// Hints are green, while Update draws ability detail text in white.
	/// </summary>
	void ShowHint(MkUIString s)
	{
		textAbilityHint.text = s.V;
		textAbilityHint.color = Color.green;
		textAbilityHint.gameObject.SetActive(true);
	}

	/// <summary>
	/// Only cached here; Update displays it, and only while no attacker is bound.
	/// </summary>
	public void ShowAbilityDetail(IMkUnitStats characterStats, MkAbilitySnapshot abilitySnapshot)
	{
		abilityUIDetail = GveCharacter.GetAbilityUIDescription(characterStats, abilitySnapshot);
	}
	public void HideAbilityDetail()
	{
		abilityUIDetail = null;
	}
	/// <summary>
	/// Matches exactly the condition under which Update shows the detail text.
	/// </summary>
	public bool IsAbilityDetailShown { get { return attacker == null && abilityUIDetail != null; } }

	public void Update(long tRender)
	{
		if (attacker == null)
		{
			if (abilityUIDetail != null)
			{
				textAbilityHint.text = abilityUIDetail;
				textAbilityHint.color = Color.white;
				textAbilityHint.gameObject.SetActive(true);
			}
			else
			{
				textAbilityHint.gameObject.SetActive(false);
			}
			return;
		}

		// Hides everything each frame but keeps the session state, so the indicators return once
		// the flag clears.
		if (GveGame.TargetingHideUI)
		{
			HideAllTargetingUI();
			return;
		}

		// Range and radius come from the attacker's current snapshot every frame, so stat changes
		// during aiming show at once.
		var abilitySnapshot = attacker.GetAbilitySnapshot(attack);
		var attackRange        = abilitySnapshot.Range;
		var attackRadiusBlast  = abilitySnapshot.Radius;
		var haveBlast          = (attack.SummaryAttackFlags & MkAttackFlag.MoveToAttack) != 0 /* means attack blast always present */;
		// targets names the units that get markers after the switch; null means none. drawInner is
		// passed to each marker's inner ring.
		ICollection<GveCharacter> targets = null; bool drawInner = true;
		switch (attack.TargetType)
		{
		// Unhandled target types log every frame and show only what earlier frames left active.
		default: log.Error("TODO Update TargetType ", attack.TargetType); break;

		// Area-like attacks show a blast circle centred on and following the attacker, with no
		// range circle.
		case MkAttackTargetType.Area       : 
		case MkAttackTargetType.AreaInitialize    : 
		case MkAttackTargetType.DirectionLine: 
			uiBlast.SetRadius(attackRadiusBlast);
			uiBlast.SetUnitToFollow(attacker);
			uiBlast.gameObject.SetActive(true);
			ShowHint(Mks.TargetingHintTapGroundToTrigger);
			break;
		// Flock marks the own team and DirectionCone marks the enemy team, both without the inner
		// ring.
		case MkAttackTargetType.Flock     : 
		case MkAttackTargetType.DirectionCone : 
			ShowAttackerRange(attackRange);
			targets = attack.TargetType == MkAttackTargetType.Flock ? game.thisTeamUnits : game.enemyTeamUnits;
			drawInner = false;
			ShowHint(Mks.TargetingHintTapGroundToTrigger);
			break;
		// The blast circle appears at the touch only once a touch exists; before that it is
		// hidden.
		case MkAttackTargetType.Position:
			ShowAttackerRange(attackRange);
			if (IsTouchPositionSet)
			{
				SetBlastPosition(attackRadiusBlast, uiTouchPosition);
			}
			else
			{
				uiBlast.gameObject.SetActive(false);
			}
			ShowHint(Mks.TargetingHintPosition);
			break;

		case MkAttackTargetType.SingleEnemy  :
		case MkAttackTargetType.SingleEnemyNonFlying :
			ShowAttackerRange(attackRange);
			targets = game.enemyTeamUnits;
			ShowHint(Mks.TargetingHintEnemy);
			break;

		// Teammates other than the attacker get markers, and their unit buttons are highlighted as
		// targetable.
		case MkAttackTargetType.Self :
			ShowAttackerRange(attackRange);
			targets = game.thisTeamUnits;
			foreach (var b in unitButtons)
			{
				b.IsUnitTargetable = b.Character != attacker;
			}
			ShowHint(Mks.TargetingHintTeammate);
			break;

		// The arrow is passed width 2*hitRadius and length attackRange. hitRadius is the
		// projectile radius for Direction and the blast radius for Beam; for example, radius 0.5
		// and range 8 give a 1-by-8 arrow.
		case MkAttackTargetType.Direction:
		case MkAttackTargetType.Beam:
			ShowAttackerRange(attackRange);
			uiArrow.gameObject.SetActive(true);
			uiArrow.SetUnitToFollow(attacker);
			var hitRadius = attack.TargetType == MkAttackTargetType.Direction ? abilitySnapshot.ProjectileRadius : attackRadiusBlast;
			if (!(hitRadius > 0)) { log.Error("Update attack ", attack, " hitRadius ", hitRadius); }
			uiArrow.SetScale(attack.TargetType == MkAttackTargetType.Direction, 2*hitRadius, attackRange);
			// Recomputed each frame because the attacker moves while the touch stays fixed.
			// Without a touch the arrow keeps its last forward.
			if (IsTouchPositionSet)
			{
				UpdateTargetingDirection();
				uiArrow.transform.forward = uiTouchDirection;
			}
			if (haveBlast)
			{
				// Places the blast at the arrow tip: attacker (0,0,0), range 6 and forward
				// (0.6,0,0.8) give (3.6,0,4.8), and SetBlastPosition then sets y to 0.1.
				var blastPosition = attacker.transform.position + attackRange * uiArrow.transform.forward;
				SetBlastPosition(attackRadiusBlast, blastPosition);
			}
			else
			{
				uiBlast.gameObject.SetActive(false);
			}
			ShowHint(Mks.TargetingHintDirection);
			break;
		}

		// Only living units other than the attacker get a visible marker. Units outside targets
		// keep whatever state they had until HideAllTargetingUI runs.
		if (targets != null)
		{
			foreach (var u in targets)
			{
				u.TargetingUIUnit.ShowInnerRing(drawInner);
				u.TargetingUIUnit.gameObject.SetActive(u != attacker && u.IsAlive);
			}
		}
	}
}
