/*
 * Stopper entry: step and repeat counts with a display description.
 */
using System;

namespace Jalriren.VO
{
	[Serializable]
	public class GachaStopperMasterVO 
	{
		public int step_count;
		public int repeat_count;
		public string description; //針万本

	}
}
