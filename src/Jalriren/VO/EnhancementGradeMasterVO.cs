/*
 * Master row linking an enhancement level to a grade and its maximum key ring count.
 */
using System;
using UnityEngine;

namespace Jalriren.VO
{
	[Serializable]
	public class EnhancementGradeMasterVO
	{
		public enum SOUL_GRADE_COLOR
		{
			WHITE = 0,
			BRONZE = 1,
			SILVER = 2,
			GOLD = 3,
			PURPLE = 4,
			RAINBOW = 5,
			NONE = 6,
		}

		public int level;
		
		public int grade;

		public int max_key_ring_count;
    }
}
