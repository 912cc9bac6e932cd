/*
 * Turns an Animator state name into a description of a combat move: type, hands, direction, power,
 * label, loop flag and blend-in time. Create first tries the Move pattern, which has no hands
 * segment, then the general five-segment pattern, looks each segment up in lowercase tables and
 * builds a name without the layer prefix. An unmatched name, an unknown table key or an unreadable
 * power segment is logged and returns null. Properties are set only inside Create, and IsMatch
 * compares two states by direction and power alone.
 */
using UnityEngine;
using Bindings = Mk.Common.Util.MkBindings<GveCombatState>;
using Fields = Mk.Common.Serializer.MkFields;
using log = Mk.Common.MkLog;
using WeaponSkillCategory = Mk.Common.Gamecore.MkItemSkillCategory;
using Mk.Common.Gamecore;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Mk.Common;
using System;

// When serialized the state names are stored in a readable format as:
// "SM.Attack_R_L_P1_Melee" (a state machine child state 
// or "Attack_R_L_P1_Melee" (a state machine top state)
// If those states are later blended with other states by a state machine they
// will be have the layer name prefix instead (ie. "Base Layer."

// Parses a combat state from the animation state name.
public class GveCombatState {
	private const bool Verbose = false;

	private static readonly log log = new log(typeof(GveCombatState));

	/// <summary>
	/// Matches an optional layer prefix ending in a dot, then category, hands, direction, power and
	/// label split on underscores. It is not anchored, so trailing segments are ignored: 'Base
	/// Layer.Attack_R_F_P3_Cast_2' yields label 'Cast'.
	/// </summary>
	private static readonly Regex PARSE_CLIP_NAME 
		= new Regex( "(.+\\.)?([^_]+)_([^_]+)_([^_]+)_([^_]+)_([^_]+)");

	/// <summary>
	/// The empty third group keeps this pattern's group numbers aligned with the general one, so
	/// the same group constants read direction, power and label from either match.
	/// </summary>
	private static readonly Regex PARSE_MOVE_CLIP_NAME 
		= new Regex( "(.+\\.)?(Move)()_([^_]+)_([^_]+)_([^_]+)");

	private const int PARSE_CLIP_GROUP_LAYER = 1;
	private const int PARSE_CLIP_GROUP_CATEGORY = 2;
	private const int PARSE_CLIP_GROUP_HANDS = 3;
	private const int PARSE_CLIP_GROUP_DIRECTION = 4;
	private const int PARSE_CLIP_GROUP_POWER = 5;
	private const int PARSE_CLIP_GROUP_LABEL = 6;

	/// <summary>
	/// Keys are lowercase because Create lowercases the category before lookup; stun and channel
	/// share BattleIdle, so they also become looping states.
	/// </summary>
	private static readonly Dictionary<string, StateType> STATE_TYPE_NAMES =
		new Dictionary<string, StateType> {
			// Idle - symbol for idle battle pose
			{ "battleidle", StateType.BattleIdle },
			{ "stun", StateType.BattleIdle },
			{ "channel", StateType.BattleIdle },
			{ "taunt", StateType.Taunt},
			{ "attack", StateType.Attack },
			{ "spell", StateType.Spell },
			{ "block", StateType.Block},
			{ "gethit", StateType.GetHit },
			{ "recoil", StateType.Recoil},
			{ "defeat", StateType.Defeat },
			{ "idle", StateType.Idle },

			{ "walk", StateType.Walk },
			{ "run", StateType.Run },
			{ "strafe", StateType.Strafe },
			{ "step", StateType.Step},
			{ "move", StateType.Move },
		};

	private static readonly Dictionary<string, MkHands> HANDS_NAMES =
		new Dictionary<string, MkHands> {
			{ "l", new MkHands(true, false) },
			{ "r", new MkHands(false, true) },
			{ "2", new MkHands(true, true) },
			{ "x", new MkHands(false, false) },
		};

	private static readonly Dictionary<string, GveAttackDirection> DIRECTION_NAMES =
		new Dictionary<string, GveAttackDirection>
		{
			{ "l", GveAttackDirection.Left },
			{ "r", GveAttackDirection.Right },
			{ "d", GveAttackDirection.Down },
			{ "f", GveAttackDirection.Forward },
			{ "x", GveAttackDirection.None },
			{ "b", GveAttackDirection.Back },
		};

	/// <summary>
	/// Power segments are lowercased first, so 'P2' matches with group 1 equal to '2'; a segment
	/// matching neither this nor the 'x' pattern makes Create return null.
	/// </summary>
	private static readonly Regex PARSE_CLIP_POWER = new Regex("p(\\d+)");
	private static readonly Regex PARSE_CLIP_POWER_NONE = new Regex("x");

	public enum StateType
	{
		BattleIdle, // symbol for idle battle pose
		Taunt,

		Attack,
		Spell,
		Block,

		GetHit,
		Recoil,
		Defeat,

		Idle,
		Walk,
		Run,
		Strafe,
		Step,
		Move,
	}

	public static GveCombatState Create(string stateName)
	{
		// The flag records that the Move pattern matched; those names carry no hands segment, so
		// hands is forced to 'X' and the cleaned name omits it.
		var legacyNameFormat = true;
		var matchClip = PARSE_MOVE_CLIP_NAME.Match(stateName);
		if (!matchClip.Success)
		{
			legacyNameFormat = false;
			matchClip = PARSE_CLIP_NAME.Match(stateName);
		}

		if (matchClip.Success)
		{
			var groups = matchClip.Groups;
			try
			{
				string categoryName = groups[PARSE_CLIP_GROUP_CATEGORY].Value;
				string directionName = groups[PARSE_CLIP_GROUP_DIRECTION].Value;
				string powerName = groups[PARSE_CLIP_GROUP_POWER].Value;
				string labelIn = groups[PARSE_CLIP_GROUP_LABEL].Value;
				string handsName = legacyNameFormat ? "X"
					: groups[PARSE_CLIP_GROUP_HANDS].Value;

				// Each lookup throws KeyNotFoundException on an unknown segment, which the catch
				// below turns into a logged null. Example: 'Base Layer.Attack_R_L_P1_Melee' gives
				// Attack, hands 'r', direction Left, power 1, label 'melee' and cleaned name
				// 'Attack_R_L_P1_Melee'.
				var type = STATE_TYPE_NAMES[categoryName.ToLowerInvariant()];
				var hands = HANDS_NAMES[handsName.ToLowerInvariant()];
				var direction = DIRECTION_NAMES[directionName.ToLowerInvariant()];

				int power;
				var matchPower = PARSE_CLIP_POWER.Match(powerName.ToLowerInvariant());
				if (matchPower.Success)
				{
					power = MkUtil.ParseInt(matchPower.Groups[1].Value);
				}
				else if (PARSE_CLIP_POWER_NONE.IsMatch(powerName.ToLowerInvariant()))
				{
					power = GveCombatState.POWER_NONE;
				}
				else
				{
					log.Error("Create Could not parse clip powerString ", powerName, " in ", stateName);
					return null;
				}

				var label = labelIn.ToLowerInvariant();

				// build a clean name right away instead of during normalization
				var cleanedName = legacyNameFormat
					? categoryName + "_" + directionName + "_" + powerName + "_" + labelIn
					: categoryName + "_" + handsName + "_" + directionName + "_" + powerName + "_" + labelIn;

				var result = new GveCombatState(stateName, cleanedName);

				result.Type = type;
				result.Hands = hands;
				result.Direction = direction;
				result.Power = power;
				result.Label = label;
				result.IsLoop = type == StateType.Move || type == StateType.BattleIdle;
				result.InitBlends();
				return result;
			}
			catch (KeyNotFoundException x)
			{
				log.Error("Create Could not parse clip category or direction in ", stateName, " ", x);
				return null;
			}
		}
		else
		{
			log.Error("Create Could not parse clip ", stateName);
			return null;
		}
	}

	private GveCombatState(string stateName, string clipName)
	{
		StateName = stateName;

		// stores the state name without its layer prefix
		ClipName = clipName;

		// The hash is taken from the name exactly as passed in, so the same clip with and without
		// a 'Base Layer.' prefix gets two different hashes.
		StateNameHash = Animator.StringToHash(stateName);
	}

	public string StateName { get; private set; }
	public int StateNameHash { get; private set; }

	public string ClipName { get; private set; }

	public float BlendInDuration { get; private set; }

	public StateType Type { get; private set; }
	public MkHands Hands { get; private set;  }
	public GveAttackDirection Direction { get; private set; }

	public int Power { get; private set; }
	public string Label { get; private set; }

	public bool IsLoop { get; private set; }

	private const float ATTACK_BLEND_DURATION = 0.1f;
	private const float GET_HIT_BLEND_DURATION = 0.1f;
	private const float BLOCK_BLEND_DURATION = 0.1f;
	private const float RECOIL_BLEND_DURATION = 0.1f;
	private const float DEFEAT_BLEND_DURATION = 0.2f;

	/// <summary>
	/// POWER_NONE is what an 'x' power segment parses to; digit segments keep their number, so 'P3'
	/// equals POWER_HIGH and 'P0' also equals POWER_NONE.
	/// </summary>
	public const int POWER_NONE =0;
	public const int POWER_LOW = 1;
	public const int POWER_MEDIUM = 2;
	public const int POWER_HIGH = 3;

	/// <summary>
	/// Attack, Block, GetHit and Recoil blend in over 0.1; Defeat, BattleIdle, Step and Move blend
	/// in over 0.2.
	/// </summary>
	private void InitBlends()
	{
		switch (Type)
		{
			case StateType.Attack:
				BlendInDuration = ATTACK_BLEND_DURATION;
				break;
			case StateType.Block:
				BlendInDuration = BLOCK_BLEND_DURATION;
				break;
			case StateType.GetHit:
				BlendInDuration = GET_HIT_BLEND_DURATION;
				break;
			case StateType.Recoil:
				BlendInDuration = RECOIL_BLEND_DURATION;
				break;
			case StateType.Defeat:
				BlendInDuration = DEFEAT_BLEND_DURATION;
				break;

			case StateType.BattleIdle:
				BlendInDuration = DEFEAT_BLEND_DURATION;
				break;
			case StateType.Step:
				BlendInDuration = DEFEAT_BLEND_DURATION;
				break;
			case StateType.Move:
				BlendInDuration = DEFEAT_BLEND_DURATION;
				break;
			default:
				throw new Exception("TODO Type " + Type);
		}
	}

	/// <summary>
	/// otherState must not be null. Type, hands and label are not compared, so an attack and a
	/// block with the same direction and power match.
	/// </summary>
	public bool IsMatch(GveCombatState otherState)
	{
		return IsMatch(otherState.Direction, otherState.Power); 
	}

	public bool IsMatch(GveAttackDirection direction, int power)
	{
		return Direction == direction && Power == power;
	}

	public override string ToString()
	{
		return StateName + " h=" + StateNameHash;
	}

}
