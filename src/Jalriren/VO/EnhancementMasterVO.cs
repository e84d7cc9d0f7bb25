/*
 * Master row for one shikihime enhancement level: power, resulting status and required items.
 */
using System;
using System.Collections.Generic;

namespace Jalriren.VO
{
	[Serializable]
	public class EnhancementMasterVO 
	{

		public int id;

		public int code;
        
		public int shikihime_code;
        
		public int level;
        
		public int power;
        
		public StatusVO statusVO;

		public List<EnhanceItemVO> requireItemVOs;

	}
}
