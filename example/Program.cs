// Does the engine's part for one scene: builds it as a user sets it up in the editor, wakes and
// starts its objects, plays one game, then quits by destroying them.
using System;
using System.Collections.Generic;
using GameFramework;
using GameFramework.SimpleGame;
using UniAds;
using UniMixPanel;
using UniPurchase.RemoveAds;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;

namespace UniMixPanelExample
{
	/// <summary>
	/// AddTest adds an ABTestUnion to the given object, with a new Cohort named cohortName whose
	/// forced flag is editor_forceCohortSelection; the params tests are copied into a new list, so
	/// the union keeps its own list.
	/// </summary>
	public static class Program
	{
		static ABTestUnion AddTest(GameObject gameObject, string cohortName, bool forced, params ABTestBase[] abTests)
		{
			ABTestUnion abTest = gameObject.AddComponent<ABTestUnion>();
			abTest.cohort = new Cohort { cohortName = cohortName, editor_forceCohortSelection = forced };
			abTest.abTests = new List<ABTestBase>(abTests);
			return abTest;
		}

		public static void Main()
		{
			GameObject redObject = new GameObject();
			// Red is the forced cohort, and Blue lists Red among its tests.
			ABTestUnion red = AddTest(redObject, "Red", true);
			GameObject blueObject = new GameObject();
			ABTestUnion blue = AddTest(blueObject, "Blue", false, red);

			GameObject toggleObject = new GameObject();
			// SendMessage reaches components in the order they were added, so the Toggle and Text
			// exist before the activation component gets Awake.
			Toggle toggle = toggleObject.AddComponent<Toggle>();
			Text label = toggleObject.AddComponent<Text>();
			ABTest_ToggleActivation toggleActivation = toggleObject.AddComponent<ABTest_ToggleActivation>();
			toggleActivation.abTest = blue;
			toggleActivation.label = label;

			GameObject managerObject = new GameObject();
			// Mixpanel goes on before MixPanelManager, so its Awake makes it the awake instance
			// before the manager's Awake runs.
			mixpanel.Mixpanel mixpanelComponent = managerObject.AddComponent<mixpanel.Mixpanel>();
			mixpanelComponent.token = "production-token";
			MixPanelManager manager = managerObject.AddComponent<MixPanelManager>();
			manager.mixpanel = mixpanelComponent;
			manager.debug = true;
			manager.debugProductionToken = "debug-token";
			manager.abTests = new List<ABTestBase> { red, blue };

			GameObject[] scene = { redObject, blueObject, toggleObject, managerObject };
			// Every object gets Awake before any gets Start; the stub's SendMessage finds private
			// methods and those declared in base classes by reflection.
			foreach(GameObject gameObject in scene)
				gameObject.SendMessage("Awake");
			foreach(GameObject gameObject in scene)
				gameObject.SendMessage("Start");
			Console.WriteLine("Example : label = " + label.text);

			Game.Instance.StartGame();
			// With PlayerPrefs starting empty, the best score is 0: 12 beats it and is saved, then
			// 12 + 5 = 17 is saved as the new best.
			ScoreManager.Instance.AddScore(12);
			AdsManager.ShowRewardedAd(true);
			ContinueManager.Continue();
			ScoreManager.Instance.AddScore(5);
			AdsManager.ShowInterstitial();
			ContinueManager.ConfirmGameOver();

			// storeAnswersPaid is false here, so BuyRemoveAds returns at once: AdsRemoved stays
			// false and onRemoveAdsPurchased is not raised.
			PurchaseRemoveAdsManager.BuyRemoveAds(new Product { metadata = { localizedPriceString = "$1.99" } });

			// Going from the false default to true invokes onValueChanged(true).
			toggle.isOn = true;
			Console.WriteLine("Example : toggle on : Blue = " + blue.ActivateTest + ", Red = " + red.ActivateTest);

			foreach(GameObject gameObject in scene)
				UnityEngine.Object.DestroyImmediate(gameObject);

			Console.WriteLine("Example : events");
			// Events and the profile are held in static collections, so they can still be read
			// after every component is destroyed.
			foreach(mixpanel.TrackedEvent trackedEvent in mixpanel.Mixpanel.events)
				Console.WriteLine("  " + trackedEvent.eventName + " [" + trackedEvent.token + "] " + trackedEvent.properties);
			Console.WriteLine("Example : profile");
			foreach(KeyValuePair<string, mixpanel.Value> property in mixpanel.Mixpanel.people.properties)
				Console.WriteLine("  " + property.Key + " = " + property.Value);
		}
	}
}
