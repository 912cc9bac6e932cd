using Mk.Common;
using UnityEngine;


public class GveHumanMale : GveCharacter {
  public const bool DbgSuppressRootMotionDefined = true;
  
  static readonly MkLog log = new MkLog( typeof( GveHumanMale ) );
  
  void Update() {}
  
  
  /// <summary>
  /// Left empty on purpose. Because this callback exists, Unity hands root motion to the script and
  /// does not apply it itself.
  /// </summary>
  void OnAnimatorMove() {
    // NB Weapon class also implements this because animations can affect the former's child, which is the
    // transform that MkAI uses to represent the current position and rotation of the weapon of a character.
  }


  
  /// <summary>
  /// Always true, so this character never moves by root motion.
  /// </summary>
  public override bool SuppressRootMotion { get {
    return true;

  } }


  /// <summary>
  /// Full "Layer.State" paths. Each entry has to match an Animator state name exactly, or the state
  /// cannot be found by name.
  /// </summary>
  static string[] HUMAN_MALE_STATE_NAMES = new string[]{
  "Base Layer.BattleIdle_X_X_X_1",
  "Base Layer.Stun_X_X_X_1",
  "Base Layer.Attack_R_D_P1_Melee",
  "Base Layer.Attack_R_F_P1_Melee",
  "Base Layer.Attack_R_L_P1_Melee",
  "Base Layer.Attack_R_R_P1_Melee",
  "Base Layer.Block_X_D_P1_Melee",
  "Base Layer.Block_X_F_P1_Melee",
  "Base Layer.Block_X_L_P1_Melee",
  "Base Layer.Block_X_R_P1_Melee",
  "Base Layer.GetHit_X_D_P1_Melee",
  "Base Layer.GetHit_X_F_P1_Melee",
  "Base Layer.GetHit_X_L_P1_Melee",
  "Base Layer.GetHit_X_R_P1_Melee",
  "Base Layer.Recoil_X_F_P1_Melee",
  "Base Layer.Defeat_X_F_P1_Melee",
  "Base Layer.Step_X_B_P1_Melee",
  "Base Layer.GetHit_X_B_P1_Melee",
  "Base Layer.Attack_R_D_P0_Melee",
  "Base Layer.Attack_R_D_P3_Melee", // Combat Ninja > Ninjas 01 > DoubleAttack
  "Base Layer.Attack_X_X_P1_Cast2",
  "Base Layer.Attack_X_X_P1_Cast3",
  "Base Layer.Attack_R_F_P1_Cast",
  "Base Layer.Attack_R_F_P1_CastAreaEffectPose",
  "Base Layer.Attack_R_F_P1_CastDirectedPose",
  "Base Layer.Attack_R_F_P2_Cast",
  "Base Layer.Attack_R_F_P3_Cast",
  "Base Layer.Attack_R_F_P3_Cast_2",        // Fantasy Wizard PACK > Wizards_02 > ThrowingA and ThrowingB.
  "Base Layer.Channel_X_F_P1_1",            // UMA 2 > Expression Player > Hi_There. For MarblehandCamp.
  "Base Layer.Move_F_P1_RunInPlace",        // interchanging with Jog_X_F_P1
  "Base Layer.Move_F_P1_RunShield",
  "Base Layer.Move_L_P1_TurnSpin",
  "Base Layer.Move_R_P1_TurnSpin",
  "Base Layer.Move_L_P1_TurnInPlace",
  "Base Layer.Move_R_P1_TurnInPlace"
  };
  
  protected override string[] GetStateNames() { return HUMAN_MALE_STATE_NAMES; }
}
