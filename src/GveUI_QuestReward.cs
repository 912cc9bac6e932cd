/*
 * Plays the chest-opening sequence for a completed, unclaimed quest, showing one award at a time.
 * SetQuest stores the quest, and DoShow loads the category chest with the state list from
 * GveUI_QuestButton, takes the first award and starts the shake. Clicks move the chest through
 * shake, open (gold or BP variant) and close, asking the server to claim the reward on the click
 * that opens the first chest; later awards use the "2" states. Update fades in the award amount
 * while the chest is open and, once a close finishes, moves to the next award or returns to Home
 * when there are none left.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using Mk.Common.Util;

public class GveUI_QuestReward : GveUI_StartGame.MainPanel, IPointerClickHandler
{
	private static readonly MkLog log = new MkLog(typeof(GveUI_QuestReward));

	/// <summary>
	/// Panel-sized chest prefabs, chosen by the same category mapping as on the quest button.
	/// </summary>
	private const string UI3DPrefab_Chest1 = "PanelChest1";
	private const string UI3DPrefab_Chest2 = "PanelChest2";
	private const string UI3DPrefab_Chest3 = "PanelChest3";

	/// <summary>
	/// Shake sound starts on show and for each later award, and is stopped when the chest opens.
	/// </summary>
	private const string GeneralSoundTagShake = "Chest_ShakeFade";
	private const string GeneralSoundTagClaimReward = "Chest_Reward";
	private const string GeneralSoundTagClose = "Chest_Close";

	private GveUI_3D ui3D;
	private MkDbQuest quest;

	private GameObject PanelGoldBP;
	private Image ImageGold;
	private Image ImageBP;
	private Text TextQuantity;
	private Text TextBottom;

	// state
	private int iClaim; // next award, quest.Awards[iClaim]
	/// <summary>
	/// Set by AdvanceToNextAward; the click handler reads IsGold on it in both shake states.
	/// </summary>
	private MkDbAward nextAward; // next award to show or null

	/// <summary>
	/// Adds the panel to the given object and runs Init at once, so the named children must already
	/// exist.
	/// </summary>
	public static GveUI_QuestReward Create(GveUI_StartGame playController, GameObject gameObject)
	{
		GveUI_QuestReward panel = gameObject.AddComponent<GveUI_QuestReward>();
		panel.Init(playController);
		return panel;
	}

	public override bool IsSupportedUIMode(GveUI_StartGame.PlayUIMode mode)
	{
		return mode == GveUI_StartGame.PlayUIMode.RewardQuest;
	}

	private static string GetChestPrefabName(MkDbQuest quest)
	{
		switch (quest.QuestCategory)
		{
			case MkDbQuestCategory.Event:
			case MkDbQuestCategory.Achievement:
			case MkDbQuestCategory.Promo:
				return UI3DPrefab_Chest1;
			case MkDbQuestCategory.Weekly:
				return UI3DPrefab_Chest2;
			case MkDbQuestCategory.Season:
				return UI3DPrefab_Chest3;
			default:
				log.Error("GetChestPrefabName TODO ", quest.QuestCategory);
				return UI3DPrefab_Chest1;
		}
	}

	/// <summary>
	/// The gold, BP and quantity parts are searched under PanelGoldBP, not under the panel root.
	/// </summary>
	public void Init(GveUI_StartGame playController)
	{
		this.playController = playController;
		PanelGoldBP = GveUtil.FindChild(gameObject, "PanelGoldBP");
		ImageGold = GveUtil.FindChildComponent<Image>(PanelGoldBP, "ImageGold");
		ImageBP = GveUtil.FindChildComponent<Image>(PanelGoldBP, "ImageBP");
		TextQuantity = GveUtil.FindChildComponent<Text>(PanelGoldBP, "TextQuantity");
		TextBottom = GveUtil.FindChildComponent<Text>(gameObject, "TextBottom");

		ui3D = GetComponent<GveUI_3D>();
		if (ui3D == null) log.Error("GveUI_QuestPanel no GveUI_3D script?");
		ui3D.Init();
	}

	// set quest to display when shown
	public void SetQuest(MkDbQuest quest)
	{
		// Only stores the quest; nothing is redrawn until DoShow, which reads this field, so it
		// must be set before the mode switch.
		this.quest = quest;
	}

	protected override void DoShow(GveUI_StartGame.PlayUIMode newMode)
	{
		// Logs but still goes on with the sequence.
		if (!quest.IsCompleted || quest.IsClaimed) log.Error("Show quest not completed and unclaimed ", quest);

		ui3D.SetPrefab(GetChestPrefabName(quest), GveUI_QuestButton.AllStateNames);
		// Resets the award index so every show starts from the first award; with no awards
		// nextAward is null and the chest opens straight to Open1BP.
		iClaim = 0;
		AdvanceToNextAward();
		ui3D.Play(nextAward != null ? GveUI_QuestButton.AnimShake1 : GveUI_QuestButton.AnimOpen1BP);

		GveGameController.SoundPlayGeneral(GeneralSoundTagShake);

		// Syncs the overlay panels with the new state before the first frame.
		Update();
	}

	protected override void DoHide()
	{
	}

	private void StartServerClaim()
	{
		// The animation does not wait for this call; the callback only logs, and records analytics
		// when the status is OK.
		MkServerQuests.ClaimReward(quest, OnServerClaimDone);
	}

	private void OnServerClaimDone(MkServerStatus status)
	{
		log.Debug("OnClaimDone ", status);
		if (status == MkServerStatus.OK)
		{
			GveAnalytics.LogEventQuestAward(quest);
		}
	}

	private void Update()
	{
		UpdateAnimation();
	}

	private void UpdateAnimation()
	{
		if (ui3D == null || quest == null)
		{
			PanelGoldBP.SetActive(false);
			TextBottom.gameObject.SetActive(false);
			return;
		}

		// The overlays follow the requested chest state, not the quest fields.
		switch (ui3D.RequestedPlayState)
		{
			case GveUI_QuestButton.AnimShake1:
			case GveUI_QuestButton.AnimShake2:
				PanelGoldBP.SetActive(false);
				TextBottom.gameObject.SetActive(true);
				break;
			case GveUI_QuestButton.AnimClose1:
			case GveUI_QuestButton.AnimClose2:
				PanelGoldBP.SetActive(false);
				TextBottom.gameObject.SetActive(false);

				// Moves on once the close animation ends, so the player does not have to click
				// again.
				if (ui3D.IsRequestedStateAnimDone())
				{
					advanceFromAnimClose();
				}
				break;
			case GveUI_QuestButton.AnimOpen1BP:
			case GveUI_QuestButton.AnimOpen1Gold:
			case GveUI_QuestButton.AnimOpen2BP:
			case GveUI_QuestButton.AnimOpen2Gold:
				if (nextAward != null)
				{
					long tPlayMs = ui3D.GetRequestedStatePlayTimeMs();
					// fade after 1675 + .125 blink in time (wait to show so comes out from behind chest)
					float alpha = Mathf.Clamp01((tPlayMs - 1800) / 200f);
					Color color = new Color(1, 1, 1, alpha);
					ImageBP.color = color;
					ImageGold.color = color;
					TextQuantity.color = color;
					// Icons follow the award's IsBP and IsGold flags, and the quantity is
					// formatted by GveUI.IntToUI.
					ImageBP.gameObject.SetActive(nextAward.IsBP);
					ImageGold.gameObject.SetActive(nextAward.IsGold);
					TextQuantity.text = GveUI.IntToUI(nextAward.Quantity);
					PanelGoldBP.SetActive(true);
				}
				else
				{
					PanelGoldBP.SetActive(false);
				}
				TextBottom.gameObject.SetActive(false);
				break;
			default:
				PanelGoldBP.SetActive(false);
				TextBottom.gameObject.SetActive(false);
				break;
		}
	}

	/// <summary>
	/// iClaim always points just past the last award taken. With 2 awards, DoShow takes [0] and
	/// sets iClaim to 1, the first close takes [1], and the second close gives null, which returns
	/// to Home.
	/// </summary>
	private void AdvanceToNextAward()
	{
		if (quest != null && iClaim < quest.Awards.Count)
		{
			nextAward = quest.Awards[iClaim];
			iClaim++;
		}
		else
		{
			nextAward = null;
		}
	}

	/// <summary>
	/// Reached both from Update when a close animation ends and from a click during a close state.
	/// </summary>
	private void advanceFromAnimClose()
	{
		AdvanceToNextAward();
		if (nextAward != null)
		{
			ui3D.Play(GveUI_QuestButton.AnimShake2);
			GveGameController.SoundPlayGeneral(GeneralSoundTagShake);
		}
		else
		{
			playController.SetUIMode(GveUI_StartGame.PlayUIMode.Home);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		log.Debug("OnPointerClick ", ui3D.RequestedPlayState);
		// Each click moves the chest on by one step: Idle to Shake1, Shake1 to Open1, Open1 to
		// Close1, Shake2 to Open2 and Open2 to Close2; clicks during a close go to the next award.
		switch (ui3D.RequestedPlayState)
		{
			case GveUI_QuestButton.AnimIdle:
				ui3D.Play(GveUI_QuestButton.AnimShake1);
				break;
			case GveUI_QuestButton.AnimShake1:
				StartServerClaim();
				// A gold award plays the Gold open state; any other award plays the BP one.
				ui3D.Play(nextAward.IsGold ? GveUI_QuestButton.AnimOpen1Gold : GveUI_QuestButton.AnimOpen1BP);
				GveGameController.SoundStopGeneral(GeneralSoundTagShake);
				GveGameController.SoundPlayGeneral(GeneralSoundTagClaimReward);
				break;
			case GveUI_QuestButton.AnimOpen1BP:
			case GveUI_QuestButton.AnimOpen1Gold:
				ui3D.Play(GveUI_QuestButton.AnimClose1);
				GveGameController.SoundPlayGeneral(GeneralSoundTagClose);
				break;
			case GveUI_QuestButton.AnimClose1:
				advanceFromAnimClose();
				break;
			case GveUI_QuestButton.AnimShake2:
				ui3D.Play(nextAward.IsGold ? GveUI_QuestButton.AnimOpen2Gold : GveUI_QuestButton.AnimOpen2BP);
				GveGameController.SoundStopGeneral(GeneralSoundTagShake);
				GveGameController.SoundPlayGeneral(GeneralSoundTagClaimReward);
				break;
			case GveUI_QuestButton.AnimOpen2BP:
			case GveUI_QuestButton.AnimOpen2Gold:
				ui3D.Play(GveUI_QuestButton.AnimClose2);
				GveGameController.SoundPlayGeneral(GeneralSoundTagClose);
				break;
			case GveUI_QuestButton.AnimClose2:
				advanceFromAnimClose();
				break;
			default:
				log.Error("xxx OnPointerClick TODO RequestedPlayState ", ui3D.RequestedPlayState);
				ui3D.Play(GveUI_QuestButton.AnimShake1);
				break;
		}
	}
}
