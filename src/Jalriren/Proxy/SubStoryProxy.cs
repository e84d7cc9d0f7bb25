/*
 * Fetches one sub-story by code and caches it in the player's sub_stories, replacing any entry
 * under that code, before the optional callback runs.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;

namespace Jalriren.Proxy
{
	public class SubStoryProxy : BaseProxy
	{
		public SubStoryProxy()
		{
		}
		public void EnterSubStory( int code, Action<SubStoryVO> callback ){
			loader.GetJSON ("/api/sub_stories/" + code + ".json", null, (JsonData json) => {
				SubStoryVO vo = new SubStoryVO();
				json2vo (vo, json);
				if ( App.core.playerVO.sub_stories.ContainsKey(code) ){
					App.core.playerVO.sub_stories[code] = vo;
				} else {
					App.core.playerVO.sub_stories.Add(code, vo);
				}
				if ( callback != null )
					callback( vo );
			}, showTips: true);
		}
	}
}
