// Stand-in for the Presage (Ogury) ads SDK: an ad is always loaded (unless a test's own SetNoFill(true) says the network has none); showing it completes at once and calls the callbacks.
using UnityEngine;

namespace PresageLib
{
	public static class Presage
	{
		private static string apiKey;

		public static void Initialize(string apiKey)
		{
			Presage.apiKey = apiKey;
		}
	}

	public class PresageOptinVideo
	{
		public interface PresageOptinVideoCallback
		{
			void OnAdAvailable();
			void OnAdNotAvailable();
			void OnAdLoaded();
			void OnAdNotLoaded();
			void OnAdDisplayed();
			void OnAdClosed();
			void OnAdError(int code);
			void OnAdRewarded(RewardItem rewardItem);
		}

		public class RewardItem
		{
			private string type;
			private string amount;

			public RewardItem(string type, string amount)
			{
				this.type = type;
				this.amount = amount;
			}

			public override string ToString()
			{
				return amount + " " + type;
			}
		}

		private static bool noFill;

		private string adUnitId;
		private PresageOptinVideoCallback callback;
		private bool loaded;

		// Test hook: while on, a load finds no video to show.
		public static void SetNoFill(bool none)
		{
			noFill = none;
		}

		public PresageOptinVideo(string adUnitId)
		{
			this.adUnitId = adUnitId;
		}

		public void SetPresageOptinVideoCallback(PresageOptinVideoCallback callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// The callbacks run inside Load before it returns, where the SDK reports a load later,
		/// once the network answers.
		/// </summary>
		public void Load()
		{
			loaded = !noFill;
			if (callback != null)
			{
				if (noFill)
				{
					callback.OnAdNotAvailable();
					callback.OnAdNotLoaded();
					return;
				}
				callback.OnAdAvailable();
				callback.OnAdLoaded();
			}
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		/// <summary>
		/// Displayed, rewarded and closed all fire inside Show, with the same fixed reward each
		/// time.
		/// </summary>
		public void Show()
		{
			if (!loaded)
			{
				if (callback != null)
				{
					callback.OnAdNotLoaded();
				}
				return;
			}
			loaded = false;
			Debug.Log("Ad: rewarded video " + adUnitId + " shown");
			if (callback != null)
			{
				callback.OnAdDisplayed();
				callback.OnAdRewarded(new RewardItem("reward", "1"));
				callback.OnAdClosed();
			}
		}
	}

	public class PresageInterstitial
	{
		public interface PresageInterstitialCallback
		{
			void OnAdAvailable();
			void OnAdNotAvailable();
			void OnAdLoaded();
			void OnAdNotLoaded();
			void OnAdDisplayed();
			void OnAdClosed();
			void OnAdError(int code);
		}

		private PresageInterstitialCallback callback;
		private bool loaded;

		public void SetPresageInterstitialCallback(PresageInterstitialCallback callback)
		{
			this.callback = callback;
		}

		/// <summary>
		/// SetNoFill does not reach interstitials: their load always succeeds.
		/// </summary>
		public void Load()
		{
			loaded = true;
			if (callback != null)
			{
				callback.OnAdAvailable();
				callback.OnAdLoaded();
			}
		}

		public bool IsLoaded()
		{
			return loaded;
		}

		public void Show()
		{
			if (!loaded)
			{
				if (callback != null)
				{
					callback.OnAdNotLoaded();
				}
				return;
			}
			loaded = false;
			Debug.Log("Ad: interstitial shown");
			if (callback != null)
			{
				callback.OnAdDisplayed();
				callback.OnAdClosed();
			}
		}
	}
}
