/*
 * Holds one cohort's name, an editor flag forcing its selection, and two chances of a user landing
 * in it, one of them used in debug mode.
 */
using UnityEngine;

namespace UniMixPanel
{
	[System.Serializable]
	public class Cohort  
	{
		public string cohortName;
		public bool editor_forceCohortSelection;

		[SerializeField]
		private float inCohortProbability = 0.05f;

		[SerializeField]
		private float debug_inCohortProbability = 0.50f;

		public bool IsCohortSelectionForced
		{
			get 
			{
				Debug.Log("Cohort : IsCohortSelectionForced = " + editor_forceCohortSelection);
				return editor_forceCohortSelection;
			}
		}

		public float GetInCohortProbability(bool debug)
		{
			float result;

			// With the field defaults, debug returns 0.50 and normal returns 0.05.
			if(debug)
				result = debug_inCohortProbability;
			else
				result = inCohortProbability;
			
			Debug.Log("MixPanelManager : Cohort : " + cohortName + " : inCohortProbability = " + result);			
			return result;
		}
	}
}
