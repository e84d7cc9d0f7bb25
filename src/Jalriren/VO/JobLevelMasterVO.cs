/*
 * Plain master row linking a job level within an experience group to its next_exp value.
 */
using UnityEngine;
using System;

namespace Jalriren.VO
{
	/// <summary>職レベルマスターVO</summary>
	[Serializable]
	public class JobLevelMasterVO
	{
		public int code;
		public int exp_group;
		public int level;
		public int next_exp;
	}
}
