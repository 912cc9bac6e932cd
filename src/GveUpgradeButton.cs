using UnityEngine;
using UnityEngine.EventSystems;

public class GveUpgradeButton : MonoBehaviour, IPointerClickHandler {
	public void OnPointerClick (PointerEventData eventData) 
	{
		// The market scheme is handled by the store app on Android. Other platforms get the web
		// address.
		if(Application.platform == RuntimePlatform.Android) {
			// Open the store app directly on Android.
			Application.OpenURL (URLAndroidWarlordStrike2);
		// Otherwise open the store web page.
		} else {
			Application.OpenURL (URLGooglePlayStoreHTTPWarlordStrike2);
		}
	}

	private const string URLGooglePlayStoreHTTPWarlordStrike2 = "https://play.google.com/store/apps/details?id=com.warlordstrike.warlordstrike2";

	private const string URLAndroidWarlordStrike2 = "market://details?id=com.warlordstrike.warlordstrike2";
}
