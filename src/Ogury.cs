/*
 * Wraps the Presage SDK for one rewarded video and one interstitial. Awake initialises the SDK,
 * gives each ad a callback object and starts loading both. The Available methods report whether an
 * ad is loaded, and the Show methods display it only in that case. Each callback holds its own ad
 * so that it can load the next one when the current one closes. A video reward goes to
 * AdController's DoReward, and the other callbacks only log.
 */
using PresageLib;
using UnityEngine;

public class Ogury : MonoBehaviour {
    PresageOptinVideo presageOptinVideo;
    PresageInterstitial presageInterstitial;

    private void Awake()
    {
        Presage.Initialize("YOUR_PRESAGE_API_KEY");

        presageOptinVideo = new PresageOptinVideo("YOUR_OPTIN_VIDEO_AD_UNIT_ID");
        // The callback receives this same ad instance so it can reload it after the ad closes.
        presageOptinVideo.SetPresageOptinVideoCallback(new PresageOptinVideoImpl(presageOptinVideo));

        presageInterstitial = new PresageInterstitial();
        presageInterstitial.SetPresageInterstitialCallback(new PresageInterstitialImpl(presageInterstitial));

        // Both ads start loading at once; until IsLoaded reports true, the Show methods do
        // nothing.
        presageOptinVideo.Load();
        presageInterstitial.Load();
    }

    public bool RewardedAdAvailable()
    {
        return presageOptinVideo.IsLoaded();
    }

    public void ShowRewardedAd()
    {
        // When no video is loaded, the call returns silently and no reward callback follows.
        if (presageOptinVideo.IsLoaded())
        {
            presageOptinVideo.Show();
        }
    }

    public bool InterstitialAvailable()
    {
        return presageInterstitial.IsLoaded();
    }

    public void ShowInterstitial()
    {
        if (presageInterstitial.IsLoaded())
        {
            presageInterstitial.Show();
        }
    }

    /// <summary>
    /// Rewarded-video callback: apart from reloading on close and passing on the reward, every
    /// handler only logs.
    /// </summary>
    class PresageOptinVideoImpl : PresageOptinVideo.PresageOptinVideoCallback
    {
        private PresageOptinVideo presageOptinVideo;

        public PresageOptinVideoImpl(PresageOptinVideo presageOptinVideo)
        {
            this.presageOptinVideo = presageOptinVideo;
        }

        public void OnAdAvailable()
        {

            Debug.Log("[Ogury] optin video ad available");
        }

        public void OnAdClosed()
        {
            Debug.Log("[Ogury] optin video ad closed");
            // Starts loading the next video so that another one can be offered after this one
            // closes.
            presageOptinVideo.Load();
        }

        public void OnAdDisplayed()
        {
            Debug.Log("[Ogury] optin video ad displayed");
        }

        /// <summary>
        /// Errors are only logged; in this class a reload happens only in OnAdClosed.
        /// </summary>
        public void OnAdError(int code)
        {
            Debug.Log("[Ogury] optin video error: " + code);
        }

        public void OnAdLoaded()
        {
            Debug.Log("[Ogury] optin video ad loaded, ready to be shown");
        }

        public void OnAdNotAvailable()
        {
            Debug.Log("[Ogury] optin video ad not available");
        }

        public void OnAdNotLoaded()
        {
            Debug.Log("[Ogury] optin video ad not loaded");
        }

        public void OnAdRewarded(PresageOptinVideo.RewardItem rewardItem)
        {
            Debug.Log("[Ogury] optin video ad reward: " + rewardItem);
            // Granting is handed to AdController's DoReward; rewardItem is only logged.
            AdController.Instance().DoReward();
        }
    }

    /// <summary>
    /// Mirrors the video callback without a reward handler, and reloads after each close.
    /// </summary>
    class PresageInterstitialImpl : PresageInterstitial.PresageInterstitialCallback
    {
        private PresageInterstitial presageInterstitial;

        public PresageInterstitialImpl(PresageInterstitial presageInterstitial)
        {
            this.presageInterstitial = presageInterstitial;
        }

        public void OnAdAvailable()
        {
            Debug.Log("interstitial available");
        }

        public void OnAdNotAvailable()
        {
            Debug.Log("no interstitial available");
        }

        public void OnAdLoaded()
        {
            Debug.Log("an interstitial is loaded, ready to be shown");
        }

        public void OnAdDisplayed()
        {
            Debug.Log("interstitial displayed");
        }

        public void OnAdClosed()
        {
            Debug.Log("interstitial closed");
            presageInterstitial.Load();
        }

        public void OnAdError(int code)
        {
            Debug.Log("interstitial on error with code: " + code);
        }

        public void OnAdNotLoaded()
        {
            Debug.Log("no interstitial loaded");
        }
    }
}
