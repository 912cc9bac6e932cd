/*
 * Reports game analytics as named events with string parameter dictionaries, running every call to
 * the analytics library on the Unity main thread. DoInit queues the startup: it sets the user id,
 * app version and debug logging, starts the session with test or production keys, then calls
 * OnInitDone. LogEvent, LogCurrencyPurchase, LogEventCharacter and DoLogFunnel each build an event
 * name and an optional dictionary and pass them to DoEvent. DoEvent drops them while IsEnabled is
 * false and otherwise queues the library call. LogScreen and DoHeartbeat do nothing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Mk.Common;
using static Mk.Common.Gve.GveAnalytics;

using Mk.Common.Gamecore;
using Mk.Common.Server;

public class GveAnalyticsFlurry : Service {
    private static readonly MkLog log = new MkLog(typeof(GveAnalyticsFlurry));

    // Set false when tracking API key rotation
    const bool ForceTestKey = false;
    const string ApiKeyiOS = "YOUR_FLURRY_IOS_API_KEY";
    const string ApiKeyiOSTest = "YOUR_FLURRY_IOS_TEST_API_KEY";
    const string ApiKeyAndroid = "YOUR_FLURRY_ANDROID_API_KEY";
    const string ApiKeyAndroidTest = "YOUR_FLURRY_ANDROID_TEST_API_KEY";

    // Enable flurry crash reports
    const bool SendCrashReports = true;

    const bool EnableEventPerScreen = false;

    // An event/dictionary key per screen causes performance problems in large session, screen transitions
    const string EventPrefixScreen = "Screen.";
    const string EventPrefixAction = "Action.";

    /// <summary>
    /// Parameter keys for the revenue and currency entries of purchase events.
    /// </summary>
    const string FlurryPropertyRevenue = "revenue";
    const string FlurryPropertyCurrency = "currency";

    const string FlurryPropertyValue = "value";
	
    /// <summary>
    /// OnInitDone is called inside the queued action, so initialization counts as finished only
    /// after the main thread has run it.
    /// </summary>
    protected override void DoInit(string userId) {
        // Flurry Analytics needs to run on UnityMainThread; it crashes if we call startSession() from other thread
        GveGameController.QueueUnityMainThreadActionStatic(delegate () {
			KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetUserId(userId);
			KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetAppVersion(Application.version);
			KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.SetDebugLogEnabled(false);

            // Test keys are used for testers, or for everyone when ForceTestKey is set.
            bool useTestKeys = IsTester || ForceTestKey;
            log.Debug("Init Flurry useTestKeys ", useTestKeys);

            KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.StartSession((useTestKeys ? ApiKeyiOSTest : ApiKeyiOS), (useTestKeys ? ApiKeyAndroidTest : ApiKeyAndroid), SendCrashReports);
			OnInitDone();
			return;
		});
    }

	public override void DoHeartbeat() {
		// flurry logging is async
	}

    public override void LogScreen(string title) {
    }
    /// <summary>
    /// IsEnabled is checked when DoEvent is called, not when the queued action runs. Null data
    /// sends a plain event, and anything else sends the event with parameters.
    /// </summary>
    private void DoEvent(string eventName, Dictionary<string, string> data) {
        if (!IsEnabled) {
            return;
        }

        // The analtyics library expects to be running in Unity main thread
        GveGameController.QueueUnityMainThreadActionStatic(delegate () {
			if (data != null) {
				KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.LogEventWithParameters(eventName, data);
			} else {
				KHD.SingletonCrossSceneAutoCreate<KHD.FlurryAnalytics>.Instance.LogEvent(eventName);
			}
			return;
		});
    }

    /// <summary>
    /// Example: category "Battle", action "Win", label "Boss" and value 3 send event "Battle" with
    /// {"Win.Boss": "3"}; a null label gives the key "Win". A null or empty category or action is
    /// logged as an error and dropped.
    /// </summary>
    public override void LogEvent(string eventCategory, string eventAction, string eventLabel, long value) {
		if (MkUtil.IsNullOrEmpty(eventCategory) || MkUtil.IsNullOrEmpty(eventAction)) {
			log.Error("LogEvent null/empty Category ", eventCategory, " or Action ", eventAction);
			return;
		}

        Dictionary<string, string> data = new Dictionary<string, string>();
        string parameterKey = (eventLabel == null) ? eventAction : eventAction + "." + eventLabel;
        data[parameterKey] = value.ToString();

        DoEvent(eventCategory, data);
    }

    /// <summary>
    /// Adds the "Screen" entry only when a current screen title is known.
    /// </summary>
    private void AddScreenParameter(IDictionary<string, string>data) {
        string currentScreen = CurrentScreenTitle;
        if (currentScreen != null) {
            data["Screen"] = currentScreen;
        }
    }

    /// <summary>
    /// A null product or an empty transaction id is logged and nothing is sent. A product with
    /// silver is logged as an error, but the purchase is still reported.
    /// </summary>
    public override void LogCurrencyPurchase(MkProductIAP iapProduct, string iapTransactionId) {
        if (iapProduct == null || MkUtil.IsNullOrEmpty(iapTransactionId)) {
            log.Error("LogCurrencyPurchase null/empty iapProduct ", iapProduct, " transactionId ", iapTransactionId);
            return;
        }

        if (iapProduct.Silver > 0) {
            log.Error("LogCurrencyPurchase silver ", iapProduct.ProductId);
        }

        // Additionally log the purchase value in event data
        string eventAction = "Product.BuyGold";
        Dictionary<string, string> data = new Dictionary<string, string>();

        // The product name is the key, and the gold amount is its value.
        data[iapProduct.Name] = iapProduct.Gold.ToString();
        // The localized price and ISO currency are used only when both are present. Otherwise the
        // nominal price goes in as revenue with no currency entry.
        if (!MkUtil.IsNullOrEmpty(iapProduct.LocalizedPrice) && !MkUtil.IsNullOrEmpty(iapProduct.ISOCurrencyCode)) {
            data[FlurryPropertyRevenue] = iapProduct.LocalizedPrice.ToString();
            data[FlurryPropertyCurrency] = iapProduct.ISOCurrencyCode;
        } else {
            // Fake revenue, but still need to log it.
            data[FlurryPropertyRevenue] = iapProduct.NominalPrice.ToString();
        }
        AddScreenParameter(data);

        DoEvent(eventAction, data);
    }

    /// <summary>
    /// Every character gets the same value, keyed by its UnityName, so characters with equal names
    /// overwrite one another. The event name is prefixed with "Action.".
    /// </summary>
    public override void LogEventCharacter(IEnumerable<MkCharacter> characters, string eventAction, long value) {
        Dictionary<string, string> data = new Dictionary<string, string>();
		foreach (MkCharacter chr in characters) {
			data[chr.UnityName] = value.ToString();
		}
        DoEvent(EventPrefixAction + eventAction, data);
    }

	/// <summary>
	/// Funnel "Tutorial" with step "Start" sends the event "Tutorial.Start" with no parameters.
	/// </summary>
	public override void DoLogFunnel(string funnelName, string stepName) {
		string eventAction = funnelName + "." + stepName;
        DoEvent(eventAction, null);
	}
}
