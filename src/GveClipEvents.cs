/*
 * Init registers timing marks for named animation states through the inherited Clip call. Each
 * full state path is paired with its builders: melee attacks get Hit, Effort and Whip, casts and
 * pose clips one Cast, and blocks one Block.
 */
using Mk.Common;
using UnityEngine;
using StateType = GveCombatState.StateType;

/// <summary>
/// Provides structured timings for events that are defined on animation clips.
/// </summary>
public class GveClipEvents : MkClipEventFactory
{
	public GveClipEvents()
	{
	}

	public static void Init()
	{
		// In each melee clip the Whip mark sits 6 before the Hit mark (here 27 and 21), while
		// Effort stays at 5 for all of them.
		Clip("Base Layer.Attack_R_R_P1_Melee",
			Hit(27),
			Effort(5),
			Whip(21));

		Clip("Base Layer.Attack_R_D_P0_Melee",
			Hit(23),
			Effort(5),
			Whip(17));

		Clip("Base Layer.Attack_R_F_P1_Melee",
			Hit(25),
			Effort(5),
			Whip(19));

		Clip("Base Layer.Attack_R_L_P1_Melee",
			Hit(29),
			Effort(5),
			Whip(23));

		Clip("Base Layer.Attack_R_D_P1_Melee",
			Hit(26),
			Effort(5),
			Whip(20));

		Clip("Base Layer.Attack_R_D_P3_Melee",
			Hit(24),
			Effort(5),
			Whip(18));

		Clip("Base Layer.Attack_R_F_P1_Cast",
			Cast(24));

		// Both pose clips pass 0, putting their only Cast mark at the start of the clip.
		Clip("Base Layer.Attack_R_F_P1_CastAreaEffectPose",
			Cast(0));

		Clip("Base Layer.Attack_R_F_P1_CastDirectedPose",
			Cast(0));

		Clip("Base Layer.Attack_R_F_P2_Cast",
			Cast(35));

		Clip("Base Layer.Attack_R_F_P3_Cast",
			Cast(72));

		Clip("Base Layer.Attack_R_F_P3_Cast_2",
			Cast(122));

		Clip("Base Layer.Attack_X_X_P1_Cast2",
			Cast(9));

		Clip("Base Layer.Attack_X_X_P1_Cast3",
			Cast(10));

		Clip("Base Layer.Block_X_D_P1_Melee",
			Block(3));

		Clip("Base Layer.Block_X_F_P1_Melee",
			Block(3));

		Clip("Base Layer.Block_X_L_P1_Melee",
			Block(3));

		Clip("Base Layer.Block_X_R_P1_Melee",
			Block(3));
	}
}
