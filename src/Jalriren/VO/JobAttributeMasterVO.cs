/*
 * Holds one job attribute master row with its status values. GetBaseCode drops the lower four
 * digits by integer division, e.g. 23015 / 10000 = 2.
 */
using UnityEngine;
using System;

namespace Jalriren.VO
{
	/// <summary>職属性マスターVO。クラスランクごとに用意される役職GROW値。</summary>
	[Serializable]
	public class JobAttributeMasterVO
	{
		public int id;
		public int code;
		public int job_code;
		public int level;
		public int power;
		
		public StatusVO statusVO = new StatusVO();
		
		public static int GetBaseCode(int job_attribute_code)
		{
			return job_attribute_code / 10000;
		}
	}
}
