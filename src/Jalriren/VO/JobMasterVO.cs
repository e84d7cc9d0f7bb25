/*
 * Holds one job master row; base_job_attribute_code reuses JobAttributeMasterVO.GetBaseCode, so a
 * code of 30007 gives base 3.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

namespace Jalriren.VO
{
	/// <summary>職マスターVO</summary>
	[Serializable]
	public class JobMasterVO
	{
		
		public int code;
		public int exp_group;
		public int job_attribute_code;
		public int attribute_kind;
		public int kind;
		public int rarity;
		public int shikihime_code;
		public List<int> active_ability_codes;
		
		/// <summary>職属性コードから基礎となっている職属性コードを取得する</summary>
		public int base_job_attribute_code
		{
			get {return JobAttributeMasterVO.GetBaseCode(job_attribute_code);}
		}
	}
}
