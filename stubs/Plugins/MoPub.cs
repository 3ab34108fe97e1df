// Stand-in for the MoPub Unity SDK (ads): requests raise the loaded events, shows raise shown/reward/closed, banners are logged.
using System;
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

public static class MoPub
{
	public static void reportApplicationOpen() { Debug.Log("MoPub.reportApplicationOpen"); }
	public static void initializeRewardedVideo() { Debug.Log("MoPub.initializeRewardedVideo"); }

	public static void createBanner(string adUnitId, MoPubAdPosition position) { Debug.Log("MoPub.createBanner: " + adUnitId + " " + position); }
	public static void showBanner(bool shouldShow) { Debug.Log("MoPub.showBanner: " + shouldShow); }
	public static void destroyBanner() { Debug.Log("MoPub.destroyBanner"); }

	public static void requestInterstitialAd(string adUnitId)
	{
		Debug.Log("MoPub.requestInterstitialAd: " + adUnitId);
		if (MoPubManager.onInterstitialLoadedEvent != null) MoPubManager.onInterstitialLoadedEvent();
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
		if (MoPubManager.onRewardedVideoLoadedEvent != null) MoPubManager.onRewardedVideoLoadedEvent(adUnitId);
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
