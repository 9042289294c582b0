/*
 * Chooses and shows ads. The first instance downloads a comma-separated settings string that
 * decides whether the AdMob banner and interstitial are created, whether the Vungle SDK is used,
 * and which ad ShowAd plays and how often. The static hasAds flag, cleared by NoAd or NoAds, is
 * checked before any ad is created or shown, and titleobj is shown whenever the banner is hidden.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Advertisements;
using System.Collections;
using GoogleMobileAds.Api;

public class AdManager : MonoBehaviour
{
	public GameObject titleobj;
	public enum RewardType {prize,revive, none};

	private static AdManager _instance;
	/// <summary>
	/// Searches the scene when read before any Awake has run, and applies the same
	/// DontDestroyOnLoad choice that Awake does.
	/// </summary>
	public static AdManager instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType<AdManager>();
				if(_instance != null && _instance.dontDestoryOnLoad)
					DontDestroyOnLoad(_instance.gameObject);
			}
			return _instance;
		}
	}
	public string androidID = string.Empty;
	public string iosID = string.Empty;
	public string admobBanner = string.Empty;
	public string admobInterstitial = string.Empty;

	public string ios_admobBanner = string.Empty;
	public string ios_admobInterstitial = string.Empty;
	private int viewed;

	string i_ID;
	bool TEST_MODE;

	public GameObject prize;

	private bool hasAdmobInterstitial = false;
	private bool hasAdmobBanner = false;
	public bool dontDestoryOnLoad;

	private InterstitialAd interstitialAd;
	private BannerView bannerAd;

	private bool vungle = false;
	private int endAdType = 0;

	private int showChance = 1;

	private bool started = false;
	/// <summary>
	/// Only the first AdManager starts the settings download and becomes the instance; any later
	/// copy destroys its own GameObject.
	/// </summary>
	void Awake ()
	{
		if(_instance == null )
		{
			Setup();
			_instance = this;
			if(dontDestoryOnLoad)
				DontDestroyOnLoad(this);
		}
		else 
			if(this != _instance)
				Destroy(gameObject);
	}

	void Start() {
	    started = true;
	}

	void Setup() {
		StartCoroutine("CheckForAdMob" );
	}

	static bool hasAds = true;
	/// <summary>
	/// Before Start has run, only the flag is cleared; InitAdmob and HandleBannerAdLoaded then keep
	/// a banner from appearing.
	/// </summary>
	public void NoAds() {
		if (started) {
			titleobj.SetActive (true);
			if (bannerAd != null) {
				bannerAd.Hide ();
				bannerAd.Destroy ();
				bannerAd = null;
			}
		}

		hasAds = false;
	}

	public static void NoAd() {
		hasAds = false;
		if (instance != null) {
			instance.NoAds ();		
		}
	}


	/// <summary>
	/// Any non-Android platform uses the ios_ IDs. The banner starts loading here, but the
	/// interstitial is only requested later by ShowAdMobInterstitial.
	/// </summary>
	void InitAdmob(bool banner, bool interstitial) {
		if (hasAds == false) return;
		if( interstitial && (Application.platform == RuntimePlatform.Android ? admobInterstitial : ios_admobInterstitial) != string.Empty)
		{
			hasAdmobInterstitial = true;
			if (Application.platform == RuntimePlatform.Android) {
				interstitialAd = new InterstitialAd (admobInterstitial);
			} else {
				interstitialAd = new InterstitialAd (ios_admobInterstitial);
			}
			// Called when an ad request has successfully loaded.
			interstitialAd.OnAdLoaded += HandleAdLoaded;
		}
		if( banner && (Application.platform == RuntimePlatform.Android ? admobBanner : ios_admobBanner) != string.Empty)
		{
			titleobj.SetActive (false);
			hasAdmobBanner = true;
			if (Application.platform == RuntimePlatform.Android) {
				bannerAd = new BannerView (admobBanner, AdSize.SmartBanner, AdPosition.Top);
			} else {
				bannerAd = new BannerView (ios_admobBanner, AdSize.SmartBanner, AdPosition.Top);
			}
			AdRequest request = new AdRequest.Builder ().Build ();
			bannerAd.LoadAd (request);
			// Called when an ad request has successfully loaded.
			bannerAd.OnAdLoaded += HandleBannerAdLoaded;
		}
	}

	IEnumerator CheckForAdMob() {
		WWW adSettings = new WWW("http://www.talvoria.example/app/civ.php");
		yield return adSettings;

		// A failed request enables both AdMob formats and leaves endAdType 0 and showChance 1, so
		// ShowAd tries an interstitial on every call.
		if(adSettings.error!=null){
			InitAdmob(true, true);
		}else{
			if (hasAds) {
				// For example, "1,0,2,1,3" gives a banner only, Vungle videos, and an ad on about
				// one call in three.
				string[] data = adSettings.text.Split (","[0]);

				InitAdmob (data [0] == "1", data [1] == "1");
				vungle = (data [2] == "2");
				if (vungle) {	
					Vungle.init ("ANDROID_APP_ID", "IOS_APP_ID", "WINDOWS_APP_ID");
				}
				endAdType = int.Parse (data [3]);
				showChance = int.Parse (data [4]);
			}
		}
		adSettings.Dispose ();
	}

	/// <summary>
	/// endAdType 0 uses the AdMob interstitial, 2 picks it or a video at even odds, and any other
	/// value plays a video, from Vungle if enabled or else from Unity Ads.
	/// </summary>
	public void ShowAd() {
		if (hasAds == false) return;
		// The integer Random.Range excludes its maximum, so showChance 4 yields 0 to 3 and an ad
		// on about one call in four.
		if (Random.Range(0, showChance) == 0) {
			switch (endAdType) {
			case 0:
				ShowAdMobInterstitial ();
				break;
			case 1:
				if (vungle) {
					Vungle.playAd (false, string.Empty, 6);
				} else {
					ShowAd (RewardType.none, "defaultZone");
				}
				break;
			case 2:
				int v = Random.Range(0, 2);
				if (v == 1) {
					if (vungle) {
						Vungle.playAd (false, string.Empty, 6);
					} else {
						ShowAd (RewardType.none, "defaultZone");
					}
				} else {				
					ShowAdMobInterstitial ();
				}
				break;
			default:
				if (vungle) {
					Vungle.playAd (false, string.Empty, 6);
				} else {
					ShowAd (RewardType.none, "defaultZone");
				}
				break;
			}
		}
	}

	public void ForceShowAd() {
		if (hasAds == false) return;
		ShowAd (RewardType.none, "defaultZone");
	}

	public int GetViewedCount(){
		return viewed; 
	}

	/// <summary>
	/// Does nothing unless a Unity Ads video is ready; viewed counts only finished videos, and the
	/// reward type triggers nothing further.
	/// </summary>
	void ShowAd(RewardType type, string zone)
	{

		if (Advertisement.IsReady())
		{
			Advertisement.Show (zone, new ShowOptions (){ resultCallback = result => {
				if(result == ShowResult.Finished)
				{
					viewed++;
					switch(type)
					{
					case RewardType.prize:
						break;
					case RewardType.revive:
						break;
					}
				}
			}});
		}
	}

	void LoadAdmobInterstitial(){
		AdRequest request = new AdRequest.Builder().Build();
		interstitialAd.LoadAd(request);
	}


	public void ShowRogueAd()
	{
	}
	/// <summary>
	/// This only sends a load request; HandleAdLoaded displays the interstitial once it arrives.
	/// </summary>
	public void ShowAdMobInterstitial()
	{
		if (hasAds && 
			hasAdmobInterstitial) {
			LoadAdmobInterstitial ();
		}
	}

	/// <summary>
	/// With ads turned off, the banner is hidden whatever show says.
	/// </summary>
	public void ShowAdMobBanner(bool show)
	{
		if (hasAds == false) {
			titleobj.SetActive (true);
			if (bannerAd != null)
				bannerAd.Hide ();
			return;
		}
		if (hasAdmobBanner) {
			if (show) {
				titleobj.SetActive (false);
				bannerAd.Show ();
			} else {
				titleobj.SetActive (true);
				bannerAd.Hide ();
			}
		}
	}


	public void HandleAdLoaded(object sender, System.EventArgs args)
	{
		if (hasAds == false) return;
		interstitialAd.Show();
	}

	/// <summary>
	/// A banner that finishes loading after ads were turned off is hidden and destroyed.
	/// </summary>
	public void HandleBannerAdLoaded(object sender, System.EventArgs args)
	{
		if (hasAds == false) {
			titleobj.SetActive (true);
			bannerAd.Hide ();
			bannerAd.Destroy ();
			return;
		}
	}
}
