/**
 * A bunch of constants for the game.
 */
public class GveTags {

	//
	// NOTE: If adding or deleting, edit both the tag and the constants (2 places).
	//

    // Game Objects

    public const string GameController = "GameController";
    public const string MainCamera = "MainCamera";
    public const string GveCharacter = "GveCharacter";
    public const string GveWeapon = "GveWeapon";
    public const string GveUI3D = "GveUI3D";

    public const string GveTechObjects = "Tech_Objects";

    public const string GveBattleZoneFloor = "GveBattleZoneFloor";
    public const string GveBattleZoneStartPositionsName = "StartPositions";
    public const string GveBattleZoneDropPositionsName = "DropPositions";
    // DEPRECATED
    public const string GveBattleZoneObstruction = "GveBattleZoneObstruction";
    public const string GveBattleZoneStart = "GveBattleZoneStart";

    // Layers
    public const string Layer_UI = "UI";
    public const string Layer_Terrain = "Terrain";
    public const string Layer_BattleZoneObstructions = "BattleZoneObstructions";
    // DEPRECATED
    public const string Layer_Drops = "Drops";
    public const string Layer_UnitsEnemy = "UnitsEnemy";
    public const string Layer_UnitsTeammate = "UnitsTeammate";

    // layers for lines of text above your head, visible to the camera, but not IRayCast
    public const string Layer_PanelCharacter = "PanelCharacter";
    // group later with all 3d (maybe) skilltree images
    public const string Layer_SkillTree = "SkillTree";

    // layer both visible and raycastable by camera
    public const string Layer_UI3D = "UI3D";

    // layer visible, but doesn't like to be clicked on, mostly used for 3d UI components that may be
    // in the way of getting to other 3d UI components (meters).
    public const string Layer_Hidden = "Hidden";

    // Root GameObject names

    public const string CanvasScreenCombatName = "CanvasScreenCombat";

	public const string CanvasSettings = "CanvasSettings";

	// CanvasScreenCombat > PanelUnitChooser
	public const string PanelUnitChooserName = "PanelUnitChooser";

    // PanelUnitChooser > Buttons > PanelUnitButtons
    public const string PanelUnitButtonsName = "PanelUnitButtons";

    // PanelUnitChooser > PanelUnitButtons > PanelUnitMarkers
    public const string PanelUnitMarkersName = "PanelUnitMarkers";

    public const string PanelModalDialogUnitsDisabled = "PanelModalDialogUnitsDisabled";
    public const string PanelModalDialogUnitsEnabled = "PanelModalDialogUnitsEnabled";
    public const string PanelActivityGroup = "ActivityGroup";

    // The one in the Character's border at the top of the screen
    public const string PanelCharacter = "PanelCharacter";

    // PanelCharacter has PanelStats
    // NOTE: This is found with FindInChildren, which does NOT take slashes
    // PanelCharacter has three of them, PRIMARY, SECONDARY and ATTACKS
    public const string PanelCharacterStats = "PanelStats";

    // PanelCharacters Stats/ has ScrollView's VerticalLayoutGroup and one GveUiStatRow per stat
    public const string PanelStatRow = "Stats/StatRow";

    // CanvasScreenCombatName > Panel_TR > PanelMiniMap
    public const string PanelMiniMap = "PanelMiniMap";

    /// <summary>
    /// The trailing slash lets a child name be appended directly to it.
    /// </summary>
    public const string UI_MiniMap = "MiniMap/";
    // DEPRECATED
    public const string UI_MiniMapUnit = "MiniMap/ImageMiniMapUnit";
    public const string UI_MiniMapX = "MiniMap/ImageMiniMapXCircle";

    public const string UI_MiniMapAttack = "MiniMap/ImageMiniMapAttack";

    // CanvasScreenCombatName > PanelStash
    public const string PanelStash = "PanelStash";

    public const string ButtonTeamSelectLockInName = "TextButtonLockIn";

    public const string ButtonSweepSelectName = "ButtonSweepSelect";

    public const string CanvasStartGameName = "CanvasStartGame";

    public const string PanelLobbyList = "PanelLobbyList";

    public const string ButtonStartGameVsAI = "TextButtonVsAI";
    public const string ButtonStartGameVsHuman = "TextButtonVsHuman";

    public const string ButtonJoinGame = "TextButtonJoinGame";
    public const string ButtonCreateGame = "TextButtonCreateGame";

    public const string PanelLobbyRow = "Matching/PanelGameRow";

    public const string PanelLogin = "PanelLogin";
    public const string PanelSelectLogin = "PanelSelectLogin";
    public const string PanelSignInWithApple = "PanelSignInWithApple";
    public const string PanelSignInWithFacebook = "PanelSignInWithFacebook";
    public const string PanelSignInWithGoogle = "PanelSignInWithGoogle";

    // Debug
    public const string CanvasDebugName = "CanvasDebug";

    // Star indicators and target marker
    public const string CanvasUnitMarker = "CanvasUnitMarker";

    // Resource Paths

    public const string ResourcePathUI = "UI/";
    public const string ResourcePathSoftware = "Software/";
    public const string ResourcePathCharacters = "Characters/";
    public const string ResourcePathWeapons = "Weapons/";
    public const string ResourcePathAttacks = "Attacks/";
    public const string ResourcePathItems = "Items/";
    public const string ResourcePathEffects = "Effects/";
    public const string ResourcePathSkillTree = "SkillTree/";

    // Common character prefab suffix
    public const string CharacterPrefabSuffix = "Prefab";

    // Animator controllers

    public const string CharacterAnimatorCombat = "Controllers/CombatAnimatorController";

    // UI controlled animation transitions
    public const string CharacterAnimatorSelectFemale = "Controllers/SelectAnimatorControllerFemale";
    public const string CharacterAnimatorSelectMale = "Controllers/SelectAnimatorControllerMale";
    public const string CharacterAnimatorEvent = "Controllers/EventAnimationController";

    public const string CharacterDefaultRig = "Controllers/DefaultRig";

    public const string SW_PhotonResourceName = "Photon";

    public const string SW_DebugGUIResourceName = "DebugGUI";

    public const string UI_Indicators = "Indicators/";

    public const string UI_UnitMarkerResourceName = "Scene/UnitMarker";

    public const string UI_CanvasResourcePath = "Canvas/";
    public const string UI_PanelResourcePath = "Panel/";

    public const string UI_Materials = "Materials/";

    public const string UI_ZoomButtonResourceName = "Buttons/ZoomButton";

    public const string UIImageButton2ResourceName = "Buttons/ImageButton2";
    public const string UIItemButtonResourceName = "Buttons/ItemButton";
    public const string UIPlayerButtonResourceName = "Buttons/PlayerButton";

    public const string UI_PanelCharacterEnv = "Panel/PanelCharacterEnv";

    public const string UI_IconPath = "Icons/";

    // Relative name of prefab, bg image in UI_IconPath
    public const string UI_CharacterIconUnselectedHint = "UnselectedHint";
    public const string UI_CharacterIconUnselectedBlank = "UnselectedBlank";

    public const string UITabResourcePath = "Buttons/Tab/";
    public const string UITabBorderEnabled = "TabBorderEnabled";
    public const string UITabBorderHighlighted = "TabBorderHighlighted";

    public const string UI_Button1_9Patch_Red = "Buttons/Button1/red_button_9_patch";
    public const string UI_Button1_9Patch_Gold = "Buttons/Button1/gold_button_9_patch";
    public const string UI_Button1_9Patch_Blue = "Buttons/Button1/blue_button_9_patch";
    public const string UI_Button1_9Patch_Highlight = "Buttons/Button1/highlight_button_9_patch";
    public const string UI_Button1_9Patch_Disabled = "Buttons/Button1/disabled_button_9_patch";

    // These replace Button1 yellow, red and purple
    public const string UI_Button2_Enabled = "Buttons/Button2/Button2_enabled";
    public const string UI_Button2_Disabled = "Buttons/Button2/Button2_disabled";
    public const string UI_Button2_Highlighted = "Buttons/Button2/Button2_highlighted";
    public const string UI_Button2_Cast = "Buttons/Button2/Button2_cast";
    public const string UI_Button2_ThinBorder = "Buttons/Button2/ButtonBorderThin";

    /// <summary>
    /// The TextButtonBorder values below repeat the Button2 paths, so text buttons use the same
    /// images as Button2.
    /// </summary>
    private const bool TextUsesButton2 = true;

    public const string UI_TextButtonBorder_Enabled = "Buttons/Button2/Button2_enabled";
    public const string UI_TextButtonBorder_Disabled = "Buttons/Button2/Button2_disabled";
    public const string UI_TextButtonBorder_Highlighted = "Buttons/Button2/Button2_highlighted";
    public const string UI_TextButtonBackground = "Buttons/ButtonText/ButtonText_background_red";

    // Hierarchy Naming

    public const string EffectsRootName = "Effects";

    // Misc

    public const string TmpTransformName = "TmpTransform";
}
