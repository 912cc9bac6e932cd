/*
 * Runs a debug overlay with a log history panel and a network toggle. AddDebugCanvas reuses or
 * instantiates the canvas and, only when instantiating, stores the component in a static field
 * that ShowDebugLog reads. Start looks up the controls and wires the clicks. Update recolours the
 * log button from the log history levels and applies any pending forced show. The network toggle
 * pushes its state to one listener, which also gets the current state as soon as it is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mk.Common;
using Mk.Common.Gamecore;
using Mk.Common.Util;
using Mk.Common.Gve;
using UnityEngine;
using UnityEngine.UI;
using log = Mk.Common.MkLog;

public class GveDebug : MonoBehaviour
{
	// set to true to restore test network button that disconnects/reconnects
	private const bool EnableDbgNetworkButton = false;

	private static readonly log log = new log(typeof(GveDebug));

	public delegate void NetworkListener(bool isEnabled);

	private static GveDebug currentDebugInstance = null;

	private Button logButton;
	private Button logLevelButtonToggle;
	private Image logButtonImage;
	private Button networkButton;
	private Image networkButtonImage;

	private GameObject logTextPanel;
	private ScrollRect logScrollRect;
	private Text logText;
	private Sprite LogButtonSpriteGreen;
	private Sprite LogButtonSpriteYellow;
	private Sprite LogButtonSpriteRed;

	private MkLog.Level logFilter = (MkLog.Level)31;
	private MkLog.Level buttonLogLevelDisplayed;
	private bool logIsVisible;
	private bool networkEnabled;
	private NetworkListener networkListener;

	private readonly MkAtomicBool forcedShowLogPending = new MkAtomicBool();



	public static GveDebug AddDebugCanvas()
	{
		try
		{
			var go = GameObject.Find("CanvasDebug");
			if (go == null)
			{
				go = GveGameController.GetUIInstance("Canvas/CanvasDebug");
				go.name = "CanvasDebug";
                // The static instance is assigned only here, so when the canvas already exists
                // ShowDebugLog keeps using whatever was stored before, possibly nothing.
                currentDebugInstance = go.AddComponent<GveDebug>();
                log.Info("AddDebugCanvas loaded resource ", go);
			}
			else
			{
				log.Info("AddDebugCanvas using pre-existing ", go);
			}
			return go.GetComponent<GveDebug>();
		}
		catch (Exception x)
		{
			log.Error("AddDebugCanvas threw ", x);
			return null;
		}
	}

	public static void ShowDebugLog() {
		// ReferenceEquals bypasses UnityEngine.Object's overloaded equality, so this checks only
		// that the field was ever assigned, not that the object still exists.
		if (!ReferenceEquals(currentDebugInstance, null)) {
			currentDebugInstance.forceShowLog();
		}
	}

	public void SetNetworkListener(NetworkListener newListener)
	{
		networkListener = newListener;
		if (newListener != null)
		{
			newListener(networkEnabled);
		}
	}

	#region Unity Lifecycle...

	private void Start()
	{
		try
		{
            logButton = GveUtil.FindComponent<Button>(this, "DbgLogButton");
            logButtonImage = GveUtil.FindComponent<Image>(logButton, "DbgLogButton");
			logLevelButtonToggle = GveUtil.FindComponent<Button>(this, "DbgLogLevelToggle");
			networkButton = GveUtil.FindComponent<Button>(this, "DbgNetworkButton");
			networkButtonImage = GveUtil.FindComponent<Image>(networkButton, "DbgNetworkButton");
            networkButton.gameObject.SetActive(EnableDbgNetworkButton);
            logText = GveUtil.FindComponent<Text>(this, "DbgLogText");
			logTextPanel = GveUtil.FindGameObject(gameObject, "DbgLogTextPanel");
			logScrollRect = GveUtil.FindComponent<ScrollRect>(logTextPanel, "DbgLogTextScroll");

			LogButtonSpriteGreen = GveGame.GetIconImage("Log/LogButtonGreen");
			LogButtonSpriteYellow = GveGame.GetIconImage("Log/LogButtonYellow");
			LogButtonSpriteRed = GveGame.GetIconImage("Log/LogButtonRed");

			logButton.onClick.AddListener(() =>
				{
					onClickLogButton();
				});

            logLevelButtonToggle.onClick.AddListener(() =>
				{
					onClickLogLevelToggle();
				});

            networkButton.onClick.AddListener(() =>
				{
					onClickNetworkButton();
				});

            logTextPanel.SetActive(false);
			logIsVisible = false;

			// the text button in the debug canvas sets the network state to enabled.
            networkEnabled = false;
            // networkEnabled is false just before this call, so the toggle flips it to true,
            // paints the button green and notifies any listener already set.
            onClickNetworkButton();
		}
		catch (Exception x)
		{
			log.Error("Awake threw ", x);
			// Clearing logButton marks setup as failed; Update checks it first and then does
			// nothing on every later frame.
			logButton = null;
		}
	}

	private void Update()
	{
		if (logButton == null)
		{
			return;
		}

		// While either flag is set, the panel is closed and both buttons are hidden each frame.
		// The early return also leaves a pending forced show waiting until the flags clear.
		var hideDebugUI = MkGame.DbgSlowMo || MkGame.DbgHideDebugInfo;

		if (hideDebugUI)
		{
			logIsVisible = false;
			UpdateLogDisplay();
			logButton.gameObject.SetActive(false);
			networkButton.gameObject.SetActive(false);
			return;
		}
		else
		{
			logButton.gameObject.SetActive(true);
            networkButton.gameObject.SetActive(EnableDbgNetworkButton);
        }

		var candidate = MkLog.LogHistoryLevels;
		// The sprite is replaced only when the level set changes; an ERROR bit wins over WARN, and
		// neither gives green.
		if (buttonLogLevelDisplayed != candidate)
		{
			buttonLogLevelDisplayed = candidate;

			if ((candidate & Mk.Common.MkLog.Level.ERROR) != 0)
			{
				this.logButtonImage.overrideSprite = LogButtonSpriteRed;
			}
			else if ((candidate & Mk.Common.MkLog.Level.WARN) != 0)
			{
				this.logButtonImage.overrideSprite = LogButtonSpriteYellow;
			}
			else
			{
				this.logButtonImage.overrideSprite = LogButtonSpriteGreen;
			}
		}

		// GetAndSet reads and clears the request in one call, so several ShowDebugLog calls before
		// this frame open the log only once.
		if (forcedShowLogPending.GetAndSet(false))
		{
			logIsVisible = true;
			UpdateLogDisplay();
		}
	}

	private void forceShowLog()
	{
		if (!logIsVisible)
		{
			// Ignore if dev clicked button
			forcedShowLogPending.Set();
		}
	}

	#endregion Unity Lifecycle...

	#region Events...

	private void onClickLogButton()
	{
		logIsVisible = !logIsVisible;
		UpdateLogDisplay();
	}

	private void onClickLogLevelToggle()
	{
		// Switches between the starting filter value and ERROR only; the toggle's sprite is green
		// for the starting value and red for ERROR.
		logFilter = logFilter == (MkLog.Level)31 ? MkLog.Level.ERROR : (MkLog.Level)31;
		this.logLevelButtonToggle.GetComponent<Image>().overrideSprite =
			logFilter == (MkLog.Level)31 ? LogButtonSpriteGreen : LogButtonSpriteRed;
		UpdateLogDisplay();
	}

	private void onClickNetworkButton()
	{
		networkEnabled = !networkEnabled;
		networkButtonImage.color = networkEnabled ? Color.green : Color.red;

		// update the connection watcher to do what the button says
		var listener = networkListener;
		if (listener != null)
		{
			listener(networkEnabled);
		}
	}

	private void UpdateLogDisplay()
	{
		if (logIsVisible)
		{
			int maxTextLength = 16249;

			string suppressedText;
			string historyText = MkLog.GetLogHistory(logFilter, out suppressedText);

			StringBuilder mergedText = new StringBuilder(maxTextLength);
			// Suppressed text goes first, cut to leave room for the 4-character ellipsis; the
			// history then fills what remains from its end. Example: 100 suppressed characters use
			// 104, leaving 16145, so a 20000-character history starts at offset 3855.
			if (suppressedText.Length > 0)
			{
				const string ellipsis = "...\n";
				int maxSuppressedLength = maxTextLength - ellipsis.Length;
				if (suppressedText.Length <= maxSuppressedLength)
				{
					mergedText.Append(suppressedText);
				}
				else
				{
					mergedText.Append(suppressedText, 0, maxSuppressedLength);
				}
				mergedText.Append(ellipsis);
			}

			var roomLeft = maxTextLength - mergedText.Length;
			if (roomLeft >= historyText.Length)
			{
				mergedText.Append(historyText);
			}
			else if (roomLeft > 0)
			{
				var suppressedCharOffset = historyText.Length - roomLeft;
				mergedText.Append(historyText, suppressedCharOffset, roomLeft);
			}

			logText.text = mergedText.ToString();
			// The coroutine waits one frame so the new text is laid out before the scroll position
			// is set.
			StartCoroutine(ResetToTop());
		}
		logTextPanel.SetActive(logIsVisible);
	}

	private IEnumerator ResetToTop()
	{
		yield return null;
		// A normalized position of 0 is the left edge and, on ScrollRect's vertical axis, the
		// bottom, so the view ends at the bottom of the text.
		logScrollRect.horizontalNormalizedPosition = 0;
		logScrollRect.verticalNormalizedPosition = 0;
	}

	#endregion Events...
}
