// Stand-in for the MoPub Unity SDK (ads): a request asks the ad server through WWW and raises the loaded event, or the failed
// event when the server cannot be reached (offline); shows raise shown/reward/closed, banners are logged.
using System;
using System.Collections;
using UnityEngine;

public enum MoPubAdPosition { TopCenter }

public static class MoPubManager
{
	public class RewardedVideoData
	{
		public string adUnitId;
		public string currencyType = "";
		public float amount;

		public override string ToString() { return adUnitId + " " + amount + " " + currencyType; }
	}

	public static Action onAdClickedEvent, onAdCollapsedEvent, onAdExpandedEvent, onAdFailedEvent;
	public static Action<float> onAdLoadedEvent;
	public static Action onInterstitialClickedEvent, onInterstitialDismissedEvent, onInterstitialExpiredEvent,
		onInterstitialFailedEvent, onInterstitialLoadedEvent, onInterstitialShownEvent;
	public static Action<string> onRewardedVideoClosedEvent, onRewardedVideoExpiredEvent, onRewardedVideoFailedEvent,
		onRewardedVideoFailedToPlayEvent, onRewardedVideoLeavingApplicationEvent, onRewardedVideoLoadedEvent, onRewardedVideoShownEvent;
	public static Action<RewardedVideoData> onRewardedVideoReceivedRewardEvent;
}

// The object the native side's answers reach, as the plugin's MoPubManager; it runs the requests.
class MoPubReceiver : MonoBehaviour
{
}

public static class MoPub
{
	static MoPubReceiver s_Receiver;

	// A GET on the SDK's ad host, through WWW and so the machine's proxy; the answer comes back on the main thread.
	static void Request(string adUnitId, Action<bool> answer)
	{
		if (s_Receiver == null)
			s_Receiver = new GameObject("MoPubManager").AddComponent<MoPubReceiver>();
		s_Receiver.StartCoroutine(Fetch(new WWW("http://ads.mopub.com/m/ad?id=" + Uri.EscapeDataString(adUnitId)), answer));
	}

	static IEnumerator Fetch(WWW www, Action<bool> answer)
	{
		yield return www;
		answer(www.error == null);
	}

	public static void reportApplicationOpen() { Debug.Log("MoPub.reportApplicationOpen"); }
	public static void initializeRewardedVideo() { Debug.Log("MoPub.initializeRewardedVideo"); }

	public static void createBanner(string adUnitId, MoPubAdPosition position) { Debug.Log("MoPub.createBanner: " + adUnitId + " " + position); }
	public static void showBanner(bool shouldShow) { Debug.Log("MoPub.showBanner: " + shouldShow); }
	public static void destroyBanner() { Debug.Log("MoPub.destroyBanner"); }

	public static void requestInterstitialAd(string adUnitId)
	{
		Debug.Log("MoPub.requestInterstitialAd: " + adUnitId);
		Request(adUnitId, loaded =>
		{
			Action raise = loaded ? MoPubManager.onInterstitialLoadedEvent : MoPubManager.onInterstitialFailedEvent;
			if (raise != null) raise();
		});
	}

	public static void showInterstitialAd(string adUnitId)
	{
		Debug.Log("MoPub.showInterstitialAd: " + adUnitId);
		if (MoPubManager.onInterstitialShownEvent != null) MoPubManager.onInterstitialShownEvent();
		if (MoPubManager.onInterstitialDismissedEvent != null) MoPubManager.onInterstitialDismissedEvent();
	}

	public static void requestRewardedVideo(string adUnitId)
	{
		Debug.Log("MoPub.requestRewardedVideo: " + adUnitId);
		Request(adUnitId, loaded =>
		{
			Action<string> raise = loaded ? MoPubManager.onRewardedVideoLoadedEvent : MoPubManager.onRewardedVideoFailedEvent;
			if (raise != null) raise(adUnitId);
		});
	}

	public static void showRewardedVideo(string adUnitId)
	{
		Debug.Log("MoPub.showRewardedVideo: " + adUnitId);
		if (MoPubManager.onRewardedVideoShownEvent != null) MoPubManager.onRewardedVideoShownEvent(adUnitId);
		if (MoPubManager.onRewardedVideoReceivedRewardEvent != null)
			MoPubManager.onRewardedVideoReceivedRewardEvent(new MoPubManager.RewardedVideoData { adUnitId = adUnitId, amount = 1 });
		if (MoPubManager.onRewardedVideoClosedEvent != null) MoPubManager.onRewardedVideoClosedEvent(adUnitId);
	}
}
