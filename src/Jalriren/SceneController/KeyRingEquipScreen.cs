/*
 * Lets a player view and change the key rings fitted to one unit's slots, MAX_EQUIP_KEYRING_NUM in
 * all. Initialize or OnClickUnitsListItem filters the player's key rings by unit id into a list
 * indexed by slot position. It then rebuilds one KeyRingEquipListItem per slot and locks slots
 * beyond the unit's allowed count. Tapping a slot opens KeyRingScreen for that position, and
 * tapping unequip calls the key ring proxy and rebuilds from the player's current key rings. While
 * this screen exists it shows the Image child of a scene object named KeyRingEquipScreenModal.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.VO;
using Jalriren.Core;
using System.Collections.Generic;
using Scenes.Shared;

namespace Jalriren.SceneController
{
    public class KeyRingEquipScreen : ScreenBase
    {
		/// <summary>
		/// 装備できるキーリングの数
		/// 将来的にユニットで変動するかもしれない
		/// </summary>
		public static int MAX_EQUIP_KEYRING_NUM = 6; 

		[SerializeField]GameObject _keyRingPrefab;
		[SerializeField]GameObject _keyRingList;

		UnitVO _unitVO;
		List<KeyRingVO> _keyRingVOs;
		List<KeyRingVO> _keyRingEquips = new List<KeyRingVO>();
		int _equipedKeyRingId = -1;
		
		Transform _keyRingEquipScreenModal;
		
		System.Action<UnitVO> _callback;

		[SerializeField]
		GameObject _keyRingScreenPrefab;

		private void Awake()
		{
			GameObject go = GameObject.Find("KeyRingEquipScreenModal");
			if (go != null)
			{
				_keyRingEquipScreenModal = go.transform.Find("Image");
			}

			if(_keyRingEquipScreenModal !=null)
				_keyRingEquipScreenModal.gameObject.SetActive(true);			
		}

		private void OnDestroy()
		{
			if (_keyRingEquipScreenModal != null)
			{
				_keyRingEquipScreenModal.gameObject.SetActive(false);
			}
		}
		
		public void Initialize(UnitVO unitVO, List<KeyRingVO> keyRingVOs, int equipedKeyRingId = -1, System.Action<UnitVO> callback = null)
		{
			// The callback is only replaced when one is given. The re-Initialize after unequipping
			// therefore keeps the earlier callback, and it also resets _equipedKeyRingId to -1 so
			// no drop animation replays.
			if (callback != null)
				_callback = callback;
			
			_equipedKeyRingId = equipedKeyRingId;
			_unitVO = unitVO;
			_keyRingVOs = keyRingVOs;

			CreateKeyRingEquips();
			CreateKeyRingEquipsList();

			if (_callback != null)
				_callback(unitVO);
			
		}

		public void OnClickUnitsListItem(UnitVO unitVO)
		{
			_unitVO = unitVO;
			CreateKeyRingEquips();
			CreateKeyRingEquipsList();				
		}

		/// <summary>
		/// 装備しているキーリングから装備キーリム作成
		/// </summary>
		private void CreateKeyRingEquips()
		{
			var equipKeyRings = _keyRingVOs.FindAll(x => x.unit_id == _unitVO.id);
			_keyRingEquips.Clear();

			// Pads to MAX_EQUIP_KEYRING_NUM nulls so empty slots keep their index. Each ring's
			// position must lie in 0..MAX_EQUIP_KEYRING_NUM-1, or the list indexer below throws.
			for (int i = 0; MAX_EQUIP_KEYRING_NUM > i; i++)
			{
				_keyRingEquips.Add(null);
			}

			foreach (var keyRing in equipKeyRings)
			{
				_keyRingEquips[keyRing.position] = keyRing;
			}
		}

		/// <summary>
		/// 装備しているキーリングの位置にアイコンを表示する
		/// </summary>
		private void CreateKeyRingEquipsList()
		{
			//装備中のキーリング表示を削除
			foreach (Transform n in _keyRingList.transform)
			{
				// Destroy takes effect at the end of the frame, so old items stay children until
				// then and new ones are appended after them.
				Destroy(n.gameObject);
			}
			int i = 0;

			foreach (var keyRingVO in _keyRingEquips)
			{
				//アイコンのPrefab作成
				var go_keyRing = Instantiate(_keyRingPrefab);
				var keyRingEquipListItem = go_keyRing.GetComponent<KeyRingEquipListItem>();
				AddOnClickInstallIcon(keyRingEquipListItem, i);
				if (keyRingVO != null)
				{
					AddOnClickUnEquipButton(keyRingEquipListItem, keyRingVO.id);
				}
				// A slot whose index is at or above max_key_ring_count is locked: with a max of 4,
				// slots 4 and 5 are locked.
				keyRingEquipListItem.Initialize(keyRingVO, (_unitVO.max_key_ring_count <= i) , i, _equipedKeyRingId);
				go_keyRing.transform.SetParent(_keyRingList.transform, false);
				i++;
			}
		}

		/// <summary>
		/// キーリングを装備するアイコンをタップしたときの挙動を設定
		/// </summary>
		/// <param name="keyRingEquipListItem"></param>
		/// <param name="i"></param>
		private void AddOnClickInstallIcon(KeyRingEquipListItem keyRingEquipListItem, int i)
		{
			//キーリングをタップしたら操作
			keyRingEquipListItem._keyRingImage.GetComponentInChildren<Button>().onClick.AddListener(() => OnClickKeyRingListItem(i, _keyRingEquips[i]));
			// Each lambda captures its own copy of the parameter i. The filled-slot handler reads
			// _keyRingEquips[i] at tap time, while this install handler passes no ring.
			keyRingEquipListItem._install.GetComponent<Button>().onClick.AddListener(() => OnClickKeyRingListItem(i));
		}

		/// <summary>
		/// キーリングを外すボタンのタップしたときの挙動を設定
		/// </summary>
		/// <param name="keyRingEquipListItem"></param>
		/// <param name="keyRing_id"></param>
		private void AddOnClickUnEquipButton(KeyRingEquipListItem keyRingEquipListItem, int keyRing_id)
		{
			// _unitVO.id is read when the button is tapped, not when the listener is added.
			keyRingEquipListItem._unEquipButton.GetComponent<Button>().onClick.AddListener(() => OnClickUnEquipButton(_unitVO.id, keyRing_id));
		}

		/// <summary>
		/// キーリングを外させる
		/// </summary>
		/// <param name="unit_id"></param>
		/// <param name="keyRing_id"></param>
		public void OnClickUnEquipButton(int unit_id, int keyRing_id)
		{
			App.proxy.keyRingProxy.UnEquipKeyRing(unit_id,keyRing_id, () =>
			{
				// Rebuilds from the player's key ring list after the proxy reports success.
				Initialize(_unitVO, App.core.playerVO.keyRings);
			}, null);		
		}

		/// <summary>
		/// キーリングを装着させる、外させる
		/// </summary>
		/// <param name="position"></param>
		/// <param name="keyRingVO"></param>
		public void OnClickKeyRingListItem(int position, KeyRingVO keyRingVO = null)
		{
			KeyRingScreen screen = Instantiate(_keyRingScreenPrefab).GetComponent<KeyRingScreen>();
			screen.Initialize(_unitVO, position, GetComponent<KeyRingEquipScreen>(), keyRingVO);
			ScreenManager.Open(screen, false, true, true, true);
		}
    }
}
