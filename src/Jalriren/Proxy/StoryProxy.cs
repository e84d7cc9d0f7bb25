/*
 * Loads story data into shared state on App.core and fetches one story's scenes.
 * LoadGameStartStory and LoadFunctionStories store their results on App.core and always invoke the
 * callback. StoryScenes hands its built StoryVO straight to the callback.
 */
using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;
using UnityEngine;
using Jalriren.SceneController;
using System.Linq;

namespace Jalriren.Proxy
{
	public class StoryProxy : BaseProxy
	{
		public StoryProxy()
		{
		}
		
		public void LoadGameStartStory (Action callback)
		{
			loader.GetJSON ("/api/stories/game_start_story.json", null, (JsonData json) => {
				// Without a story key, the previously stored start story is kept.
				if (json.Keys.Contains ("story")) {
					App.core.gameStartStoryVO = BuildStoryVO (json ["story"]);
				}
				callback ();
			});
		}
		
		public void LoadFunctionStories (Action callback)
		{
			loader.GetJSON ("/api/stories/function_stories.json", null, (JsonData json) => {
				if (json.Keys.Contains ("stories")) {
					// The list is replaced, not appended to, whenever the stories key exists.
					App.core.functionStoryVOs = new List<StoryVO>();
					for(var i = 0; i < json["stories"].Count; i++){
						App.core.functionStoryVOs.Add(BuildStoryVO(json["stories"][i]));
					}
				}
				callback ();
			}); 
		}
		
		public void StoryScenes(int code, Action<StoryVO> callback){
			loader.GetJSON ("/api/stories/" + code + ".json", null, (JsonData json) => {
				// reward_power is read from the top level of the response, beside story.
				callback (UpdateStoryScenes(json["story"], (int)json["reward_power"]));
			});
		}
		
		public List<StoryVO> BuildStoryVOs(JsonData json){
			List<StoryVO> storyVOs = new List<StoryVO> ();
			
			for (var i = 0; i < json.Count; i++) {
				storyVOs.Add(BuildStoryVO (json[i]));
			}

			return storyVOs;
		}
		
		private StoryVO UpdateStoryScenes(JsonData json, int reward_power){
			StoryVO storyVO = BuildStoryVO (json);
			storyVO.reward_power = reward_power;
			SceneVO sceneVO = null;
			if (json.Keys.Contains ("scenes")) {
				storyVO.sceneVOs = new List<SceneVO>();
				for(var i = 0; i < json["scenes"].Count; i++){
					sceneVO = new SceneVO();
					json2vo(sceneVO, json["scenes"][i]);
					storyVO.sceneVOs.Add(sceneVO);
					// Each scene is stored first, then has the player name substituted and its
					// command extracted, in that order.
					sceneVO.ReplacePlayerName ();
					sceneVO.ExtractCommand ();
				}
			}
			return storyVO;
		}
	}
}
