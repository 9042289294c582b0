// Stand-in for the Google Mobile Ads Unity plugin (GoogleMobileAds.Api): AdMob interstitial and banner, logged instead of shown.
using System;
using UnityEngine;

namespace GoogleMobileAds.Api
{
	public class AdRequest
	{
		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdSize
	{
		public static readonly AdSize SmartBanner = new AdSize();
	}

	public enum AdPosition { Top, Bottom }

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public InterstitialAd(string adUnitId) { }

		// Loads at once: OnAdLoaded is raised before LoadAd returns.
		public void LoadAd(AdRequest request) { OnAdLoaded?.Invoke(this, EventArgs.Empty); }

		public void Show() { Debug.Log("[ads] admob interstitial shown"); }
	}

	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public BannerView(string adUnitId, AdSize size, AdPosition position) { }

		// Raised for the handlers present at load time only (AdManager subscribes after LoadAd).
		public void LoadAd(AdRequest request) { OnAdLoaded?.Invoke(this, EventArgs.Empty); }

		public void Show() { Debug.Log("[ads] admob banner shown"); }
		public void Hide() { Debug.Log("[ads] admob banner hidden"); }
		public void Destroy() { Debug.Log("[ads] admob banner destroyed"); }
	}
}
