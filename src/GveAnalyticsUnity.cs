/*
 * Turns game analytics calls into Unity Analytics custom events. Each Log method builds a
 * dictionary that maps one name to a number. Some also add the current screen title. The
 * dictionary goes to DoCustomEvent, which drops it while the service is disabled or the user is a
 * tester, and otherwise queues the Analytics call onto the Unity main thread. Init also runs on
 * the main thread: it sets the user id before it signals completion. Heartbeat and screen logging
 * do nothing here.
 */
using System;
using System.Collections.Generic;
using Mk.Common;
using Mk.Common.Gve;
using Mk.Common.Gamecore;
using Mk.Common.Json;
using Mk.Common.Server;
using Mk.Common.Util;
using UnityEngine;
using UnityEngine.Analytics;


// Receive calls from GveAnalytics and adapt to Unity Analytics Plugin.
public class GveAnalyticsUnity : GveAnalytics.Service
{
	private const bool EnableEventPerScreen = false;

	private const string EventPrefixScreen = "Screen.";
	private const string EventPrefixAction = "Action.";
	private const string EventPrefixLabel = "Label.";

	// Log an error once, then throttle log warnings.
	private readonly MkAtomicBool isErrorReported = new MkAtomicBool(false);

	private static readonly MkLog log = new MkLog(typeof(GveAnalyticsUnity));

	public GveAnalyticsUnity() : base()
	{
	}

	/// <summary>
	/// SetUserId is queued with OnInitDone, so init completes only after the id is set on the main
	/// thread.
	/// </summary>
	protected override void DoInit(string userId)
	{
		GveGameController.QueueUnityMainThreadActionStatic(
			new MkLogin.MkUnityQueuedAction(() =>
		{
			Analytics.SetUserId(userId);
			OnInitDone();
		}));
	}

	public override void DoHeartbeat()
	{
	}

	public override void LogScreen(string title)
	{
	}

	/// <summary>
	/// The key "Screen" is written last, so it replaces any item key with the same text.
	/// </summary>
	private void AddScreenParameter(IDictionary<string, object> data)
	{
		var screen = CurrentScreenTitle;
		if (screen != null)
			data["Screen"] = screen;
	}

	// Call Analytics.CustomEvent on UI thread.
	private void DoCustomEvent(string customEventName, IDictionary<string, object> data)
	{
		// This check runs on the caller's thread when the event is logged, not when the queued
		// action later runs.
		if (!IsEnabled || IsTester)
			return;

		GveGameController.QueueUnityMainThreadActionStatic(
			new MkLogin.MkUnityQueuedAction(() =>
		{
			// A null dictionary (as from DoLogFunnel) selects the CustomEvent overload that takes
			// no parameters.
			var result = data != null ? Analytics.CustomEvent(customEventName, data)
				: Analytics.CustomEvent(customEventName);
			switch (result)
			{
			case AnalyticsResult.Ok:
				break;
			case AnalyticsResult.TooManyRequests:
				// GetAndSet returns the previous value, so only the first TooManyRequests takes
				// the Error branch.
				if (!isErrorReported.GetAndSet())
					log.Error("DoCustomEvent TooManyRequests ",
						customEventName, " ", MkUtil.Join(data, ", ", true));
				else
					log.Warn("DoCustomEvent TooManyRequests ",
						customEventName, " ", MkUtil.Join(data, ", ", true));
				break;
			default:
				log.Error("DoCustomEvent ", result, " ",
					customEventName, " ", MkUtil.Join(data, ", ", true));
				break;
			}
		}));
	}

	public override void LogEventCharacter(IEnumerable<MkCharacter> characters,
			string eventAction, long value)
	{
		var data = new Dictionary<string, object>();
		// Every character gets the same value, and characters that share a UnityName collapse into
		// one key. An empty sequence still sends an event with no entries.
		foreach (var character in characters)
		{
			data[character.UnityName] = value;
		}
		DoCustomEvent(EventPrefixAction + eventAction, data);
	}

	public override void LogEventQueue(MkDbGame gameInfo, string eventAction,
		long tElapsedMs)
	{
		var gameType = gameInfo.IsMatched ? "QueueAutoMatch" : "QueueInvite";
		// For example, "QueueJoined" on a matched game becomes the event name
		// "QueueAutoMatch.Joined".
		if (eventAction.StartsWith("Queue"))
			eventAction = eventAction.Substring("Queue".Length);
		var eventName = gameType + "." + eventAction;
		// Rounds to the nearest second: 1499 ms gives (1499+500)/1000 = 1, and 1500 ms gives 2.
		var seconds = (tElapsedMs + 500L) / 1000L;
		var data = new Dictionary<string, object>();
		var sb = new System.Text.StringBuilder();
		AppendGameInfo(sb, gameInfo);
		// The formatted game info becomes the key, and the rounded seconds become the value.
		data[sb.ToString()] = seconds;
		DoCustomEvent(eventName, data);
	}

	public override void LogEvent(string eventCategory, string eventAction,
		string eventLabel, long value)
	{
		if (MkUtil.IsNullOrEmpty(eventCategory) || MkUtil.IsNullOrEmpty(eventAction))
		{
			log.Error("LogEvent null/empty Category ", eventCategory,
				" or Action ", eventAction);
			return;
		}
		var data = new Dictionary<string, object>();
		// Only null drops the label. An empty label gives a trailing dot, so action "Tap" with
		// label "" becomes the key "Tap.".
		var name = eventLabel == null ? eventAction : eventAction + "." + eventLabel;
		data[name] = value;
		DoCustomEvent(eventCategory, data);
	}

	public override void LogCurrencyPurchase(MkProductIAP iapProduct, string iapTransactionId)
	{
		if (iapProduct == null || MkUtil.IsNullOrEmpty(iapTransactionId))
		{
			log.Error("LogCurrencyPurchase null/empty iapProduct ", iapProduct,
					" transactionId ", iapTransactionId);
			return;
		}
		// Unity doesn't take currency at this time.
		if (iapProduct.Silver > 0)
			log.Error("LogCurrencyPurchase silver ", iapProduct.ProductId);
		const string eventCategory = "Product.BuyGold";
		var data = new Dictionary<string, object>();
		data[iapProduct.Name] = iapProduct.Gold;
		AddScreenParameter(data);
		DoCustomEvent(eventCategory, data);
	}

	public override void LogEventProductPurchase(MkDbProduct product,
		MkDbProduct.Price price, bool payWithGold)
	{
		var which = payWithGold ? "BuyWithGold" : "BuyWithBP";
		var eventCategory = "Product." + which;
		var data = new Dictionary<string, object>();
		// The amount comes from whichever currency paid: Gold when payWithGold is set, otherwise
		// Silver.
		data[product.ProductId] = payWithGold ? price.Gold : price.Silver;
		AddScreenParameter(data);
		DoCustomEvent(eventCategory, data);
	}

	public override void DoLogFunnel(string funnelName, string stepName)
	{
		var actionName = funnelName + "." + stepName;
		DoCustomEvent(actionName, null);
	}
}
