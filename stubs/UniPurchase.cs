// Stand-in for the store, which answers unpaid: nothing is bought unless a test's own call sets
// PurchaseRemoveAdsManager.storeAnswersPaid.
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace UniPurchase.RemoveAds
{
	public class RemoveAdsManager
	{
		public static readonly RemoveAdsManager Instance = new RemoveAdsManager();

		private static string adsRemoved_keySave = "RemoveAdsManager_AdsRemoved";

		/// <summary>
		/// False while nothing was paid.
		/// </summary>
		public bool AdsRemoved
		{
			get { return PlayerPrefs.GetInt(adsRemoved_keySave, 0) == 1; }
			internal set { PlayerPrefs.SetInt(adsRemoved_keySave, value ? 1 : 0); }
		}
	}

	public static class PurchaseRemoveAdsManager
	{
		/// <summary>
		/// Only a test sets this; the example never does.
		/// </summary>
		public static bool storeAnswersPaid;

		public static event Action<Product> onRemoveAdsPurchased;

		public static void BuyRemoveAds(Product product)
		{
			if(!storeAnswersPaid)
				return;
			RemoveAdsManager.Instance.AdsRemoved = true;
			onRemoveAdsPurchased?.Invoke(product);
		}
	}
}
