/*
 * Fills an enemy details window from the enemy unit master and lists the areas where that enemy
 * appears. Each list item gets OnClickCloseButton, so picking an area closes this window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
	public class EnemyDetalisWindow : WindowBase
	{
		[SerializeField] private EnemyUnitIcon _enemyUnitIcon;
		[SerializeField] private EnemyResistance _enemyResistance;
		[SerializeField] private Text _enemyNameText;
		[SerializeField] private Text _enemyKindText;
		[SerializeField] private Text _enemyInfoText;
		[SerializeField] private GameObject _enemyPopAreaListItem;
		[SerializeField] private Transform _enemyPopAreaListParent;

		public void Initialize(int kindCode)
		{
			var enemyUnitMaster = MasterVO.Instance.EnemyUnitMasterDic[kindCode];
			_enemyUnitIcon.Initialize(enemyUnitMaster);
			_enemyNameText.text = enemyUnitMaster.name;
			// tribe_kind indexes the tribe label table.
			_enemyKindText.text = "種族: " + GameInfoVO.TRIBE_KIND_LABEL[enemyUnitMaster.tribe_kind];
			_enemyResistance.Initialize(enemyUnitMaster);
			_enemyInfoText.text = enemyUnitMaster.description;
			var enemyPopAreaMasters = CreateEnemyPopAreaMaster(kindCode);
			foreach(var master in enemyPopAreaMasters)
			{
				var enemyPopAreaListItem = Instantiate(_enemyPopAreaListItem).GetComponent<EnemyPopAreaListItem>();
				enemyPopAreaListItem.transform.SetParent(_enemyPopAreaListParent);
				enemyPopAreaListItem.Initialize(master, OnClickCloseButton);
			}
		}

		private List<AreaMasterVO> CreateEnemyPopAreaMaster(int enemyCode)
		{
			var result = new List<AreaMasterVO>();
			// Walks every area master in order; after the filters below, an area is added when any
			// of its enemy groups holds the enemy.
			foreach (var areaMaster in MasterVO.Instance.AreaMasterVOs)
			{
				/* 重複したエリアは除く */
				if (areaMaster.region_kind == (int)RegionMasterVO.KIND.TOWER && result.Where(a => a.region_code == areaMaster.region_code).ToList().Count > 0)
				{
					continue;
				}

				if (areaMaster.region_kind == (int)RegionMasterVO.KIND.CHAR)
				{
					continue;
				}

				var regionMaster = MasterVO.Instance.RegionMasterDic[areaMaster.region_code];
				// 即戦闘エリアは除く
				if (areaMaster.region_kind != (int)RegionMasterVO.KIND.TOWER && areaMaster.isInstantBattleArea)
				{
					continue;
				}
				// 開催外のイベントは除く
				if (areaMaster.region_kind == (int)RegionMasterVO.KIND.EVENT && !(MasterVO.Instance.EventMasterDic[regionMaster.event_code].isOpen))
				{
					continue;
				}
				foreach (var enemyGroupCode in areaMaster.enemy_group_codes)
				{
					/* 敵がグループにいた場合 */
					if (MasterVO.Instance.EnemyGroupMasterDic[enemyGroupCode].enemy_unit_codes.Contains(enemyCode))
					{
						result.Add(areaMaster);
						// Stops at the first matching group, so an area is added at most once.
						break;
					}
				}
			}
			return result;
		}

		public void OnClickCloseButton()
		{
			AnimationClose(null);
		}
	}
}
