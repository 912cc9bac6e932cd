/*
 * A per-unit button with icon, HP bar, respawn countdown, drop flag and lock or free markers. It
 * works in one of two modes. In preview mode, SetUnitPreview shows unit stats with lock and free
 * status priced against gameInfo. In character mode, Init binds a live GveCharacter as the
 * button's Data, and UpdateRefreshUI reads its snapshot each frame. The border reflects selection
 * first, then targetability.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using Mk.Common;
using Mk.Common.Gamecore;
using System.Security.AccessControl;
using Mk.Common.Gve;
using Mk.Common.Json;

public class GveUI_UnitButton : GveUI_ImageButton
{
	static readonly MkLog log = new MkLog(typeof(GveUI_UnitButton));
	const bool DisableButtonWhenDead = false;
	const string SliderImageFilledBarName            = "HPBarFillArea";
	const string SliderImageBackgroundBarName        = "HPBarBackground";
	Image hpBarFillArea;
	Image hpBarBackground;
	bool isUnitSelected;
	bool isUnitTargetable;
	MkDbGame gameInfo;

	#region ImagerButton overrides static

	/// <summary>
	/// Instantiates the prefab and starts with a placeholder icon, a hint or a blank depending on
	/// showUnitSelectHint.
	/// </summary>
	public static GveUI_UnitButton CreateInstance(GameObject parent, GveUI_ImageButton.ButtonHandler handler, bool showUnitSelectHint, MkDbGame gameInfo)
	{
		var buttonObject = GveGameController.GetUIInstance("Buttons/ImageButton2");
		buttonObject.name = "Unit";
		buttonObject.transform.SetParent(parent.transform, false);

		var button = buttonObject.AddComponent<GveUI_UnitButton>();
		button.Handler = handler;
		button.gameInfo = gameInfo;
		var iconSprite = GveGame.GetIconImage("Characters/" + (showUnitSelectHint ? "UnselectedHint" : "UnselectedBlank"));
		button.Init(iconSprite, true, handler, null);

		return button;
	}

	#endregion

	#region public

	public IMkUnitStats UnitPreview { get; private set; }
	public GveCharacter Character { get { return (GveCharacter)Data; } }

	/// <summary>
	/// A null preview resets the blank icon and name and clears the lock and free markers.
	/// </summary>
	public void SetUnitPreview(IMkUnitStats unit)
	{
		UnitPreview = unit;
		if (unit != null)
		{
			SetIconImage(GveGame.GetIconImage(unit.Character));
			name = "Unit " + unit.Character.UnityName;
		}
		else
		{
			SetIconImage(GveGame.GetIconImage("Characters/UnselectedBlank"));
			name = "Unit";
		}
		RefreshUnitStatusIcons();
	}
	/// <summary>
	/// Lock and free status are judged against the price tier from gameInfo. Locked units are drawn
	/// with the high-contrast luminance material; otherwise the material is reset.
	/// </summary>
	private void RefreshUnitStatusIcons()
	{
		bool isLocked, isFree;
		if (UnitPreview != null)
		{
			var gameTPrice = MkDbProduct.GetTPrice(gameInfo);
			isLocked = MkUtil.IsLocked(UnitPreview, gameTPrice);
			isFree = MkUtil.IsFree(UnitPreview, gameTPrice);
		}
		else
		{
			isLocked = false;
			isFree = false;
		}
		ShowLockIcon(isLocked);
		ShowExclamationIcon(isFree);
		SetImageMaterial(isLocked ? GetLuminanceHighContrast() : null);
	}

	/// <summary>
	/// Status icons are refreshed every frame only when no gameInfo was given.
	/// </summary>
	public override void Update()
	{
		base.Update();
		if (gameInfo == null) 
		{
			RefreshUnitStatusIcons();
		}
	}

	/// <summary>
	/// The character is stored as Data, which the Character property casts back. A failed lookup of
	/// the HP bar children is logged and skipped, and the bar is still set full.
	/// </summary>
	public void Init(GveCharacter Character, GveUI_ImageButton.ButtonHandler handler)
	{
		Init(GveGame.GetIconImage(Character.Character), true, handler, Character);
		name = "Unit " + Character.name;

		try
		{
			hpBar.gameObject.SetActive(true);
			hpBarFillArea    = GveUtil.FindComponent<Image>(hpBar.gameObject, SliderImageFilledBarName);
			hpBarBackground  = GveUtil.FindComponent<Image>(hpBar.gameObject, SliderImageBackgroundBarName);

			hpBarFillArea    .color = Character.Team.Color;
			hpBarBackground  .color = new Color(0, 0, 0, 1.00f);
		}
		catch (Exception e) { log.Error("Awake could not find expected child components " , e); }

		hpBar.value = 1;
	}

	public bool IsUnitSelected
	{
		get { return isUnitSelected; }
		set 
		{ 
			// The border is rebuilt only on an actual change.
			if (isUnitSelected != value)
			{
				isUnitSelected = value;
				RefreshBorder();
			}
		}
	}
	public bool IsUnitTargetable
	{
		get { return isUnitTargetable; }
		set 
		{ 
			if (isUnitTargetable != value)
			{
				isUnitTargetable = value;
				RefreshBorder();
			}
		}
	}
	/// <summary>
	/// Selection wins over targetability; a button that is neither gets the plain enabled border.
	/// </summary>
	void RefreshBorder()
	{
		SetBorderImage(
			isUnitSelected ? GveGame.GetUISpriteCached("Buttons/Button2/Button2_highlighted") : 
			isUnitTargetable ? GveGame.GetUISpriteCached("Buttons/Button2/Button2_cast") : 
			GveGame.GetUISpriteCached("Buttons/Button2/Button2_enabled")
		);
	}

	#endregion

	#region update

	/// <summary>
	/// Skips until the snapshot id is set and maxHp is positive, which also avoids dividing by
	/// zero.
	/// </summary>
	public void UpdateRefreshUI(long tRender)
	{
		if (Character != null)
		{
			if (Character.StatSnapshot.Id.IsSet)
			{
				var hp = Character.StatSnapshot.Hp;
				var maxHp = Character.StatSnapshot.MaxHp;
				if (maxHp > 0)
				{
					var hpNorm = (float)hp / maxHp;
					hpBar.value = hpNorm;

					if (Character.IsAlive)
					{
						SetImageColor(ImageEnabledColor);
						ShowText(false);
					}
					else
					{
						SetImageColor(ImageDisabledColor);

						var respawnMs = Math.Max(Character.StatSnapshot.TModeEnd - tRender, 0);
						// Rounds up to whole seconds: 1500 ms gives (1500+999)/1000 = 2, and 0 ms
						// gives 0. Waits of 1000 s or more hide the text.
						var respawnS = (respawnMs + 999)/1000;
						if (respawnS < 1000)
						{
							ShowText(true);
							SetText(respawnS.ToString());
						}
						else
						{
							ShowText(false);
						}
					}

					ShowDropFlag(Character.StatSnapshot.NDropsCarried > 0);
				}
			}
		}
	}

	#endregion


	public override string ToString() 
	{
		return this.name;
	}
}
