/*
 * Lists the player's character regions. UpdateCharMapList refreshes the sort labels, passes
 * charRegions through the optional unit filter, and rebuilds the scroll view, which does the
 * sorting itself. The filter, the sort window and the ascending button each call UpdateCharMapList
 * with no arguments. The scroll view then keeps the click handler it was given earlier. Clicking
 * an item runs the caller's handler, sets the map module's _charMapScreenOn flag and calls
 * onReturnClick.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using System;
using Scenes.Shared;
using Scenes.WorldMap.CharMapsList;

namespace Scenes.WorldMap
{
	public class CharMapSelectScreen : ScreenBase
	{
		[SerializeField]
		CharMapsListScrollView _charMapsListScrollView;
		[SerializeField]
		GameObject _regionSortWindowPrefab;
		[SerializeField]
		UnitFilterList _unitFilter;
		MapModule _worldMapModule;

		[SerializeField]
		Text	_sortText;
		[SerializeField]
		Text	_ascendingText;

		public void Initialize(Action<RegionVO> onClickCharMapList, UnitVO requiredUnitVO = null, MapModule mapModule = null)
		{
			_worldMapModule	= mapModule;

			if (_unitFilter != null)
			{
				_unitFilter.Initialize( () =>
				{
					UpdateCharMapList();
				});
			}

			UpdateCharMapList(requiredUnitVO, onClickCharMapList);

			// This is the same tutorial 104 that CharMapSceneController.Load shows. Each place
			// shows it only while it is still locked.
			if (!App.core.playerVO.IsUnlockTutorial(104))
			{
                TutorialPlayer.Instance.SetNotTouchModal(true);
                AppProxy.Instance.tutorialProxy.Show(104, tutorialVO =>
			    {
			        TutorialPlayer.Instance.Init(tutorialVO);
			    }, () =>
			    {
			        TutorialPlayer.Instance.SetNotTouchModal(false);
			    });
			}
		}

		public void UpdateCharMapList(UnitVO requiredUnitVO = null, Action<RegionVO> onClickCharMapList = null)
		{
			RegionSortWindow.SetSortText(_sortText, _ascendingText);
			var regions	= _unitFilter != null ? _unitFilter.GetFilteredList(App.core.playerVO.charRegions) : App.core.playerVO.charRegions;
			if (onClickCharMapList != null)
			{
				// The caller's handler runs first, then this screen's own click handling.
				_charMapsListScrollView.Init(vo => { onClickCharMapList(vo); OnclickCharMapListItem(); }, true, regions);
			}
			else
			{
				_charMapsListScrollView.Init(null, true, regions);
			}

			if (requiredUnitVO != null)
			{
				// Scrolls to the region whose unit id matches. If no entry matches, nothing moves.
				_charMapsListScrollView.SetScrollPos(requiredUnitVO.id);
			}
		}


		#region onClick event
		public void OnClickSortAcsendingButton()
		{
			RegionSortWindow.SortAcsendingChange();
			UpdateCharMapList();
		}


		public void OnClickSortButton()
		{
			var regioinSortWindow	= GameObject.Instantiate(_regionSortWindowPrefab).GetComponent<RegionSortWindow>();
			regioinSortWindow.Initialize( () =>
			{
				UpdateCharMapList();
			});

			WindowManager.OpenWithModal(regioinSortWindow);

		}


		#endregion

		public void OnclickCharMapListItem()
		{
			// The flag is set before onReturnClick and set again afterwards if the current scene
			// is WorldMap.
			if (_worldMapModule != null)
			_worldMapModule._charMapScreenOn	=	true;

			

			onReturnClick();
			if (App.sceneLoader.currentSceneName.Equals(SceneName.WorldMap) && _worldMapModule != null){
				_worldMapModule._charMapScreenOn	=	true;		
			}			
		}

		#region Dispose

		protected override void Dispose()
		{
			base.Dispose();
			// After base disposal, the screen destroys its own GameObject.
			GameObject.Destroy(gameObject);
		}
		#endregion

	}
}
