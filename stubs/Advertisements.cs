// Stand-in for Unity Ads (UnityEngine.Advertisements) and the Vungle plugin: videos are logged and count as watched.
using System;
using UnityEngine;

namespace UnityEngine.Advertisements
{
	public enum ShowResult { Failed, Skipped, Finished }

	public class ShowOptions
	{
		public Action<ShowResult> resultCallback;
	}

	public static class Advertisement
	{
		public static bool IsReady() { return true; }

		// The video "plays" at once and is reported as watched to the end.
		public static void Show(string zone, ShowOptions options)
		{
			Debug.Log("[ads] video shown (" + zone + ")");
			options?.resultCallback?.Invoke(ShowResult.Finished);
		}
	}
}

public static class Vungle
{
	public static void init(string androidAppId, string iosAppId, string windowsAppId) { Debug.Log("[ads] vungle initialized"); }

	public static void playAd(bool incentivized, string user, int orientation) { Debug.Log("[ads] vungle video shown"); }
}
