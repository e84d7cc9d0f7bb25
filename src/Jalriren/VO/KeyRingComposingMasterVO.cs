/*
 * Plain row pairing a key ring code with a passive ability code and its weight.
 */
using UnityEngine;
using System;

namespace Jalriren.VO
{
	/// <summary>キーリング錬成用テーブルマスターVO</summary>
	[Serializable]
	public class KeyRingComposingMasterVO
	{
		public int key_ring_code;
		public int passive_ability_code;
		public int weight;
	}
}
