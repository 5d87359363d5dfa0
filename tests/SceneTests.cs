using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using GameFramework;
using GameFramework.SimpleGame;
using mixpanel;
using UniAds;
using UniPurchase.RemoveAds;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

namespace UniMixPanel.Tests
{
	/// <summary>
	/// Builds its objects as the example does and drives them through the replacements; the
	/// stand-ins hold static state, so all tests are in this one class and run one at a time.
	/// </summary>
	public class SceneTests : IDisposable
	{
		/// <summary>
		/// Quit empties this list, so a test can launch again after quitting, and Dispose destroys
		/// only what is left.
		/// </summary>
		private readonly List<GameObject> scene = new List<GameObject>();

		public SceneTests()
		{
			ClearSavedAndSent();
			PurchaseRemoveAdsManager.storeAnswersPaid = false;
			Application.isPlaying = true;
		}

		static void ClearSavedAndSent()
		{
			PlayerPrefs.DeleteAll();
			Mixpanel.events.Clear();
			Mixpanel.people.properties.Clear();
		}

		public void Dispose()
		{
			Quit();
		}

		/// <summary>
		/// Quit stands for quitting the app: each object gets OnDestroy, in the order it was made.
		/// </summary>
		void Quit()
		{
			foreach(GameObject gameObject in scene)
				UnityEngine.Object.DestroyImmediate(gameObject);
			scene.Clear();
		}

		T Add<T>() where T : Component, new()
		{
			GameObject gameObject = new GameObject();
			scene.Add(gameObject);
			return gameObject.AddComponent<T>();
		}

		ABTestUnion AddTest(string cohortName, bool forced = false, params ABTestBase[] abTests)
		{
			ABTestUnion abTest = Add<ABTestUnion>();
			abTest.cohort = new Cohort { cohortName = cohortName, editor_forceCohortSelection = forced };
			abTest.abTests = new List<ABTestBase>(abTests);
			return abTest;
		}

		/// <summary>
		/// The production token "token" differs from the debug token, so tests can tell which one
		/// an event carries. The component is returned so a test can check enabled.
		/// </summary>
		Mixpanel Launch(bool debug, float defaultCohortProbability, params ABTestBase[] abTests)
		{
			Mixpanel mixpanelComponent = Add<Mixpanel>();
			mixpanelComponent.token = "token";
			MixPanelManager manager = mixpanelComponent.gameObject.AddComponent<MixPanelManager>();
			manager.mixpanel = mixpanelComponent;
			manager.debug = debug;
			manager.debugProductionToken = "debug-token";
			// Both probabilities get the same value, so a draw does not depend on the debug flag.
			manager.debug_defaultCohortProbability = manager.defaultCohortProbability = defaultCohortProbability;
			manager.abTests = new List<ABTestBase>(abTests);
			mixpanelComponent.gameObject.SendMessage("Awake");
			mixpanelComponent.gameObject.SendMessage("Start");
			return mixpanelComponent;
		}

		/// <summary>
		/// ConfirmGameOver raises onGameOverConfirmed before Game.GameOver. No rewarded ad is shown
		/// here.
		/// </summary>
		static void PlayGame(int score, bool continueAndInterstitial)
		{
			Game.Instance.StartGame();
			ScoreManager.Instance.AddScore(score);
			if(continueAndInterstitial)
			{
				ContinueManager.Continue();
				AdsManager.ShowInterstitial();
			}
			ContinueManager.ConfirmGameOver();
		}

		static string[] EventNames()
		{
			return Mixpanel.events.Select(trackedEvent => trackedEvent.eventName).ToArray();
		}

		/// <summary>
		/// index picks the nth event with that name, counting from 0. The explicit string cast goes
		/// through Value.ToString with the invariant culture, so 10 reads as "10" and true as
		/// "True". ElementAt throws if there are too few events, and the indexer throws if the
		/// property is missing.
		/// </summary>
		static string Property(string eventName, string name, int index = 0)
		{
			return (string)Mixpanel.events.Where(trackedEvent => trackedEvent.eventName == eventName).ElementAt(index).properties[name];
		}

		static string Profile(string name)
		{
			// Throws KeyNotFoundException if the property was never set.
			return (string)Mixpanel.people.properties[name];
		}

		[Fact]
		public void DebugLaunchSwitchesOnTheForcedCohortWithoutADraw()
		{
			ABTestUnion red = AddTest("Red", true);
			ABTestUnion blue = AddTest("Blue");
			// Red is listed second and is still the one chosen; the debug launch leaves
			// UseMixPanel unset and sends only the debug token.
			Launch(true, 1f, blue, red);

			Assert.Equal("Red", PlayerPrefs.GetString("MixPanelManager_CohortName", null));
			Assert.True(red.ActivateTest);
			Assert.False(blue.ActivateTest);
			Assert.Equal(0, PlayerPrefs.GetInt("MixPanelManager_UseMixPanel", 0));
			Assert.All(Mixpanel.events, trackedEvent => Assert.Equal("debug-token", trackedEvent.token));
			Assert.Equal("Red", Property("First time app launched", "AB Test"));
		}

		[Fact]
		public void LaunchSwitchesOnTheSavedCohort()
		{
			ABTestUnion red = AddTest("Red");
			ABTestUnion blue = AddTest("Blue");
			// The cohort is saved before launch, so no draw should replace it.
			PlayerPrefs.SetString("MixPanelManager_CohortName", "Blue");
			Launch(false, 1f, red, blue);

			Assert.True(blue.ActivateTest);
			Assert.False(red.ActivateTest);
			Assert.Equal("token", Mixpanel.events[0].token);
			Assert.Equal("Blue", Property("First time app launched", "AB Test"));
		}

		[Fact]
		public void FirstLaunchDrawsTheGroupOnce()
		{
			Launch(false, 1f, AddTest("Red"));
			Assert.Equal(1, PlayerPrefs.GetInt("MixPanelManager_UseMixPanel", 0));
			Assert.Equal("Control", Property("First time app launched", "AB Test"));
			Quit();
			// The earlier state is not cleared, so -1 still gives Control: the first draw is
			// reused.
			Launch(false, -1f, AddTest("Red"));
			Assert.Equal("Control", Profile("AB Test"));

			ClearSavedAndSent();
			// On a fresh draw with -1, the Mixpanel component ends up disabled, and Track returns
			// early, so even a whole game records nothing.
			Mixpanel outside = Launch(false, -1f, AddTest("Red"));
			Assert.False(outside.enabled);
			Assert.Empty(Mixpanel.people.properties);
			PlayGame(5, true);
			Assert.Empty(Mixpanel.events);
			Quit();

			// Past the default group's band, each cohort takes the next one: 0 then 0.50 and 0.50.
			ClearSavedAndSent();
			ABTestUnion red = AddTest("Red");
			ABTestUnion blue = AddTest("Blue");
			// The draw is random, so the test only checks that the named cohort is the one
			// switched on.
			Launch(true, 0f, red, blue);
			string cohortName = PlayerPrefs.GetString("MixPanelManager_CohortName", null);
			Assert.Contains(cohortName, new[] { "Red", "Blue" });
			Assert.Equal(cohortName == "Red", red.ActivateTest);
			Assert.Equal(cohortName == "Blue", blue.ActivateTest);
		}

		[Fact]
		public void StartSendsTheFirstLaunchOnceAndSetsTheProfile()
		{
			PlayerPrefs.SetInt("MixPanelManager_GamePlayedCount", 3);
			PlayerPrefs.SetInt("ScoreManager_BestScore", 40);
			CultureInfo culture = CultureInfo.CurrentCulture;
			// th-TH uses the Thai Buddhist calendar, so a date formatted with the current culture
			// would not start with the UTC Gregorian year.
			CultureInfo.CurrentCulture = new CultureInfo("th-TH");
			Launch(false, 1f);
			CultureInfo.CurrentCulture = culture;
			string created = Profile("Created");
			Assert.StartsWith(DateTime.UtcNow.Year + "-", created);
			Assert.Equal("False", Profile("Ads removed"));
			Assert.Equal("3", Profile("Games played"));
			Assert.Equal("40", Profile("High score"));
			Quit();

			// The wait passes a whole second, so a rewritten Created stamp would differ. Quit does
			// not clear events, so a single entry shows the second launch sent none.
			Thread.Sleep(1100);
			Launch(false, 1f);
			Assert.Equal(new[] { "First time app launched" }, EventNames());
			Assert.Equal(created, Profile("Created"));
		}

		[Fact]
		public void GamePlayedCarriesWhatHappenedInTheGame()
		{
			Launch(false, 1f);
			// The best score starts at 0, so 10 beats it. The next game's 3 does not, and the High
			// score profile stays at 10. Duration is wall-clock time, so it is only checked to be
			// non-negative.
			PlayGame(10, true);
			Assert.Equal("10", Property("Game played", "Score"));
			Assert.True(float.Parse(Property("Game played", "Duration"), System.Globalization.CultureInfo.InvariantCulture) >= 0f);
			Assert.Equal("True", Property("Game played", "Rewarded video watched"));
			Assert.Equal("1", Property("Game played", "Game number"));
			Assert.Equal("True", Property("Game played", "High score beaten"));
			Assert.Equal("Control", Property("Game played", "AB Test"));
			Assert.Equal("True", Property("Game played", "Interstitial shown"));

			PlayGame(3, false);
			Assert.Equal("False", Property("Game played", "Rewarded video watched", 1));
			Assert.Equal("False", Property("Game played", "Interstitial shown", 1));
			Assert.Equal("False", Property("Game played", "High score beaten", 1));
			Assert.Equal("2", Property("Game played", "Game number", 1));
			Assert.Equal("2", Profile("Games played"));
			Assert.Equal("10", Profile("High score"));
		}

		[Fact]
		public void OnlyARewardedVideoWatchedToTheEndCounts()
		{
			Launch(false, 1f);
			// A rewarded ad not watched to the end leaves the count at 0 and sends no event.
			AdsManager.ShowRewardedAd(false);
			Assert.Equal("0", Profile("Rewarded video viewed"));
			AdsManager.ShowRewardedAd(true);
			Assert.Equal("1", Profile("Rewarded video viewed"));
			Assert.Equal(new[] { "First time app launched", "Rewarded Video Watched" }, EventNames());
			Assert.Equal("Life", Property("Rewarded Video Watched", "Type"));
		}

		[Fact]
		public void PurchaseIsSentOnlyWhenTheStoreAnswersPaid()
		{
			Launch(false, 1f);
			Product product = new Product { metadata = { localizedPriceString = "$1.99" } };
			// The store answers unpaid, so BuyRemoveAds returns before setting AdsRemoved or
			// raising its event.
			PurchaseRemoveAdsManager.BuyRemoveAds(product);
			Assert.DoesNotContain("Purchased", EventNames());

			PurchaseRemoveAdsManager.storeAnswersPaid = true;
			PurchaseRemoveAdsManager.BuyRemoveAds(product);
			Assert.Equal("True", Profile("Ads removed"));
			Assert.Equal("$1.99", Property("Purchased", "Price"));
		}

		[Fact]
		public void DestroyedManagerHearsNoMoreGameEvents()
		{
			Launch(false, 1f);
			Quit();
			// Only the launch event from before Quit stays recorded.
			PlayGame(5, true);
			AdsManager.ShowRewardedAd(true);
			Assert.Equal(new[] { "First time app launched" }, EventNames());
		}

		[Fact]
		public void UnionSwitchesAllItsTests()
		{
			ABTestUnion red = AddTest("Red");
			ABTestUnion green = AddTest("Green");
			ABTestUnion union = AddTest("Union", false, red, green);
			union.ActivateTest = true;
			Assert.True(red.ActivateTest && green.ActivateTest);
			union.ActivateTest = false;
			Assert.False(red.ActivateTest || green.ActivateTest);
		}

		[Fact]
		public void ToggleShowsAndSwitchesItsTest()
		{
			ABTestUnion blue = AddTest("Blue");
			ABTest_ToggleActivation Bind()
			{
				Toggle toggle = Add<Toggle>();
				ABTest_ToggleActivation toggleActivation = toggle.gameObject.AddComponent<ABTest_ToggleActivation>();
				toggleActivation.abTest = blue;
				toggleActivation.label = toggle.gameObject.AddComponent<Text>();
				toggle.gameObject.SendMessage("Awake");
				return toggleActivation;
			}

			// In edit mode, Awake still writes the label but leaves Button null.
			Application.isPlaying = false;
			ABTest_ToggleActivation inEditor = Bind();
			Assert.Equal("Enable Blue", inEditor.label.text);
			Assert.Null(inEditor.Button);

			Application.isPlaying = true;
			// Blue is on before binding, so the new toggle starts on.
			blue.ActivateTest = true;
			Toggle button = Bind().Button;
			Assert.True(button.isOn);
			button.isOn = false;
			Assert.False(blue.ActivateTest);
			UnityEngine.Object.DestroyImmediate(button.gameObject);
			// The stub Toggle still invokes onValueChanged after its object is destroyed, so this
			// checks that Blue no longer follows it.
			button.isOn = true;
			Assert.False(blue.ActivateTest);
		}

		[Fact]
		public void CohortGivesTheOddsOfItsMode()
		{
			Cohort cohort = new Cohort();
			// The odds for the true and false arguments are 0.50 and 0.05.
			Assert.Equal(0.50f, cohort.GetInCohortProbability(true));
			Assert.Equal(0.05f, cohort.GetInCohortProbability(false));
		}
	}
}
