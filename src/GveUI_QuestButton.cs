/*
 * Shows one quest as a clickable chest overlay: a 3D chest picked by quest category, title and
 * detail text, a countdown, repeat progress as icons or a fraction, and a check mark once claimed.
 * Start, also reached through Init, looks up the child components once and blanks the button.
 * SetQuest fills the texts and the repeat display only when a different quest object is passed.
 * Update refreshes the countdown and the chest animation every frame. A click sends a completed,
 * unclaimed quest to the reward panel and an open quest to the start-quest panel, so Init must
 * have set playController first.
 */
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Json;
using Mk.Common.Server;
using Mk.Common.Util;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

// quest button in home image of character (so quest buttons are super-positioned on the character)
public class GveUI_QuestButton : MonoBehaviour, IPointerClickHandler
{
	private static readonly MkLog log = new MkLog(typeof(GveUI_QuestButton));

	// fake server storage
	private const bool DbgFakeQuests = false;

	/// <summary>
	/// Chest prefab names passed to ui3D.SetPrefab, picked by quest category in GetChestPrefabName.
	/// </summary>
	private const string UI3DPrefab_Chest1 = "ButtonChest1";
	private const string UI3DPrefab_Chest2 = "ButtonChest2";
	private const string UI3DPrefab_Chest3 = "ButtonChest3";
	/// <summary>
	/// Loaded by Clear; Clear compares ui3D.PrefabName against it so the empty prefab is not
	/// reloaded.
	/// </summary>
	private const string UI3DPrefab_Empty = "Empty";
	/// <summary>
	/// Passed to both time-span formatters in UpdateTime.
	/// </summary>
	private const bool ShowSecondsRemaining = false;

	// UI_3D prefab states
	public const string AnimIdle = "Idle";
	public const string AnimShake1 = "Shake1";
	public const string AnimOpen1 = "Open1";        // offer for viewing
	public const string AnimOpen1Gold = "Open1Gold";
	public const string AnimOpen1BP = "Open1BP";
	public const string AnimClose1 = "Close1";
	public const string AnimShake2 = "Shake2";
	public const string AnimOpen2 = "Open2";
	public const string AnimOpen2Gold = "Open2Gold";
	public const string AnimOpen2BP = "Open2BP";
	public const string AnimClose2 = "Close2";
	/// <summary>
	/// GveUI_QuestReward passes this same list with its own chest prefabs and switches on these
	/// state names, so both classes depend on this order.
	/// </summary>
	public static readonly ReadOnlyCollection<string> AllStateNames = new List<string>() // order must match prefab's order
	{
		AnimIdle, AnimShake1, AnimOpen1, AnimOpen1Gold, AnimOpen1BP, AnimClose1, AnimShake2, AnimOpen2, AnimOpen2Gold, AnimOpen2BP, AnimClose2
	}.AsReadOnly();

	// state
	public MkDbQuest Quest { get; private set; }

	// overlays
	public GveUI_Flasher Flasher { get; private set; }

	// link to owner
	private GveUI_StartGame playController;
	/// <summary>
	/// Holds the chest prefab; Start must set it before SetQuest or Clear run, since both call it
	/// without a null check.
	/// </summary>
	private GveUI_3D ui3D;

	// ui components
	private Text TextTitle;
	private Text TextDetail;
	private Text TextTime;
	private GameObject PanelRepeat;
	private Text TextRepeat;
	private ReadOnlyCollection<Image> RepeatImages;
	private Image ImageCheck;
	private Sprite repeatComplete;
	private Sprite repeatIncomplete;

	// once
	private readonly MkAtomicBool initDone = new MkAtomicBool(false);

	/// <summary>
	/// Builds a random quest of any type except NA, starting now, with nothing completed or
	/// claimed, no extras and null awards. Promo and weekly quests expire 1000 * 120 ms (two
	/// minutes) after the start; the others get TExpires 0, which UpdateTime treats as having no
	/// countdown.
	/// </summary>
	public static MkDbQuest DbgCreateTest()
	{
		List<MkDbQuestType> types = Enumerable.Cast<MkDbQuestType>(System.Enum.GetValues(typeof(MkDbQuestType))).ToList();
		types.Remove(MkDbQuestType.NA);
		MkDbQuestType type = MkUtil.PickRandom(types);
		MkDbQuestCategory category = MkDbQuest.GetCategory(type);
		long TStart = MkUtil.ToEpochMs(System.DateTime.UtcNow);
		int NRepeats = category == MkDbQuestCategory.Weekly ? 2 + MkUtil.RandomInt(4) : 1;
		int NCompleted = 0;
		bool IsClaimed = false;
		long TExpires = category == MkDbQuestCategory.Promo || category == MkDbQuestCategory.Weekly ? TStart + 1000 * 120 : 0;
		return new MkDbQuest(MkUtil.RandomLong(),
			type, NRepeats, NCompleted, IsClaimed, TStart, TExpires,
			new List<string>(), null);
	}

	/// <summary>
	/// Moves a test quest one step: null or claimed gives a new random quest, a completed one
	/// becomes claimed, and anything else gains one completion. Each step builds a new object, so
	/// SetQuest sees it as a change.
	/// </summary>
	private static MkDbQuest DbgNextTest(MkDbQuest quest)
	{
		if (quest == null || quest.IsClaimed)
		{
			return DbgCreateTest();
		}
		else if (quest.IsCompleted)
		{
			return new MkDbQuest(quest.QuestId, quest.QuestType, quest.NRepeats, quest.NCompleted,
				true, quest.TStart, quest.TExpires, quest.Extras, quest.Awards);
		}
		else
		{
			return new MkDbQuest(quest.QuestId, quest.QuestType, quest.NRepeats, quest.NCompleted + 1,
				false, quest.TStart, quest.TExpires, quest.Extras, quest.Awards);
		}
	}

	/// <summary>
	/// Event, Achievement and Promo share chest 1, Weekly uses chest 2 and Season chest 3; any
	/// other category logs an error and falls back to chest 1.
	/// </summary>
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
	/// Runs Start first so the child lookups exist even if Unity has not called Start yet; initDone
	/// makes the later call from Unity return at once.
	/// </summary>
	public void Init(GveUI_StartGame playController)
	{
		Start();
		this.playController = playController;
	}

	// maybe GveUI_QuestButton on root object inited before its children
	private void Start()
	{
		// Setup runs once, whichever of Init or Unity's Start comes first.
		if (initDone.GetAndSet())
		{
			return;
		}

		if (GetComponent<Text>() == null) log.Error("QuestButton root should have empty Text component to catch clicks");
		ui3D = GetComponent<GveUI_3D>();
		if (ui3D == null) log.Error("QuestButton no GveUI_3D script?");
		ui3D.Init();

		TextTitle = GveUtil.FindChildComponent<Text>(gameObject, "TextTitle");
		TextDetail = GveUtil.FindChildComponent<Text>(gameObject, "TextDetail");
		TextTime = GveUtil.FindChildComponent<Text>(gameObject, "TextTime");
		PanelRepeat = GveUtil.FindChild(gameObject, "PanelRepeat");
		TextRepeat = GveUtil.FindChildComponent<Text>(gameObject, "TextRepeat");
		ImageCheck = GveUtil.FindChildComponent<Image>(gameObject, "ImageCheck");

		List<Image> images = new List<Image>();
		// Each child of PanelRepeat that has an Image becomes one repeat slot, in child order;
		// children without one are logged and skipped, so there can be fewer slots than children.
		foreach (Transform child in PanelRepeat.transform)
		{
			Image img = child.GetComponent<Image>();
			if (img != null)
			{
				images.Add(img);
			}
			else
			{
				log.Error("Start no Image found on RepeatPanel child ", child.name);
			}
		}
		RepeatImages = images.AsReadOnly();
		// Sprites for done and not-done repeat slots, applied through overrideSprite in SetQuest.
		repeatComplete = GveGame.GetUISpriteCached("Icons/Social/PresenceAvailable");
		repeatIncomplete = GveGame.GetUISpriteCached("Icons/Social/PresenceTransparent");

		Flasher = GveUI_Flasher.Create(gameObject);

		// start empty
		Clear();
	}

	// set the quest to display. null for empty
	public void SetQuest(MkDbQuest Quest)
	{
		// optimize lots of repeated calls
		if (this.Quest == Quest)
		{
			// The check compares references: a new quest object with the same data redraws
			// everything, while the same object skips the text and repeat refresh, though Update
			// still refreshes time and animation each frame.
			return;
		}
		this.Quest = Quest;

		if (Quest != null)
		{
			ui3D.SetPrefab(GetChestPrefabName(Quest), AllStateNames);
			TextTitle.text = Mks.GetQuestTitle(Quest); // no repeats on title
			TextDetail.text = Mks.GetQuestDetail(Quest);
			TextTitle.gameObject.SetActive(true);
			TextDetail.gameObject.SetActive(true);
			// TextTime set in Update
			if (Quest.IsClaimed)
			{
				// A claimed quest shows only the check mark, with no repeat progress.
				ImageCheck.gameObject.SetActive(true);
				PanelRepeat.gameObject.SetActive(false);
				TextRepeat.gameObject.SetActive(false);
			}
			else
			{
				ImageCheck.gameObject.SetActive(false);
				if (Quest.IsRepeated)
				{
					// more repeats than images available? just show string
					if (Quest.NRepeats > RepeatImages.Count)
					{
						PanelRepeat.gameObject.SetActive(false);
						TextRepeat.gameObject.SetActive(true);
						// Used when there are more repeats than slots; for example, 7 repeats with
						// 5 slots shows the formatted NCompleted and NRepeats instead of icons.
						TextRepeat.text = Mks.FractionComplete_2D.Format(Quest.NCompleted, Quest.NRepeats);
					}
					else
					{
						PanelRepeat.gameObject.SetActive(true);
						TextRepeat.gameObject.SetActive(false);
						// Example with 5 slots, NRepeats 3 and NCompleted 1: slots 0 to 2 are
						// shown, slot 0 gets the done sprite, slots 1 and 2 the not-done sprite,
						// and slots 3 and 4 are hidden.
						for (int i = 0; i < RepeatImages.Count; i++)
						{
							Image img = RepeatImages[i];
							img.gameObject.SetActive(i < Quest.NRepeats);
							img.overrideSprite = i < Quest.NCompleted ? repeatComplete : repeatIncomplete;
						}
					}
				}
				else // !IsRepeated
				{
					PanelRepeat.gameObject.SetActive(false);
					TextRepeat.gameObject.SetActive(false);
				}
			}
		}
		else
		{
			Clear();
		}
		// Refreshes time and animation now, so the new quest does not show stale values until the
		// next frame.
		UpdateTime();
		UpdateAnimation();
	}

	// set panel to empty object (hide everything)
	private void Clear()
	{
		if (ui3D.PrefabName != UI3DPrefab_Empty)
		{
			ui3D.SetPrefab(UI3DPrefab_Empty, null);
		}
		TextTitle.gameObject.SetActive(false);
		TextDetail.gameObject.SetActive(false);
		TextTime.gameObject.SetActive(false);
		PanelRepeat.gameObject.SetActive(false);
		TextRepeat.gameObject.SetActive(false);
		ImageCheck.gameObject.SetActive(false);
	}

	/// <summary>
	/// Runs every frame, keeping the countdown and the chest state current.
	/// </summary>
	private void Update()
	{
		UpdateTime();
		UpdateAnimation();
	}

	private void UpdateTime()
	{
		long tNow = MkLogin.GetServerTNow();
		// A countdown needs both an expiry on the quest and a known server time; a zero for either
		// hides the time text.
		if (Quest != null && Quest.TExpires != 0 && tNow != 0)
		{
			long remaining = Quest.TExpires - tNow;
			// Remaining time is in ms; for example, TExpires 90 000 after tNow gives 90 000,
			// formatted as a single unit. Zero or less counts as expired.
			bool expired = remaining <= 0;
			if (Quest.IsCompleted)
			{
				// weekly show which day it resets until claimed. a repeated quest will expire when repeated fully, but not while there is a chest
				if (Quest.isTimeLimited)
				{
					if (!expired)
					{
						TextTime.gameObject.SetActive(true);
						TextTime.text = Mks.TimeSpanToOneUnit_Next(remaining, ShowSecondsRemaining).ToLower();
					}
					else if (!Quest.IsClaimed)
					{
						TextTime.gameObject.SetActive(true);
						TextTime.text = Mks.TimeNextIsReady.V;
					}
					else
					{
						TextTime.gameObject.SetActive(false);
					}
				}
				else
				{
					TextTime.gameObject.SetActive(false);
				}
			}
			else
			{
				// afaik doesn't happen for weekly or achivements, only events. still check though
				if (expired)
				{
					// Quest stays set, so Clear runs again each frame while the quest stays
					// expired, and SetQuest with the same object will not redraw it.
					Clear();
				}
				else
				{
					TextTime.gameObject.SetActive(true);
					TextTime.text = Mks.TimeSpanToOneUnit_Left(remaining, ShowSecondsRemaining).ToLower();
				}
			}
		}
		else
		{
			TextTime.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Incomplete quests idle, completed unclaimed ones shake and claimed ones show the open BP
	/// state; this runs every frame with the state worked out again each time.
	/// </summary>
	private void UpdateAnimation()
	{
		if (ui3D == null || Quest == null)
		{
			return;
		}
		string state = AnimIdle;
		if (Quest.IsCompleted)
		{
			state = Quest.IsClaimed ? AnimOpen1BP : AnimShake1;
		}
		ui3D.Play(state);
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (Quest != null)
		{
			long tNow = MkLogin.GetServerTNow();
			if (Quest.IsCompleted)
			{
				if (Quest.IsClaimed)
				{
					log.Debug("click on completed, claimed quest ", Quest);
				}
				else
				{
					// Gives the quest to the reward panel before switching mode, because that
					// panel's DoShow reads the stored quest.
					playController.PanelRewardQuest.SetQuest(Quest);
					playController.SetUIMode(GveUI_StartGame.PlayUIMode.RewardQuest);
				}
			}
			else if (Quest.IsExpired(tNow))
			{
				// this shouldn't be possible unless your clock is off and you misjudge when it's expired. server will reject attempts to start expired quests
				log.Warn("OnPointerClick Quest IsExpired ", Quest, " tNow ", tNow);
			}
			else
			{
				// incomplete quest - start game
				playController.PanelCreateGame.StartQuestInfo = Quest;
				// The quest panel opens, and shows the queue when this quest is the one already in
				// the server queue.
				playController.SetUIMode(GveUI_StartGame.PlayUIMode.StartQuest);
			}
		}
	}
}
