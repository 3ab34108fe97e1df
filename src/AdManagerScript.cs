/*
 * Wraps the MoPub SDK for banner, interstitial and rewarded video ads, and reports some show calls
 * as Facebook app events. Start attaches handlers to MoPubManager's static events and then
 * requests the first interstitial and rewarded video. The loaded, failed, shown and expired
 * handlers keep the two ready flags in step with the SDK and queue reloads. Callers go through the
 * static Instance to call showBanner, showInterstitial or showRewardedInterstitial, and may
 * subscribe to the public C# events raised when an ad loads or is shown. A failed request is
 * retried by a coroutine after retryTimeout seconds, so the component must stay active for retries
 * to run.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AdManagerScript : MonoBehaviour
{
    /// <summary>
    /// Assigned in Start, not Awake, so Instance is null until this component's first Start has
    /// run; with several instances, the last one to start wins.
    /// </summary>
    private static AdManagerScript m_Instance = null;
    public static AdManagerScript Instance
    {
        get { return m_Instance; }
    }

    /// <summary>
    /// Set true by the loaded callbacks and false by the failed, shown and expired callbacks. The
    /// show methods only display an ad while the matching flag is true.
    /// </summary>
    private bool isInterstitialReady = false;
    private bool isRewardedReady = false;

    public string _ITunesID = string.Empty;

    /// <summary>
    /// Both retry coroutines wait this long in scaled game time through WaitForSeconds, so a time
    /// scale of zero holds retries back.
    /// </summary>
    [Tooltip("The amount of time in seconds to wait before retrying a failed ad request.")]
    public float retryTimeout = 10.0f;

    /// <summary>
    /// The unit ID getters below choose among the Android fields, using IsTablet to pick the phone
    /// or tablet unit.
    /// </summary>
    [Header("Android Phone Ad Units")]
    public string _bannerAdUnitIdAndroidPhone = "<MOPUB_ANDROID_PHONE_BANNER_AD_UNIT_ID>";
    public string _bannerAdUnitIdAndroidTablet = "<MOPUB_ANDROID_TABLET_BANNER_AD_UNIT_ID>";
    public string _interstitialAdUnitIdAndroidPhone = "<MOPUB_ANDROID_INTERSTITIAL_AD_UNIT_ID>";
    public string _interstitialAdUnitIdAndroidTablet = "<MOPUB_ANDROID_INTERSTITIAL_AD_UNIT_ID>";
    public string _interstitialVideoAdUnitIdAndroid = "<MOPUB_ANDROID_VIDEO_AD_UNIT_ID>";
    public string _interstitialVideoAdUnitIdAndroidTablet = "<MOPUB_TABLET_VIDEO_AD_UNIT_ID>";
    public string _rewardedVideoAdUnitIdAndroid = string.Empty;

    [Header("IOS Phone Ad Units")]
    public string _bannerAdUnitIdIOSPhone = "<MOPUB_IOS_PHONE_BANNER_AD_UNIT_ID>";
    public string _bannerAdUnitIdIOSTablet = "<MOPUB_IOS_TABLET_BANNER_AD_UNIT_ID>";
    public string _interstitialAdUnitIdIOSPhone = "<MOPUB_IOS_PHONE_INTERSTITIAL_AD_UNIT_ID>";
    public string _interstitialAdUnitIdIOSTablet = "<MOPUB_IOS_TABLET_INTERSTITIAL_AD_UNIT_ID>";
    public string _interstitialVideoAdUnitIdIOS = "<MOPUB_IOS_VIDEO_AD_UNIT_ID>";
    public string _interstitialVideoAdUnitIdIOSTablet = "<MOPUB_TABLET_VIDEO_AD_UNIT_ID>";
    public string _rewardedVideoAdUnitIdIOS = string.Empty;


    // Use this for initialization
    void Start()
    {
        Debug.Log("AdMangerScript | Start AdManager.");
        m_Instance = this;

        // Initialize SDK.
        MoPub.reportApplicationOpen();
        MoPub.initializeRewardedVideo();

        // Listen for MoPub and ad events.
        MoPubManager.onAdLoadedEvent += onAdLoadedEvent;
        MoPubManager.onAdFailedEvent += onAdFailedEvent;
        MoPubManager.onAdClickedEvent += onAdClickedEvent;
        MoPubManager.onAdExpandedEvent += onAdExpandedEvent;
        MoPubManager.onAdCollapsedEvent += onAdCollapsedEvent;

        MoPubManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
        MoPubManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
        MoPubManager.onInterstitialShownEvent += onInterstitialShownEvent;
        MoPubManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
        MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
        MoPubManager.onInterstitialExpiredEvent += onInterstitialExpiredEvent;

        MoPubManager.onRewardedVideoLoadedEvent += onRewardedVideoLoadedEvent;
        MoPubManager.onRewardedVideoFailedEvent += onRewardedVideoFailedEvent;
        MoPubManager.onRewardedVideoExpiredEvent += onRewardedVideoExpiredEvent;
        MoPubManager.onRewardedVideoShownEvent += onRewardedVideoShownEvent;
        MoPubManager.onRewardedVideoFailedToPlayEvent += onRewardedVideoFailedToPlayEvent;
        MoPubManager.onRewardedVideoReceivedRewardEvent += onRewardedVideoReceivedRewardEvent;
        MoPubManager.onRewardedVideoClosedEvent += onRewardedVideoClosedEvent;
        MoPubManager.onRewardedVideoLeavingApplicationEvent += onRewardedVideoLeavingApplicationEvent;

        // The first loads are issued only after every handler is attached, so an immediate loaded
        // or failed callback still sets the ready flag or starts a retry.
        loadInterstitial();
        loadRewardedInterstitial();
    }

    #region MoPub Banner APIs
    /*
     * Shows a MoPub banner ad.
     */

    public void showBanner(MoPubAdPosition position)
    {
        Debug.Log("AdMangerScript | Show Banner");
        // Banners are skipped while the local clock is before the BlockBannersShow time in the
        // user data; for example, a value one hour ahead suppresses every showBanner call during
        // that hour.
        if (System.DateTime.Now < CParse.Instance.UserData.BlockBannersShow)
        {
            Debug.Log("AdMangerScript | Block Show Banner before " + CParse.Instance.UserData.BlockBannersShow);
            return;
        }

        // The banner is created with the unit ID chosen by IsTablet before it is shown.
        MoPub.createBanner(GetMoPubBannerUnitID(), position);
        MoPub.showBanner(true);
        // Each call that gets past the block check logs one Facebook event with value 1.0 and USD
        // currency, whether or not the banner later loads.
        var tutParam = new Dictionary<string, object>();
        tutParam["fb_currency"] = "USD";
        FB.AppEvents.LogEvent(
         "fb_mobile_initiated_checkout", 1.0f,
         tutParam);
    }

    /*
     * Destroys a MoPub banner ad.
     */

    public void destroyBanner() {
        Debug.Log("AdMangerScript | Destroy Banner.");
        MoPub.destroyBanner();
    }
    #endregion

#region MoPub Image APIs
    /*
     * Loads a MoPub interstitial ad.
     */
    public void loadInterstitial()
    {
        Debug.Log("AdMangerScript | Load Interstitial.");
        // The request is fire-and-forget; the outcome arrives through onInterstitialLoadedEvent or
        // onInterstitialFailedEvent, which set isInterstitialReady.
        MoPub.requestInterstitialAd(GetMoPubInterstitialUnitID());
    }
    /// <summary>
    /// Started by onInterstitialFailedEvent. It waits retryTimeout and then requests again, and
    /// another failure starts another coroutine, so with the default of 10 seconds the requests
    /// repeat every 10 seconds until one loads.
    /// </summary>
    private IEnumerator StartRequestIntersitialAd()
    {
        Debug.Log("AdManagerScript | StartRequestIntersitialAd " + Time.time);
        yield return new WaitForSeconds(retryTimeout);
        MoPub.requestInterstitialAd(GetMoPubInterstitialUnitID());
    }
    /*
     * Shows a MoPub interstitial ad.
     */
    public void showInterstitial()
    {
        Debug.Log("AdMangerScript | Show Interstitial.");
        // When no ad is ready, the call shows nothing and only requests one, so the caller must
        // call again after the load. The flag stays true until onInterstitialShownEvent, so a
        // second call before that callback asks the SDK to show again.
        if (isInterstitialReady)
        {
            MoPub.showInterstitialAd(GetMoPubInterstitialUnitID());
            // The Facebook event is logged when the show is requested, not when the SDK reports
            // the ad as shown.
            var tutParam = new Dictionary<string, object>();
            tutParam["fb_currency"] = "USD";
            FB.AppEvents.LogEvent(
             "fb_mobile_add_to_wishlist",
            1.0f,
             tutParam);
        }
        else
        {
            loadInterstitial();
        }
    }
#endregion

#region MoPub Rewarded APIs
    /*
     * Loads a MoPub rewarded ad.
     */
    public void loadRewardedInterstitial()
    {
        Debug.Log("AdMangerScript | Load Rewarded Video.");
        // The result comes back through onRewardedVideoLoadedEvent or onRewardedVideoFailedEvent,
        // which set isRewardedReady.
        MoPub.requestRewardedVideo(GetMoPubRewardedVideoUnitID());
    }
    /// <summary>
    /// Uses the same retry pattern as StartRequestIntersitialAd and is started from
    /// onRewardedVideoFailedEvent.
    /// </summary>
    private IEnumerator StartRequestRewardedAd()
    {
        Debug.Log("AdManagerScript | StartRequestRewardedAd " + Time.time);
        yield return new WaitForSeconds(retryTimeout);
        MoPub.requestRewardedVideo(GetMoPubRewardedVideoUnitID());
    }
    /*
     * Shows a MoPub rewarded ad.
     */
    public void showRewardedInterstitial()
    {
        Debug.Log("AdMangerScript | Show Rewarded Video.");
        // As with interstitials, a video that is not ready triggers a new request instead of a
        // show, and the Facebook event is logged only on the show path.
        if (isRewardedReady)
        {
            MoPub.showRewardedVideo(GetMoPubRewardedVideoUnitID());

            var tutParam = new Dictionary<string, object>();
            tutParam["fb_currency"] = "USD";
            FB.AppEvents.LogEvent(
             "fb_mobile_spent_credits",
            1.0f,
             tutParam);
        }
        else {
            loadRewardedInterstitial();
        }
    }
#endregion

#region MoPub Helper API

    // Android
    public string GetMoPubInterstitialUnitID() {
        // IsTablet picks the tablet unit; on platforms other than Android and iOS, this always
        // returns the tablet ID.
        return IsTablet() ? _interstitialAdUnitIdAndroidTablet : _interstitialAdUnitIdAndroidPhone;
    }
    public string GetMoPubBannerUnitID() {
        return IsTablet() ? _bannerAdUnitIdAndroidTablet : _bannerAdUnitIdAndroidPhone;
    }
    public string GetMoPubVideoUnitID()
    {
        string m_Name = string.Empty;

        // Uses the same phone/tablet split as the other getters, applied to the video unit fields.
        if (IsTablet())
        {
            m_Name = _interstitialVideoAdUnitIdAndroidTablet;
        }
        else
        {
            m_Name = _interstitialVideoAdUnitIdAndroid;
        }

        return m_Name;
    }
        


    public string GetMoPubRewardedVideoUnitID() {
        // There is no phone/tablet split here: one rewarded ID serves every device and platform.
        return _rewardedVideoAdUnitIdAndroid;
    }

    public bool IsTablet() {

        // The screen is measured only on Android and iOS players; every other platform, such as
        // the editor, counts as a tablet.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // Pixels divided by dots per inch give the inches per side. For example, 1080x1920 at
            // 440 dpi gives 2.45 by 4.36 inches, a 5.0-inch diagonal, so a phone; 1536x2048 at 264
            // dpi gives about 9.7 inches, so a tablet. If Screen.dpi reports 0, the sides become
            // infinite and the device counts as a tablet.
            float _width = Screen.width / Screen.dpi;
            float _height = Screen.height / Screen.dpi;
            double _screen_inches = Mathf.Sqrt(
                Mathf.Pow(_width, 2) +
                Mathf.Pow(_height, 2)
            );

            // The threshold is inclusive, so a diagonal of exactly 7.0 inches counts as a tablet.
            if (_screen_inches >= 7.0)
                return true;
            else
                return false;
        }

        return true;
    }
#endregion

#region MoPub Banner Event Handlers
    /// <summary>
    /// Raised from onAdLoadedEvent with no arguments; the banner height that MoPub reports is only
    /// logged.
    /// </summary>
    public event System.Action bannerLoadEvent = null;
       
    private void onAdLoadedEvent(float height) {
        Debug.Log("AdMangerScript | onAdLoadedEvent. height: " + height);
        if (this.bannerLoadEvent != null)
        {
            bannerLoadEvent();
        }
    }

    private void onAdFailedEvent() {
        Debug.Log("AdMangerScript | onAdFailedEvent");
    }

    private void onAdClickedEvent() {
        Debug.Log("AdMangerScript | onAdClickedEvent");
    }

    private void onAdExpandedEvent() {
        Debug.Log("AdMangerScript | onAdExpandedEvent");
    }

    private void onAdCollapsedEvent() {
        Debug.Log("AdMangerScript | onAdCollapsedEvent");
    }
#endregion

#region MoPub Interstitial Event Handlers
    public event System.Action interstitialLoadEvent = null;
    public event System.Action interstitialShownEvent = null;

    private void onInterstitialLoadedEvent() {
        Debug.Log("AdMangerScript | onInterstitialLoadedEvent");
        isInterstitialReady = true;
        // The flag is set before listeners run, so a listener that calls showInterstitial from
        // this callback shows the ad.
        if (this.interstitialLoadEvent != null)
        {
            interstitialLoadEvent();
        }
    }

    private void onInterstitialFailedEvent() {
        Debug.Log("AdMangerScript | onInterstitialFailedEvent");
        isInterstitialReady = false;
        // The retry waits retryTimeout seconds instead of reloading at once.
        StartCoroutine(StartRequestIntersitialAd());
    }

    private void onInterstitialShownEvent() {
        Debug.Log("AdMangerScript | onInterstitialShownEvent");
        // Listeners run before the flag is cleared and the reload is requested, so
        // isInterstitialReady is still true during their callback.
        if (this.interstitialShownEvent != null)
        {
            interstitialShownEvent();
        }
        // The shown ad is spent; the next interstitial is requested as soon as one is shown.
        isInterstitialReady = false;
        loadInterstitial();
        CGame_Controller.Instance.ClearTouch();
    }

    private void onInterstitialClickedEvent() {
        Debug.Log("AdMangerScript | onInterstitialClickedEvent");
    }

    /// <summary>
    /// Dismissal changes no state, because the reload was already requested when the ad was shown.
    /// </summary>
    private void onInterstitialDismissedEvent() {
        Debug.Log("AdMangerScript | onInterstitialDismissedEvent");
    }

    private void onInterstitialExpiredEvent() {
        Debug.Log("AdMangerScript | onInterstitialExpiredEvent");
        // The expired ad cannot be shown; a new one is requested.
        isInterstitialReady = false;
        loadInterstitial();
    }
#endregion

#region MoPub Rewarded Event Handlers
    public event System.Action videoInterstitialLoadEvent = null;
    public event System.Action videoInterstitialShownEvent = null;
    public event System.Action videoRewardedLoadEvent = null;
    public event System.Action videoRewardedShownEvent = null;

    private void onRewardedVideoLoadedEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoLoadedEvent: " + adUnitId);
        // No C# event is raised on load, unlike interstitials, so readiness is visible only
        // through what showRewardedInterstitial does.
        isRewardedReady = true;
    }

    private void onRewardedVideoFailedEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoFailedEvent: " + adUnitId);
        isRewardedReady = false;
        StartCoroutine(StartRequestRewardedAd());
    }

    private void onRewardedVideoExpiredEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoExpiredEvent: " + adUnitId);
        // Unlike an expired interstitial, no new request is made here; the next
        // showRewardedInterstitial call finds the flag false and requests one.
        isRewardedReady = false;
    }

    private void onRewardedVideoShownEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoShownEvent: " + adUnitId);
        // Listeners run before the flag is cleared and the next video is requested.
        if (this.videoRewardedShownEvent != null)
        {
            videoRewardedShownEvent();
        }
        // The shown video is spent; the next one is requested as soon as one is shown.
        isRewardedReady = false;
        loadRewardedInterstitial();
    }

    private void onRewardedVideoFailedToPlayEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoFailedToPlayEvent: " + adUnitId);
    }

    private void onRewardedVideoReceivedRewardEvent(MoPubManager.RewardedVideoData rewardedVideoData) {
        // The reward data is only logged; this handler grants nothing.
        Debug.Log("AdMangerScript | onRewardedVideoReceivedRewardEvent: " + rewardedVideoData);
    }

    private void onRewardedVideoClosedEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoClosedEvent: " + adUnitId);
    }

    private void onRewardedVideoLeavingApplicationEvent(string adUnitId) {
        Debug.Log("AdMangerScript | onRewardedVideoLeavingApplicationEvent: " + adUnitId);
    }
    #endregion
}
