/*
 * Event list entry that loads its banner from the event's URL and reports that event when its
 * button is clicked.
 */
using System;
using Jalriren.VO;
using Jalriren.UI;
using UnityEngine;
using UnityEngine.UI;


namespace Scenes.WorldMap.EventMap
{
	public class EventListItem : MonoBehaviour
	{
		[SerializeField]
		WWWTexture _banner;
		
		[SerializeField]
		Button _button;
		
		public void Initialize(EventMasterVO masterVO, Action<EventMasterVO> onClick)
		{			
			
			_banner.SetTexture(masterVO.bannerURL);
			// Existing listeners are cleared first, so a reused item fires only the newest
			// handler.
			_button.onClick.RemoveAllListeners();
			_button.onClick.AddListener(() => onClick(masterVO));
            
		}

		public void Dispose()
		{
			_banner.Dispose();
		}
	}
}
