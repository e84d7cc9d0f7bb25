/*
 * Holds one saved flag, is_disp, which starts as true.
 */
using UnityEngine;

namespace Jalriren.Core
{
	public class DispDropItemNum : SavableSingleton<DispDropItemNum>
	{
		public bool	is_disp	= true;
	}
}
