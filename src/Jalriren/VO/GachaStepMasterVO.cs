/*
 * One gacha step's weighted item pool; total_weight sums weights, e.g. 70+25+5 gives 100.
 */
using UnityEngine;
using System.Collections.Generic;
using UniLinq;

namespace Jalriren.VO
{
	public class GachaStepMasterVO 
	{

		public int step_count;
		
		public List<GachaItemMasterVO> gacha_item_masters;

		public int total_weight {
			get {
				return gacha_item_masters.Sum(a=>a.weight);
			}
		}

	}
}
