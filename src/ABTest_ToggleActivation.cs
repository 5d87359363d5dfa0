/*
 * Binds a UI Toggle on the same object to one A/B test, so flipping the toggle sets the test's
 * ActivateTest, and fills a label with the test's cohort name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace UniMixPanel
{
	[ExecuteInEditMode]
	[AddComponentMenu("UniMixPanel/ABTest_ToggleActivation")]
	public class ABTest_ToggleActivation : MonoBehaviour 
	{
		public ABTestBase abTest;
		public Text label;
		public string labelText = "Enable XXX";
		private Toggle button;

		public Toggle Button
		{
			get { return button; }
		}

		void Awake()
		{
			UpdateLabel();
			// Edit mode still refreshes the label, but the Toggle is only read and wired while
			// playing.
			if(!Application.isPlaying)
				return;

			button = GetComponent<Toggle>();
			button.isOn = abTest.ActivateTest;
			button.onValueChanged.AddListener(OnValueChange);
		}

		void OnDestroy()
		{
			if(button != null)
			{
				button.onValueChanged.RemoveListener(OnValueChange);
			}
		}

		void UpdateLabel()
		{
			label.text = labelText.Replace("XXX", abTest.cohort.cohortName);
		}

		void OnValueChange(bool value)
		{
			abTest.ActivateTest = value;
		}
	}
}
