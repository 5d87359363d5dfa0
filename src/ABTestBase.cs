using UnityEngine;

namespace UniMixPanel
{
	/// <summary>
	/// Base of every A/B test: the test of a cohort runs while ActivateTest is true.
	/// </summary>
	public abstract class ABTestBase : MonoBehaviour
	{
		public Cohort cohort;
		private bool activateTest;

		/// <summary>
		/// Setting a new value starts or ends the test; setting the value it has does nothing.
		/// </summary>
		public bool ActivateTest
		{
			get { return activateTest; }
			set
			{
				if(activateTest == value)
					return;
				activateTest = value;
				Debug.Log("ABTestBase : " + cohort.cohortName + " : ActivateTest = " + value);
				if(value)
					OnTestStart();
				else
					OnTestEnd();
			}
		}

		protected abstract void OnTestStart();
		protected abstract void OnTestEnd();
	}
}
