/*
 * Places each install into a default group, one A/B cohort or neither, then reports analytics to
 * Mixpanel only for users in a group. OnAwake builds the cohort lookups from abTests, draws the
 * group once and stores it in PlayerPrefs, then either activates the chosen cohort's test or
 * disables Mixpanel and destroys its own object. OnStart sends profile properties and subscribes
 * to continue, ad and purchase events; OnAwakeEnd unsubscribes the same handlers. Each handler
 * updates persisted counters or per-game flags and sends events tagged with the cohort name, or
 * "Control" when no cohort matches.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.SimpleGame;
using UniAds;
using UniPurchase.RemoveAds;
using UnityEngine.Purchasing;

namespace UniMixPanel
{
	[AddComponentMenu("UniMixPanel/MixPanelManager")]
	public class MixPanelManager : GameBehaviour 
	{
		public mixpanel.Mixpanel mixpanel;
		public bool debug;
		public string debugProductionToken;

		private bool continueUsed = false; 	// flag to check that a continue has been used
		private bool interstitialShown = false; 	// flag to check that at least an interstitial was shown during the game

		/// <summary>
		/// Order matters: cohorts are tried in this order during selection, and each cohort name
		/// must be unique because it is a dictionary key.
		/// </summary>
		public List<ABTestBase> abTests;

		public float debug_defaultCohortProbability = 0.50f;
		public float defaultCohortProbability = 0.05f;

		private List<Cohort> cohorts = new List<Cohort>();
		public HashSet<string> cohortNames = new HashSet<string>();
		public Dictionary<string, ABTestBase> abTestsByCohortName = new Dictionary<string, ABTestBase>();

		private static string cohortName_keySave = "MixPanelManager_CohortName";
		private static string isInDefaultCohort_keySave = "MixPanelManager_UseMixPanel";
		private static string haveChosenIfUseMixPanel_keySave = "MixPanelManager_HaveChosenIfUseMixPanel";
		private static string firstTimeAppLaunch_keySave = "MixPanelManager_FirstTimeAppLaunch";
		private static string gamePlayedCount_keySave = "MixPanelManager_GamePlayedCount";
		private static string rewardedAdViewedCount_keySave = "MixPanelManager_RewardedAdViewedCount";
		
		/// <summary>
		/// Persisted across launches; returns an empty string when nothing was stored.
		/// </summary>
		public string CohortName
		{
			get { return PlayerPrefs.GetString(cohortName_keySave, string.Empty); }
			set
			{ 
				Debug.Log("MixPanelManager : CohortName = " + value);
				PlayerPrefs.SetString(cohortName_keySave, value); 
			}
		}
		
		private bool IsInACohort
		{
			get { return cohortNames.Contains(CohortName); }
		}
		
		/// <summary>
		/// Tag sent with every event: the stored cohort name when it belongs to a configured
		/// cohort, otherwise "Control".
		/// </summary>
		private string ABTestName
		{
			get
			{
				if(IsInACohort)
					return CohortName;
				return "Control";
			}
		}
		
		private bool IsInDefaultCohort
		{
			get { return PlayerPrefs.GetInt(isInDefaultCohort_keySave, 0) == 1; }
			set
			{
				Debug.Log("MixPanelManager : IsInDefaultCohort = " + value);
				PlayerPrefs.SetInt(isInDefaultCohort_keySave, value ? 1 : 0); 
			}
		}
		
		/// <summary>
		/// True for the default group or a known cohort; users in neither are dropped from tracking
		/// in OnAwake.
		/// </summary>
		private bool UseMixPanel
		{
			get 
			{
				if(IsInDefaultCohort) 
					return true;
				
				if(IsInACohort)
					return true;
				
				return false;
			}
		}
		
		private bool HaveChosenIfUseMixPanel
		{
			get { return PlayerPrefs.GetInt(haveChosenIfUseMixPanel_keySave, 0) == 1; }
			set
			{ 
				PlayerPrefs.SetInt(haveChosenIfUseMixPanel_keySave, value ? 1 : 0); 
			}
		}
		
		/// <summary>
		/// Defaults to true, so a missing key means the first launch has not been recorded yet.
		/// </summary>
		private bool FirstTimeAppLaunched
		{
			get { return PlayerPrefs.GetInt(firstTimeAppLaunch_keySave, 1) == 1; }
			set
			{ 
				PlayerPrefs.SetInt(firstTimeAppLaunch_keySave, value ? 1 : 0); 
			}
		}       
		
		private int GamePlayedCount
		{
			get { return PlayerPrefs.GetInt(gamePlayedCount_keySave, 0); }
			set
			{ 
				PlayerPrefs.SetInt(gamePlayedCount_keySave, value); 
			}
		} 
		
		private int RewardedAdViewedCount
		{
			get { return PlayerPrefs.GetInt(rewardedAdViewedCount_keySave, 0); }
			set
			{ 
				PlayerPrefs.SetInt(rewardedAdViewedCount_keySave, value); 
			}
		} 


		
		private string DateNow
		{
			get 
			{
				// Invariant culture keeps the UTC timestamp format the same on every device
				// locale.
				return DateTime.UtcNow.ToString ("yyyy-MM-dd'T'HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
			}
		}

		private float InDefaultCohortProbability
		{
			get 
			{
				float result;

				if(debug)
					result = debug_defaultCohortProbability;
				else
					result = defaultCohortProbability;
				
				Debug.Log("MixPanelManager : InDefaultCohortProbability = " + result);			
				return result;
			}
		}

		#region GameBehaviour implementation

		protected override void OnGameStart ()
		{
			// Per-game flags reported by OnGameOverConfirmed are cleared at each new game.
			interstitialShown = false;
			continueUsed = false;
		}

		protected override void OnGameOver ()
		{
			// nothing
		}

		#endregion
		
		protected override void OnAwake ()
		{
			// feed dictionnary
			foreach(ABTestBase abTest in abTests)
			{
				cohorts.Add(abTest.cohort);
				cohortNames.Add(abTest.cohort.cohortName);
				// Dictionary.Add throws on a duplicate cohort name, so two tests sharing a name
				// fail here.
				abTestsByCohortName.Add(abTest.cohort.cohortName, abTest);
			}

			Debug.Log("MixPanelManager : OnAwake");
			Debug.Log("MixPanelManager : Debug : " + debug);
			
			if(debug)
			{
				// In debug, the first cohort marked as forced overwrites any stored choice on
				// every awake and skips the random draw below.
				foreach(Cohort cohort in cohorts)
				{
					if(cohort.IsCohortSelectionForced)
					{
						CohortName = cohort.cohortName;
						HaveChosenIfUseMixPanel = true;
						break;
					}
				}
			}
			
			// choose ab groups here and save
			if(!HaveChosenIfUseMixPanel)
			{
				// Once HaveChosenIfUseMixPanel is stored, later launches skip this draw and keep
				// their saved group.
				float selectProbability = UnityEngine.Random.Range(0f, 1f);	// random select
				float selectionThreshold = 0; // this value is calculated to be the cohortProbability of every cohorts.
				Debug.Log("MixPanelManager : Select Cohort : " + selectProbability);
				
				// The default group takes the first band, then each cohort the next one, in abTests order.
				bool isInDefaultCohort = SelectCohort(selectProbability, InDefaultCohortProbability, ref selectionThreshold);
				IsInDefaultCohort = isInDefaultCohort;
				if(!isInDefaultCohort)
				{
					// Example with default 0.05 and two cohorts at 0.05: a draw of 0.08 misses the
					// default band (0.05) and lands in the first cohort (threshold 0.10); a draw
					// of 0.5 exceeds 0.15 and stores no cohort name.
					foreach(Cohort cohort in cohorts)
					{
						if(SelectCohort(selectProbability, cohort.GetInCohortProbability(debug), ref selectionThreshold))
						{
							CohortName = cohort.cohortName;
							break;
						}
					}
				}
				
				// Set even when no band matched, so users left outside every band stay untracked
				// on later launches.
				HaveChosenIfUseMixPanel = true;
			}
			
			bool useMixPanel = UseMixPanel;
			
			Debug.Log("MixPanelManager : Must Use Mix Panel? = " + useMixPanel);
			
			if(useMixPanel)
			{
				Debug.Log("MixPanelManager : Use mix panel");
				
				if(debug)
				{
					Debug.Log("MixPanelManager : Mix panel debug mode : using debugProductionToken");
					// Debug builds send to the debugProductionToken project instead of the
					// configured token.
					mixpanel.token = debugProductionToken;
				}
				
				if(IsInACohort)
				{
					// Only cohort users get a test switched on here; default-group users get none
					// activated by this code.
					abTestsByCohortName[CohortName].ActivateTest = true;
				}
			}
			else
			{
				Debug.Log("MixPanelManager : Don't use mix panel, so destroy it");
				mixpanel.enabled = false;
				DestroyImmediate(gameObject);
			}
		}

		protected override void OnStart ()
		{
			Debug.Log("MixPanelManager : OnStart");

			// The flag is cleared before tracking, so the first-launch event, tagged with the
			// group, is sent only on the first run.
			if(FirstTimeAppLaunched)
			{
				FirstTimeAppLaunched = false;

				mixpanel.Value properties = new mixpanel.Value();
				properties["AB Test"] = ABTestName;
				Track("First time app launched", properties, new string[] {"AB Test"});
			}

			// SetOnce keeps the first recorded creation date on the profile; the other properties
			// are overwritten each launch with current values.
			SetPeople("Created", DateNow, true);
			SetPeople("Device", SystemInfo.deviceName);
			SetPeople("OS", SystemInfo.operatingSystem);
			SetPeople("App version", Application.version);
			SetPeople("Ads removed", RemoveAdsManager.Instance.AdsRemoved);
			SetPeople("Games played", GamePlayedCount);
			SetPeople("High score", ScoreManager.Instance.BestScore);
			SetPeople("Rewarded video viewed", RewardedAdViewedCount);
			SetPeople("AB Test", ABTestName);

			// These are static events; OnAwakeEnd removes these same handlers.
			ContinueManager.onContinue += OnContinue;
			ContinueManager.onGameOverConfirmed += OnGameOverConfirmed;

			AdsManager.onShowInterstitial += OnShowInterstitial;
			AdsManager.onRewardedAdEnd += OnRewardedAdEnd;

			PurchaseRemoveAdsManager.onRemoveAdsPurchased += OnRemoveAdsPurchased;
		}

		protected override void OnAwakeEnd ()
		{
			ContinueManager.onContinue -= OnContinue;
			ContinueManager.onGameOverConfirmed -= OnGameOverConfirmed;

			AdsManager.onShowInterstitial -= OnShowInterstitial;
			AdsManager.onRewardedAdEnd -= OnRewardedAdEnd;
			
			PurchaseRemoveAdsManager.onRemoveAdsPurchased -= OnRemoveAdsPurchased;
		}

		void OnRewardedAdEnd(bool success)
		{
			// Only completed rewarded views are counted and tracked.
			if(!success)
				return;

			// The count is persisted before sending, so the event and the profile carry the same
			// new total.
			int newCount = RewardedAdViewedCount;
			newCount++;
			RewardedAdViewedCount = newCount;

			mixpanel.Value properties = new mixpanel.Value();
			properties["Type"] = "Life";
			properties["AB Test"] = ABTestName;
			Track("Rewarded Video Watched", properties, new string[] {"Type", "AB Test"});

			SetPeople("Rewarded video viewed", newCount);
		}

		void OnContinue()
		{
			continueUsed = true;
		}

		void OnShowInterstitial()
		{
			interstitialShown = true;
		}

		void OnGameOverConfirmed()
		{
			// The first confirmed game reports Game number 1, since the stored count starts at 0.
			int newCount = GamePlayedCount;
			newCount++;
			GamePlayedCount = newCount;

			mixpanel.Value properties = new mixpanel.Value();
			properties["Score"] = ScoreManager.Instance.Score;
			properties["Duration"] = Game.Instance.PlayTime;
			// Reports whether a continue was used this game, as set by OnContinue.
			properties["Rewarded video watched"] = continueUsed;
			properties["Game number"] = newCount;
			properties["High score beaten"] = ScoreManager.Instance.HighScoreBeaten;
			properties["AB Test"] = ABTestName;
			properties["Interstitial shown"] = interstitialShown;
			Track("Game played", properties, new string [] {"Score", "Duration", "Rewarded video watched", "Game number", "High score beaten", "AB Test", "Interstitial shown"});

			SetPeople("Games played", newCount);
			SetPeople("High score", ScoreManager.Instance.BestScore);
			SetPeople("Last game played", DateNow);
		}

		void OnRemoveAdsPurchased(Product product)
		{
			SetPeople("Ads removed", true);

			mixpanel.Value properties = new mixpanel.Value();
			properties["Item"] = "no ads";
			// The price is the store's localized display string, not a numeric amount.
			properties["Price"] = product.metadata.localizedPriceString;
			properties["AB Test"] = ABTestName;
			Track("Purchased", properties, new string[] {"Item", "Price", "AB Test"});
		}

		void SetPeople(string property, mixpanel.Value value, bool setOnlyOnce = false)
		{
			Debug.Log("SetPeople " + (setOnlyOnce ? "(onlyOnce)" : string.Empty) + " | " + property + " = " + (string)value);
			// setOnlyOnce switches to SetOnce, which leaves an existing profile value untouched.
			if(setOnlyOnce)
				global::mixpanel.Mixpanel.people.SetOnce(property, value);
			else
				global::mixpanel.Mixpanel.people.Set(property, value);
		}

		void Track(string name, mixpanel.Value properties, string[] propertyNames = null)
		{		
			// propertyNames only selects what is logged; the whole properties value is sent to
			// Mixpanel.
			LogTrack(name, properties, propertyNames);
			global::mixpanel.Mixpanel.Track(name, properties);
		}

		void LogTrack(string name, mixpanel.Value properties, string[] propertyNames)
		{
			string log = "MixPanelManager : TrackEvent : " + name;
			// With no names given, only the event name is logged.
			if(propertyNames != null)
			{
				foreach(string propertyName in propertyNames)
				{
					log += " | " + propertyName + " = " + (string)properties[propertyName];
				}
			}
			Debug.Log(log);
		}

		private bool SelectCohort(float selectProbability, float cohortProbability, ref float selectionThreshold)
		{
			// The threshold accumulates across calls, so each band starts where the previous one
			// ended; a draw at or below the running total selects the band.
			selectionThreshold += cohortProbability;
			if(selectProbability <= selectionThreshold)
				return true;
			return false;
		}
	}
}
