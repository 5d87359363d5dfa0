/*
 * Groups several A/B tests under one: starting this test switches every listed test on, and ending
 * it switches them all off.
 */
using UnityEngine;
using System.Collections.Generic;

namespace UniMixPanel
{
	[AddComponentMenu("UniMixPanel/ABTestUnion")]
	public class ABTestUnion : ABTestBase 
	{
		public List<ABTestBase> abTests;

		protected override void OnTestStart()
		{
			foreach(ABTestBase abTest in abTests)
			{
				abTest.ActivateTest = true;
			}
		}

		protected override void OnTestEnd()
		{
			foreach(ABTestBase abTest in abTests)
			{
				abTest.ActivateTest = false;
			}
		}
	}
}
