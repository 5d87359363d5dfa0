// Stand-in for the ads service: no ad is shown; a call says that one was.
using System;

namespace UniAds
{
	public static class AdsManager
	{
		public static event Action onShowInterstitial;
		public static event Action<bool> onRewardedAdEnd;

		public static void ShowInterstitial()
		{
			onShowInterstitial?.Invoke();
		}

		public static void ShowRewardedAd(bool watchedToEnd)
		{
			onRewardedAdEnd?.Invoke(watchedToEnd);
		}
	}
}
