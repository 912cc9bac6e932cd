using System.Collections.Generic;
using System.Collections.ObjectModel;
using UnityEngine;
using Bindings = Mk.Common.Util.MkBindings<GveCharacterPreview>;

using Fields = Mk.Common.Serializer.MkFields;
using log = Mk.Common.MkLog;
using Mk.Common;
using Mk.Common.Util;
using Mk.Common.Gamecore;
using StateType = GveCombatState.StateType;
using Event = Mk.Common.Gamecore.MkEvent;
using EventQueue = Mk.Common.Gamecore.MkEventQueue;

public class GveCharacterPreview : GveCharacter
{
	public GveCharacterPreview()
	{
	}

	public static GveCharacterPreview Create(GveGame game, GameObject gameObject)
	{
		var result = gameObject.AddComponent<GveCharacterPreview>();
		result.Init(game);
		return result;
	}

	public override bool SuppressRootMotion { get { return false; } }

	protected override string[] GetStateNames() { return null; }

	// One time initialization after being constructed
	private void Init(GveGame game)
	{
	}
	
	/// <summary>
	/// Animator is fetched here rather than in Init, so Update must not run on an object without an
	/// Animator component.
	/// </summary>
	private void Start()
	{
		animator = GetComponent<Animator>();
		tUntilNextIdleChange = GetRandomIdleDuration();
	}

	private static readonly log log = new log(typeof(GveCharacterPreview));

	private const string IdleStateName = "SelectIdle_Base";
	private static readonly ReadOnlyCollection<string> StateNames = new List<string>
	{
		"Base Layer.SelectIdle_LookLeft",
		"Base Layer.SelectIdle_LookRight",
	}.AsReadOnly();
	private const float DefaultBlendDuration = 1f;

	private const float TIdleChangeMin = 1;
	private const float TIdleChangeMax = 4;

	private Animator animator;
	private float tUntilNextIdleChange;
	/// <summary>
	/// NaN never equals any value, so the first Update always sets animator.speed.
	/// </summary>
	private float currentAnimatorTimeScale = float.NaN;

	/// <summary>
	/// Returns a value in the range TIdleChangeMin to TIdleChangeMax; a random float of 0.5 gives 1
	/// + 0.5 * 3 = 2.5 seconds.
	/// </summary>
	private float GetRandomIdleDuration() {
		return TIdleChangeMin + (MkUtil.RandomFloat() * (TIdleChangeMax - TIdleChangeMin));
	}
	private void Update()
	{
		// Animator speed is set to the inverse of the time scale so the preview plays at real
		// speed; a time scale of 0 keeps the default speed.
		if (currentAnimatorTimeScale != Time.timeScale)
		{
			currentAnimatorTimeScale = Time.timeScale;
			animator.speed = currentAnimatorTimeScale > 0f ? 1 / currentAnimatorTimeScale : 1f;
		}

		var stateInfo = UnitAnimator.GetCurrentAnimatorStateInfo(0);
		var currentIsIdle = stateInfo.IsName(IdleStateName);

		if (currentIsIdle)
		{
			// time is only deducted while in the idle state
			tUntilNextIdleChange -= Time.unscaledDeltaTime;
		}

		// Because time only counts down in idle, this branch can fire again only after the look
		// pose has returned to idle.
		if (tUntilNextIdleChange <= 0)
		{
			// this crossfade will cause the animator to no longer be "in" the idle state,
			// so time will not run out until we return to it
			tUntilNextIdleChange = GetRandomIdleDuration();

			var nextStateName = MkUtil.PickRandom(StateNames);

			var blendDuration = DefaultBlendDuration;
			// Length is read from the current state, which here is still the idle state, not the
			// target state.
			var animDuration = UnitAnimator.GetCurrentAnimatorStateInfo(0).length;

			// Crossfade blend duration is relative to the length of the animation, so convert blendDuration to that scale
			var transitionLength = blendDuration / animDuration;

			UnitAnimator.CrossFade(nextStateName, transitionLength, 0, 0f);
		}
	}
}
