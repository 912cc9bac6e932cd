/*
 * Runs the end-of-match screens: a first screen with the victory or defeat banner, and a second
 * screen that breaks the award into bars and details. Show fills both screens and starts a delayed
 * thread that reveals the panel and plays a sound on the main thread. At the same time it asks the
 * server to advance the match state to a pending award. The OK reply stores serverGame, fills
 * screen 2 and enables the first Continue button. From screen 1, Continue either closes or moves
 * to screen 2. There, Continue sends the final match state and calls OnComplete on success, and
 * the boost dialog repeats the pending request. Each server reply is queued onto the Unity main
 * thread before it touches the UI.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading;
using Mk.Common;
using Mk.Common.Json;
using Mk.Common.Gve;
using Mk.Common.Server;
using UnityEngine;
using UnityEngine.UI;

/// Game victory/defeat/leave/abort UI.
public class GveUI_VictoryDefeat:MonoBehaviour {
	private static readonly MkLog log = new MkLog(typeof(GveUI_VictoryDefeat));

	private static readonly Color ColorGold = new Color(1, 0.8627451f, 0.0588235296f, 1f);

	/// Adds "Add" button to 1st stage on client, and add boost UI on 2nd stage.
	private const bool EnableAddBoostUI = true;

	#region scaffolding/dummy test settings
	private const bool DbgFakeBoost=false;
	private const bool DbgFakeMaxed=false;
	private const bool DbgFakeTooShort=false;
	#endregion

	/// First stage.
	private GameObject panelScreen1;

	private Text textVictoryDefeat1;
	private Outline textOutline1;
	private GameObject imageVictory;
	private GameObject imageDefeat;
	private GveUI_TextButton buttonContinue1;
	private GameObject imageWaitCursor;

	/// Second stage.
	private GameObject panelScreen2;

	private Text textVictoryDefeat2;
	private Outline textOutline2;
	private Text textSummary;
	private Text textDetails;
	private GveUI_TextButton buttonAddBoost;
	private GveUI_TextButton buttonContinue2;
	private ReadOnlyCollection<BarSection> barSections;

	private Action OnComplete;

	private GveGame clientGame;
	private bool victory;

	/// Might be empty.
	private List<MkUserProfile> opponentProfiles;

	/// Updated when server writes its results.
	private MkDbGame serverGame;

	private List<MkDbProduct> boostProducts = new List<MkDbProduct>();

	/// <summary>
	/// Attaches the component to the panel and wires up its children. The panel stays hidden until
	/// Show's delay has passed.
	/// </summary>
	public static GveUI_VictoryDefeat Init(GameObject panel, Action OnComplete) {
		var self = panel.AddComponent<GveUI_VictoryDefeat>();
		self.Init(OnComplete);
		return self;
	}

	private void Init(Action OnComplete) {
		this.OnComplete=OnComplete;

		panelScreen1 = GveUtil.FindChild(gameObject, "PanelScreen1");
		panelScreen2 = GveUtil.FindChild(gameObject, "PanelScreen2");

		// Screen 1
		textVictoryDefeat1=( GveUtil.FindChild(panelScreen1, "TextVictoryDefeat").GetComponent<Text>());
		// The outline may be absent, so Show checks it for null before setting its color.
		textOutline1 = textVictoryDefeat1.gameObject.GetComponent<Outline>();
		imageVictory = GveUtil.FindChild(panelScreen1, "ImageVictory");
		imageDefeat = GveUtil.FindChild(panelScreen1, "ImageDefeat");
		// Continue on screen 1 leads to OnScreen1Continue. Show disables it until the server
		// replies OK.
		buttonContinue1 = GveUI_TextButton.InitInstance(GveUtil.FindChild(panelScreen1, "TextButtonContinue"), OnScreen1Continue, null);
		imageWaitCursor = GveUtil.FindGameObject(gameObject, "ImageWaitCursor");
		imageWaitCursor.AddComponent<GveUI_Login.SpinWaitCursor>();

		// Screen 2
		textVictoryDefeat2=(GveUtil.FindChild(panelScreen2, "TextVictoryDefeat").GetComponent<Text>());
		textOutline2 = textVictoryDefeat2.gameObject.GetComponent<Outline>();
		textSummary = GveUtil.FindComponent<Text>(panelScreen2, "TextSummary");
		textDetails = GveUtil.FindComponent<Text>(panelScreen2, "TextDetails");

		buttonAddBoost = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(panelScreen2, "TextButtonAddBoost"), OnAddBoost, null);
		buttonContinue2 = GveUI_TextButton.InitInstance(GveUtil.FindGameObject(panelScreen2, "TextButtonContinue"), OnScreen2Continue, null);

		var sections = new List<BarSection>();
		var panelLayout = GveUtil.FindGameObject(panelScreen2, "PanelBarLayout");
		// The width a section gets when its value equals max. For example, SetValue(50, 200) gives
		// a preferred width of 250.
		float barWidth= 1000;
		// Creates one section per direct child, in hierarchy order. UpdateScreen2 reads indices 0
		// to 2, so at least three children are needed. A child that lacks an Image or
		// LayoutElement makes this constructor throw.
		foreach( Transform child in panelLayout.transform )
			sections.Add( new BarSection(child.gameObject, barWidth) );
		barSections = sections.AsReadOnly();

		gameObject.SetActive(false);
	}

	public void Show(GveGame clientGame, bool victory, bool networkDefault, List<MkUserProfile> opponentProfiles, int showDelayMs) {
		log.Debug("Show v "+victory+" nD "+networkDefault);
		this.clientGame=clientGame;
		this.victory=victory;
		this.opponentProfiles=opponentProfiles;

		var textStr = (victory ? Mks.VICTORY : Mks.DEFEAT).V;
		var textColor = victory ? ColorGold : Color.red;
		var backColor = victory ? new Color(1, 220.0f/255, 60.0f/255, 1) : new Color(249.0f / 255, 123.0f / 255, 7.0f / 255, 1);

		textVictoryDefeat1.text = textStr;
		textVictoryDefeat1.color = textColor;
		if( textOutline1!=null )
			textOutline1.effectColor = backColor;
		imageVictory.SetActive(victory);
		imageDefeat.SetActive(!victory);
		imageWaitCursor.SetActive(true);

		// Stays disabled until OnServerSetVictoryDefeat receives OK. This way screen 2 is never
		// opened before serverGame is set.
		buttonContinue1.IsEnabled = false;

		textVictoryDefeat2.text = textStr;
		textVictoryDefeat2.color = textColor;
		if( textOutline2!=null )
			textOutline2.effectColor = backColor;
		// Resets the pressed and enabled state that OnScreen2Continue or OnClose may have left
		// from an earlier Show.
		buttonContinue2.IsEnabled = true;
		buttonContinue2.IsStickyPressed = false;

		panelScreen1.SetActive(true);
		panelScreen2.SetActive(false);

		// Sleeps on a worker thread so the main thread keeps running. The activation and sound are
		// queued because Unity objects are touched only on the main thread. The server request
		// below is not held back by this delay.
		new Thread( () => {
			Thread.Sleep(showDelayMs); // Let the victory/defeat report cards animation happen.
			GveGameController.QueueUnityMainThreadActionStatic( () => {
				gameObject.SetActive(true);
				GveGameController.SoundPlayGeneral( victory ? "Victory" : "Defeat", 0 );
			});
		}).Start();

		// Victory, or any loss that is not a network default, is reported to the server. A loss by
		// network default takes the local zero-award path instead.
		if( victory || ! networkDefault ) {
			// v victory or t/o lose network default: advance match state on server and write results.
			// t/o win network defaults are not sent to the server (checked above)
			//  except we don't check for tutorial because of a problem with scaffolding; we want to be able to test tutorial wins.
			var productsCheck = MkStore.GetProductSnapshot(); // Figure if they can add more.
			// Refreshes the store first when the snapshot is invalid, so that boost products can
			// be listed. The match state advances whether or not the refresh succeeds.
			if( productsCheck.IsInvalid() ) {
				MkStore.UpdateStoreProducts(true, (status) => {
					// Can be OK or simply Offline.
					if( status != MkServerStatus.OK )
						log.Error("Show UpdateStoreProducts failed for invalid product snapshot "+productsCheck);
					AdvanceSelfMatchStateToVictoryDefeat();
				});
			} else {
				AdvanceSelfMatchStateToVictoryDefeat();
			}
		} else {
			log.Error("TODO Show zero award; how was this called??");
			// t/o lose network default: no work, just show and re-print info from snapshot.
			log.Debug("Show zeroAward");
			// Sets the match state to AwardNoneComplete with zero awards, then passes the game
			// through the normal OK handler. OnScreen1Continue will therefore close without
			// showing screen 2.
			MkDbGame zeroAward = clientGame.GameInfo;
			zeroAward.SelfMatchState = MkMatchState.AwardNoneComplete; //wasn't advanced but we don't care since we're not asking server for success.
			MkPlayerSlot mySlot = zeroAward.Slots[ clientGame.MyClientNumber ];
			mySlot.AwardBase = 0;
			mySlot.AwardFirstWin = 0;
			OnServerSetVictoryDefeat( MkServerStatus.OK, zeroAward );
		}
	}

	/// <summary>
	/// Rebuilds boostProducts from the current snapshot each time, keeping only visible items of
	/// the Boost type, then requests AwardPending for a victory or AwardNoneCompletePending for a
	/// defeat. It runs again after the boost dialog closes, so the award can reflect a new boost.
	/// </summary>
	private void AdvanceSelfMatchStateToVictoryDefeat() {
		var products = MkStore.GetProductSnapshot();
		if( products != null && ! products.IsInvalid() ) {
			boostProducts = products.Data.Where( x => x.ItemType == MkDbProduct.MkDbItemType.Boost && ! x.IsHidden() ).ToList();
		} else {
			boostProducts = new List<MkDbProduct>();
		}

		MkServerGames.AdvanceSelfMatchState(clientGame.GameInfo, victory ? MkMatchState.AwardPending : MkMatchState.AwardNoneCompletePending,
			(MkServerStatus status, MkDbGame result) => {
				GveGameController.QueueUnityMainThreadActionStatic(() =>
					OnServerSetVictoryDefeat(status, result)
				);
			}
		);
	}

	/// <summary>
	/// On OK, stores the server's game, renders screen 2 and unlocks Continue. On any other status,
	/// it hides the whole panel without calling OnComplete.
	/// </summary>
	private void OnServerSetVictoryDefeat(MkServerStatus status, MkDbGame result) {
		if( MkServerStatus.OK == status ) {
			serverGame=result;
			MkServerGames.GameService.Service.AddLocalGameToRecentlyPlayed(result); // Game is no longer in server now list.
			UpdateScreen2();
			imageWaitCursor.SetActive(false);
			buttonContinue1.IsEnabled = true;
		} else {
			log.Error("xxx OnServerVictoryDefeat TODO recover from status "+status);
			gameObject.SetActive(false);
			// Let client go to another game.
		}
	}

	private void OnScreen1Continue() {
		// Condition tutorial and zero award networks timeout default.
		if( clientGame.GameInfo.IsTutorial || serverGame.SelfMatchState == MkMatchState.AwardNoneComplete ) {
			OnClose();
		} else {
			panelScreen1.SetActive(false);
			panelScreen2.SetActive(true);
		}
	}

	#region screen 2
		
	private void UpdateScreen2() {
		var slot = serverGame.Slots[clientGame.MyClientNumber];

		if( slot.AwardTotalEarned > 0 ) {
			textSummary.text = Mks.AwardSummary.Format(slot.AwardTotalEarned, slot.AwardTotalBoost);
		} else {
			textSummary.text = Mks.AwardSummaryZero.V;
		}

		// With AwardBase 40 and AwardTotalEarned 100, max is 140, so bar 0 gets 1000*40/140, about
		// 286 units wide.
		int max = slot.AwardTotalEarned + slot.AwardBase; // FirstWin isn't included in the bar layout because it's in addition.
		barSections[0].SetValue(slot.AwardBase, max);
		barSections[1].SetValue(slot.AwardFirstWin, max);
		barSections[2].SetValue(slot.AwardBase, max);

		// Replaces the third section's text with the no-boost message in italics and hides its bar
		// image.
		if( ! slot.AwardIsBoosted )
			barSections[2].ShowEmpty( Mks.NoBoost.V );

		UpdateScreen2Details();

		// The Add button appears only when no boost is active and at least one boost product is on
		// sale.
		buttonAddBoost.gameObject.SetActive( ! slot.AwardIsBoosted && boostProducts.Count > 0 );
		buttonAddBoost.IsEnabled = true;
	}

	private void UpdateScreen2Details() {
		var slot = serverGame.Slots[clientGame.MyClientNumber];

		var sb = new StringBuilder();

		// Only the first opponent is used in the text.
		if( opponentProfiles.Count > 1 ) {
			log.Error("UpdateScreen2Details TODO >1 opponentProfiles");
		}
		var opponentProfile = opponentProfiles.Count > 0 ? opponentProfiles[0] : null;

		string gameType;
		// The opponent's name is shown only for invited or matched games where that opponent has a
		// profile set. Otherwise a generic game-type label is used.
		if( (serverGame.IsInvitedGame || serverGame.IsMatched )
			&& opponentProfile != null && opponentProfile.IsProfileSet )
		{
			gameType = (serverGame.IsInvitedGame ? Mks.GameTypeInviteVs : Mks.GameTypeMatchedVs).Format(opponentProfile.Name);
		} else {
			gameType = (serverGame.IsInvitedGame ? Mks.GameTypeInvite : (serverGame.IsMatched ? Mks.GameTypeMatched : Mks.GameTypeAI)).V;
		}
		sb.Append( gameType );

		// No earnings on a matched game is shown as a match that was too short. No earnings on any
		// other game is shown as the award being maxed.
		if( slot.AwardTotalEarned > 0 ) {
			sb.Append("\n"+Mks.AwardDetailsBase.Format(slot.AwardBase));
		} else if( serverGame.IsMatched ) {
			sb.Append("\n"+Mks.AwardDetailsTooShort.V);
		} else {
			sb.Append("\n"+Mks.AwardDetailsMaxed.V);
		}

		if( slot.AwardFirstWin > 0 ) {
			sb.Append("\n"+Mks.AwardDetailsFirstWin.Format(slot.AwardFirstWin));
		}

		if( slot.AwardIsBoosted ) {
			// The remaining time is the expiry minus the server's current time. It is refreshed
			// every frame through Update.
			long tRemaining = slot.AwardTBoostExpires - MkLogin.GetServerTNow();
			sb.Append("\n"+Mks.AwardDetailsBoost.Format(slot.AwardTotalBoost));
			sb.Append("\n"+Mks.BoostActiveRemaining.Format( Mks.TimeSpanToDHMS(tRemaining, false) ));
		} else {
			sb.Append("\n"+Mks.BoostIsNotActive.V);
		}

		if( slot.AwardFirstWin == 0 ) {
			// Not firstwin this match.
			long tFirstWin = slot.AwardTFirstWinReady - MkLogin.GetServerTNow();
			// A timestamp of 0, or one already passed, means the first-win bonus is ready.
			// Otherwise a countdown to it is shown.
			if( slot.AwardTFirstWinReady==0 || tFirstWin<=0 ) {
				sb.Append("\n"+Mks.AwardDetailsFirstWinReady.V);
			} else {
				sb.Append("\n"+Mks.AwardDetailsFirstWinAvailable.Format( Mks.TimeSpanToDHMS(tFirstWin, true) ));
			}
		}

		textDetails.text = sb.ToString();
	}

	void Update() {
		// Rebuilds the details each frame while screen 2 is showing, so the countdowns keep
		// ticking. The null check covers frames before the first OK reply.
		if( panelScreen2.activeSelf && serverGame != null ) {
			UpdateScreen2Details(); // Since we're counting minutes/seconds to unlock.
		}
	}

	/// Requested dialog to acquire Boost product, then Win Boost server API call.
	private void OnAddBoost() {
		// The close callback runs whatever the dialog's result is.
		GveUI_DialogProducts.Create( new GveUI_Dialog.Context(gameObject), boostProducts, Mks.ProductSummaryBoosts.V, OnAddBoostDialogClosed);
	}

	private void OnAddBoostDialogClosed(bool isOk) {
		// Shows the spinner and disables Continue on screen 1 until the repeated pending request
		// replies. The OK reply then re-renders screen 2 with any new boost.
		imageWaitCursor.SetActive(true);
		buttonContinue1.IsEnabled = false; // Hide it below if we somehow lost victory and are just showing screen 1.
		AdvanceSelfMatchStateToVictoryDefeat();
	}

	private void OnScreen2Continue() {
		// Keeps Continue visibly pressed and blocks Add Boost while the final state is in flight.
		buttonContinue2.IsStickyPressed = true;
		buttonAddBoost.IsEnabled = false;
		// The final state is AwardComplete for a victory and AwardNoneComplete for a defeat, sent
		// against the game that the server returned.
		MkServerGames.AdvanceSelfMatchState(serverGame, victory ? MkMatchState.AwardComplete : MkMatchState.AwardNoneComplete,
			(MkServerStatus status, MkDbGame result) => {
				GveGameController.QueueUnityMainThreadActionStatic(() =>
					OnServerAward(status, result)
				);
			}
		);
	}

	private void OnServerAward(MkServerStatus status, MkDbGame result) {
		// Releases the pressed state in both cases. On failure, both buttons are re-enabled so the
		// player can retry.
		buttonContinue2.IsStickyPressed = false;
		if( MkServerStatus.OK == status ) {
			log.Info("OnServerAward success "+result);
			OnClose();
		} else {
			log.Error("xxx OnServerAward TODO recovery for status "+status);
			buttonContinue2.IsEnabled = true;
			buttonAddBoost.IsEnabled = true;
		}
	}

	private void OnClose() {
		// Disabled before OnComplete so that a late click cannot call OnComplete a second time.
		buttonContinue2.IsEnabled = false; // Prevent spurious clicks when GameController.Destroy happens.
		OnComplete();
	}

	#endregion screen 2

	/// Maintains a single bar section's layout and current value/text and color.
	private class BarSection {
		private readonly GameObject panel;
		private readonly float barWidth;
		private readonly Image barImage;
		private readonly Text text;
		private readonly LayoutElement layout;

		/// <summary>
		/// The panel must carry an Image and a LayoutElement, and its label comes from a child
		/// named "Text".
		/// </summary>
		public BarSection(GameObject panel, float barWidth) {
			this.panel=panel;
			this.barWidth=barWidth;
			barImage=panel.GetComponent<Image>();
			layout=panel.GetComponent<LayoutElement>();
			if( barImage == null || layout == null )
				throw new ArgumentException("BarSection no Image/LayoutElement on ", panel.gameObject.name);
			text=GveUtil.FindComponent<Text>(panel, "Text");
		}

		public void SetValue(int n, int max) {
			// A zero value hides the whole section. Otherwise the bar image is turned back on,
			// because ShowEmpty may have disabled it, and the width is set in proportion to max; a
			// max of 0 gives a width of 0.
			if( n == 0 ) {
				panel.SetActive(false);
			} else {
				barImage.enabled=true;
				text.text = Mks.PlusN.Format(n);
				text.fontStyle = FontStyle.Bold;
				float width = max > 0 ? barWidth*n/max : 0;
				layout.preferredWidth = width;
				panel.SetActive(true);
			}
		}

		public void ShowEmpty(string s) {
			// Leaves the section's width and active state unchanged and replaces only its image
			// and text.
			barImage.enabled = false;
			text.text = s;
			text.fontStyle = FontStyle.Italic;
		}
	}

}
