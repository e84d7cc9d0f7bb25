/*
 * One row in the room list. SetData copies a matching's boss, difficulty, owner, title, event flag
 * and barrier kind into the UI. It also computes the seconds left as left_sec minus the time since
 * receiveDate. Update counts that value down by frame time, and a text binding made in Initialize
 * displays it. A shared overlay marks the room as dissolved or full, and OnClick forwards the
 * matching to the callback only while that overlay is hidden.
 */
using System;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Util;
using UniRx;

namespace Scenes.Matching
{
    public class RoomListItem : MonoBehaviour
    {

        [SerializeField]
        private RequirePlayerLamps _playerLamp = default;
        [SerializeField]
        private RawImage _difficulutyImage = default;
        [SerializeField]
        private EnemyUnitIcon _enemyUnitIcon = default;
        [SerializeField]
        private Text _enemyUnitName = default;
        [SerializeField]
        private Text _restTimeText = default;
        [SerializeField]
        private Text _ownerNameText = default;
        [SerializeField]
        private Text _ownerTitleText = default;
        [SerializeField]
        private GameObject _unableFilterGO = default;
        [SerializeField]
        private Text _unableText = default;
        [SerializeField]
        private GameObject _needSkillGO = default;
        [SerializeField]
        private RawImage _barrierIcon = default;
        [SerializeField]
        private Image _shieldIcon = default;
        [SerializeField]
        private GameObject _eventIconGO = default;

        private MatchingVO _matchingVO = null;
        public MatchingVO matchingVO
        {
            get { return _matchingVO; }
        }

        private Action<MatchingVO> _onClick = null;
        /// <summary>
        /// Seconds remaining for this room, counted down per frame and clamped at 0.
        /// </summary>
        private ReactiveProperty<float> _leftTime = new ReactiveProperty<float>(0.0f);

        public void Initialize(MatchingVO matchingVO, Action<MatchingVO> onClick)
        {
            SetData(matchingVO);
            _onClick = onClick;
            // Binding made once per Initialize. Each change of _leftTime rewrites the text, which
            // happens every frame while time remains.
            _leftTime.Select(a => "残り時間 " + Utils.ConvertSecToTimeString(a)).SubscribeToText(_restTimeText);
        }

        private void Update()
        {
            _leftTime.Value -= Time.deltaTime;
            if (_leftTime.Value <= 0.0f)
            {
                _leftTime.Value = 0.0f;
            }
        }

        /// <summary>
        /// Shares the overlay with SetFullMemverActive, so the later call wins. Passing false to
        /// either hides the overlay even if the other state had set it.
        /// </summary>
        public void SetDissolutionActive(bool active)
        {
            _unableFilterGO.SetActive(active);
            if (active)
            {
                _difficulutyImage.color = new Color(0.5f, 0.5f, 0.5f);
                _unableText.text = "解散済み";
                // A dissolved room also shows zero time left.
                _leftTime.Value = 0.0f;
            }
            else
            {
                _difficulutyImage.color = Color.white;
            }
        }

        public void SetFullMemverActive(bool active)
        {
            _unableFilterGO.SetActive(active);
            if (active)
            {
                _difficulutyImage.color = new Color(0.5f, 0.5f, 0.5f);
                _unableText.text = "満員";
            }
            else
            {
                _difficulutyImage.color = Color.white;
            }
        }

        public void SetData(MatchingVO matchingVO)
        {
            _matchingVO = matchingVO;
            // Example: left_sec 600 received 45.8 s ago casts to 45, giving 555 seconds.
            _leftTime.Value = matchingVO.left_sec - (int)(App.Now - matchingVO.receiveDate).TotalSeconds;
            _shieldIcon.color = (matchingVO.has_sword_unit ? Color.white : Color.gray);
            _playerLamp.InstantiatePlayerLamps(matchingVO);

            _difficulutyImage.texture = SceneLoader.Instance.uiAssets._raidDifficultyIcons[matchingVO.difficulty];
            _enemyUnitIcon.Initialize(_matchingVO.enemyUnitMasterVO);
            _enemyUnitName.text = _matchingVO.enemyUnitMasterVO.name;
            _ownerNameText.text = _matchingVO.owner_name;
            // The title row is hidden when the owner's title code has no entry in the title
            // dictionary.
            if (MasterVO.Instance.TitleMasterDic.ContainsKey(_matchingVO.owner_setting_title_code))
            {
                _ownerTitleText.text = MasterVO.Instance.TitleMasterDic[_matchingVO.owner_setting_title_code].name;
                _ownerTitleText.transform.parent.gameObject.SetActive(true);
            }
            else
            {
                _ownerTitleText.transform.parent.gameObject.SetActive(false);
            }
            _eventIconGO.SetActive(_matchingVO.is_event);

            Texture textrue = GetBarrierKindTexture(_matchingVO.enemyUnitMasterVO.attribute_barrier_kind);
            // Unity's object-to-bool conversion is false for null, which is returned for any
            // barrier kind without an icon. In that case the need-skill marker is hidden.
            if (textrue)
            {
                _needSkillGO.SetActive(true);
                _barrierIcon.texture = textrue;
            }
            else
            {
                _needSkillGO.SetActive(false);
            }
        }

        /// <summary>
        /// Maps the five barrier kinds FIRE, WATER, WIND, LIGHT and DARK to their icons. Any other
        /// value gives null.
        /// </summary>
        private Texture GetBarrierKindTexture(int barrierKind)
        {
            UITextureAssets assets = SceneLoader.Instance.uiAssets;

            switch (barrierKind)
            {
			case (int)BATTLE_ENUM.CHECK_BARRIER.FIRE:
                return assets.iconAttrFire;
			case (int)BATTLE_ENUM.CHECK_BARRIER.WATER:
                return assets.iconAttrWater;
			case (int)BATTLE_ENUM.CHECK_BARRIER.WIND:
                return assets.iconAttrWind;
			case (int)BATTLE_ENUM.CHECK_BARRIER.LIGHT:
                return assets.iconAttrLight;
			case (int)BATTLE_ENUM.CHECK_BARRIER.DARK:
                return assets.iconAttrDark;
            default:
                return null;
            }
        }

        public void OnClick()
        {
            // Clicks are ignored while the room is marked dissolved or full, or when no callback
            // was given.
            if (_onClick != null && !_unableFilterGO.activeSelf)
            {
                _onClick.Invoke(_matchingVO);
            }
        }
    }
}
