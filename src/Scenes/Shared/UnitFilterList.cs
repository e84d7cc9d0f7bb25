/*
 * Filters unit lists by one category at a time (job, attribute or rarity), with an optional
 * favorites-only switch on top. The active category, which of its toggles are selected and the
 * favorite switch are kept in SavableSingleton<UnitFilterStatus> and saved after every change.
 * Initialize restores that state into the toggles and wires their clicks, and it must run before
 * OnClickChangeFilterTypeButton, which calls the stored callback. Each GetFilteredList overload
 * then reads the toggles' isOn flags live through the IsShow helpers, so callers re-query after
 * the callback fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class UnitFilterList : MonoBehaviour
    {
        [SerializeField]
        private Button _changeFilterButton;

        [SerializeField]
        private Text _currentTypeText;

        /// <summary>
        /// Parent of the job toggles: every child must carry a UnitFilterToggle, and its sibling
        /// index is what the saved toggleStatus is compared against on restore.
        /// </summary>
        [SerializeField]
        private Transform _jobContent;

        [SerializeField]
        private UnitFilterToggle _swordToggle;

        [SerializeField]
        private UnitFilterToggle _spearToggle;

        [SerializeField]
        private UnitFilterToggle _axeToggle;

        [SerializeField]
        private UnitFilterToggle _bowToggle;

        [SerializeField]
        private UnitFilterToggle _magicToggle;

        [SerializeField]
        private UnitFilterToggle _healToggle;

        /// <summary>
        /// Attribute toggles sit under this parent; the saved index only restores correctly when
        /// children are ordered 10, 11, 12, 20, 21, 0, matching the order GettoggleStatusNum checks
        /// them.
        /// </summary>
        [SerializeField]
        private Transform _attrContent;

        [SerializeField]
        private UnitFilterToggle _attr10Toggle;

        [SerializeField]
        private UnitFilterToggle _attr11Toggle;

        [SerializeField]
        private UnitFilterToggle _attr12Toggle;

        [SerializeField]
        private UnitFilterToggle _attr20Toggle;

        [SerializeField]
        private UnitFilterToggle _attr21Toggle;

        [SerializeField]
        private UnitFilterToggle _attr0Toggle;

        [SerializeField]
        private Transform _starContent;

        [SerializeField]
        private UnitFilterToggle _star1Toggle;

        [SerializeField]
        private UnitFilterToggle _star2Toggle;

        [SerializeField]
        private UnitFilterToggle _star3Toggle;

        [SerializeField]
        private UnitFilterToggle _star4Toggle;

        [SerializeField]
        private UnitFilterToggle _star5Toggle;

        /// <summary>
        /// Applies on top of whichever category is shown, and is not reset when the category
        /// changes.
        /// </summary>
        [SerializeField]
        private UnitFilterToggle _favoriteToggle;

        /// <summary>
        /// Set by Initialize and invoked after a category switch; OnClickChangeFilterTypeButton
        /// depends on it being set first.
        /// </summary>
        private Action _onValueChanged;

        /// <summary>
        /// The getter reads the persisted int directly. The setter shows only the chosen category's
        /// panel and updates the label, using the smaller font for the longer rarity label. Any
        /// value other than JOB or ATTR falls to the rarity panel.
        /// </summary>
        private TYPE currentShowType
        {
            get
            {
                return (TYPE) SavableSingleton<UnitFilterStatus>.Instance.currentShowType;
            }
            set
            {
                if (value == TYPE.JOB)
                {
                    _jobContent.gameObject.SetActive(true);
                    _attrContent.gameObject.SetActive(false);
                    _starContent.gameObject.SetActive(false);
                    _currentTypeText.text = "職業▼";
                    _currentTypeText.fontSize = 20;
                }
                else if (value == TYPE.ATTR)
                {
                    _jobContent.gameObject.SetActive(false);
                    _attrContent.gameObject.SetActive(true);
                    _starContent.gameObject.SetActive(false);
                    _currentTypeText.text = "属性▼";
                    _currentTypeText.fontSize = 20;
                }
                else
                {
                    _jobContent.gameObject.SetActive(false);
                    _attrContent.gameObject.SetActive(false);
                    _starContent.gameObject.SetActive(true);
                    _currentTypeText.text = "レアリティ▼";
                    _currentTypeText.fontSize = 16;
                }
                // Saves only on a real change, so re-applying the stored value in Initialize
                // writes nothing.
                if (SavableSingleton<UnitFilterStatus>.Instance.currentShowType != (int) value)
                {
                    SavableSingleton<UnitFilterStatus>.Instance.currentShowType = (int) value;
                    SaveUnitFilterStatus();
                }
            }
        }

        /// <summary>
        /// 初期化する
        /// </summary>
        /// <param name="onValueChanged">値が変わった時の処理</param>
        public void Initialize(Action onValueChanged)
        {
            _onValueChanged = onValueChanged;
            // Assigning the stored value back through the setter activates the right panel without
            // saving.
            currentShowType = (UnitFilterList.TYPE)SavableSingleton<UnitFilterStatus>.Instance.currentShowType;

            foreach (Transform transform in _jobContent)
            {
                UnitFilterToggle toggle = transform.GetComponent<UnitFilterToggle>();
                // A toggle starts on when its category is the saved one and its sibling index
                // equals the saved toggleStatus, or when toggleStatus is -1 (all selected).
                // Toggles in other categories therefore start off unless -1 was saved; switching
                // category resets them.
                toggle.SetStatus((SavableSingleton<UnitFilterStatus>.Instance.currentShowType == (int)TYPE.JOB && SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == transform.GetSiblingIndex()) || SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == -1);
                // Each toggle's click applies the single-select rule, notifies the caller so lists
                // are refiltered, and then persists the new state.
                toggle.Initialize(() =>
                {
                    OnClickButton(toggle, _jobContent);
                    onValueChanged();
                    SaveUnitFilterStatus();
                });
            }

            foreach (Transform transform in _attrContent)
            {
                UnitFilterToggle toggle = transform.GetComponent<UnitFilterToggle>();
                toggle.SetStatus((SavableSingleton<UnitFilterStatus>.Instance.currentShowType == (int)TYPE.ATTR && SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == transform.GetSiblingIndex()) || SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == -1);
                toggle.Initialize(() =>
                {
                    OnClickButton(toggle, _attrContent);
                    onValueChanged();
                    SaveUnitFilterStatus();
                });
            }

            foreach (Transform transform in _starContent)
            {
                UnitFilterToggle toggle = transform.GetComponent<UnitFilterToggle>();
                toggle.SetStatus((SavableSingleton<UnitFilterStatus>.Instance.currentShowType == (int)TYPE.STAR && SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == transform.GetSiblingIndex()) || SavableSingleton<UnitFilterStatus>.Instance.toggleStatus == -1);
                toggle.Initialize(() =>
                {
                    OnClickButton(toggle, _starContent);
                    onValueChanged();
                    SaveUnitFilterStatus();
                });
            }

            _favoriteToggle.SetStatus(SavableSingleton<UnitFilterStatus>.Instance.favoriteToggleIsOn);
            _favoriteToggle.Initialize(() =>
            {
                // Unlike the category toggles, the favorite switch just flips its own state.
                _favoriteToggle.SetStatus(!_favoriteToggle.isOn);
                onValueChanged();
                SaveUnitFilterStatus();
            });
        }

        /// <summary>
        /// フィルタのボタンを押した時の処理
        /// </summary>
        /// <param name="toggle">押したToggle</param>
        /// <param name="content">対象のContent</param>
        public void OnClickButton(UnitFilterToggle toggle, Transform content)
        {
            // Counts selected toggles first, because the clicked toggle's outcome depends on
            // whether it is the only one on.
            int isOnCount = 0;
            foreach (Transform transform in content)
            {
                if (transform.GetComponent<UnitFilterToggle>().isOn)
                {
                    isOnCount++;
                }
            }

            // Clicking the sole selected toggle selects all again. For example, with only sword
            // on, clicking sword counts 1 and turns all six on.
            if (toggle.isOn && isOnCount == 1)
            {
                foreach (Transform transform in content)
                {
                    transform.GetComponent<UnitFilterToggle>().SetStatus(true);
                }
            }
            else
            {
                // Otherwise the click narrows to just that toggle. Example: all six on and the
                // user clicks spear, so the count is 6, all go off, and spear alone is on.
                foreach (Transform transform in content)
                {
                    transform.GetComponent<UnitFilterToggle>().SetStatus(false);
                }
                toggle.SetStatus(true);
            }
            return;
        }

        /// <summary>
        /// 指定のContentのフィルタリングを全て解除する
        /// </summary>
        /// <param name="content">対象のContent</param>
        public void resetFilter(Transform content)
        {
            // Turns every toggle in the given panel on, meaning no restriction within that
            // category, then saves so toggleStatus becomes -1.
            foreach (Transform transform in content)
            {
                transform.GetComponent<UnitFilterToggle>().SetStatus(true);
            }
            SaveUnitFilterStatus();
        }

        /// <summary>
        /// 表示しているフィルタリングの種類を変える
        /// </summary>
        public void OnClickChangeFilterTypeButton()
        {
            // Cycles JOB to ATTR to STAR and back to JOB. The newly shown category starts with all
            // toggles on, because the setter stores the new type before resetFilter saves the
            // toggle index for it.
            if (currentShowType == TYPE.STAR)
            {
                currentShowType = TYPE.JOB;
                resetFilter(_jobContent);
            }
            else if (currentShowType == TYPE.JOB)
            {
                currentShowType = TYPE.ATTR;
                resetFilter(_attrContent);
            }
            else
            {
                currentShowType = TYPE.STAR;
                resetFilter(_starContent);
            }
            // Informs the owner so the displayed list is rebuilt under the new category.
            _onValueChanged();
        }

        /// <summary>
        /// 引数のUnitVOのリストから、条件に沿ったUnitVOのリストを取得する
        /// </summary>
        /// <param name="unitVOs">元のリスト</param>
        /// <returns>戻り値</returns>
        public List<UnitVO> GetFilteredList(List<UnitVO> unitVOs, bool useFavorited = true)
        {
            // Only the currently shown category is checked; toggles of hidden categories are
            // ignored even if some are off.
            return unitVOs.Where((vo) =>
            {
                bool result = true;
                switch (currentShowType)
                {
                    case TYPE.JOB:
                        result = IsShowJob(vo.job_kind);
                        break;
                    case TYPE.ATTR:
                        result = IsShowAttr(vo.attribute_kind);
                        break;
                    case TYPE.STAR:
                        result = IsShowStar(vo.rarity);
                        break;
                }
                // With useFavorited false the favorite switch is ignored. Otherwise, when the
                // switch is on, only favorited units pass.
                return result && (!useFavorited || !_favoriteToggle.isOn || vo.favorited);
            }).ToList();
        }

        /// <summary>
        /// 引数のShikihimeMasterVOのリストから、条件に沿ったShikihimeMasterVOのリストを取得する
        /// </summary>
        /// <param name="shikihimeMasterVOs">元のリスト</param>
        /// <returns>戻り値</returns>
        public List<ShikihimeMasterVO> GetFilteredList(List<ShikihimeMasterVO> shikihimeMasterVOs)
        {
            return shikihimeMasterVOs.Where((vo) =>
            {
                bool result = true;
                // Job and attribute for a master entry come from the first JobMasterVO whose
                // shikihime_code equals the entry's code.
                var masterEntry = MasterVO.Instance.JobMasterVOs.FirstOrDefault(job => job.shikihime_code == vo.code);
                // There is no rarity case here, so while rarity is shown every entry passes, and
                // the favorite switch is never applied to this list.
                switch (currentShowType)
                {
                    case TYPE.JOB:
                        result = IsShowJob(masterEntry.kind);
                        break;
                    case TYPE.ATTR:
                        result = IsShowAttr(masterEntry.attribute_kind);
                        break;
                }
                return result;
            }).ToList();
        }

        /// <summary>
        /// 引数のRegionVOのリストから、条件に沿ったRegionVOのリストを取得する
        /// </summary>
        /// <param name="charRegionVO">元のリスト</param>
        /// <returns>戻り値</returns>
        public List<RegionVO> GetFilteredList(List<RegionVO> charRegionVO)
        {
            return charRegionVO.Where((vo) =>
            {
                bool result = true;
                switch (currentShowType)
                {
                    case TYPE.JOB:
                        result = IsShowJob(vo.unitVO.job_kind);
                        break;
                    case TYPE.ATTR:
                        result = IsShowAttr(vo.unitVO.attribute_kind);
                        break;
                    case TYPE.STAR:
                        result = IsShowStar(vo.unitVO.rarity);
                        break;
                }
                // The favorite switch always applies to region lists, checked through the region's
                // unitVO.
                return result && (!_favoriteToggle.isOn || vo.unitVO.favorited);
            }).ToList();
        }

        /// <summary>
        /// Maps job codes 1 to 6 onto their toggles; any other code is hidden while the job
        /// category is active.
        /// </summary>
        private bool IsShowJob(int jobKind)
        {
            switch (jobKind)
            {
                case 1:
                    return _swordToggle.isOn;
                case 2:
                    return _spearToggle.isOn;
                case 3:
                    return _axeToggle.isOn;
                case 4:
                    return _bowToggle.isOn;
                case 5:
                    return _magicToggle.isOn;
                case 6:
                    return _healToggle.isOn;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Attribute codes 10, 11, 12, 20, 21 and 0 each have a toggle; any other code is hidden
        /// under the attribute category.
        /// </summary>
        private bool IsShowAttr(int attrKind)
        {
            switch (attrKind)
            {
                case 10:
                    return _attr10Toggle.isOn;
                case 11:
                    return _attr11Toggle.isOn;
                case 12:
                    return _attr12Toggle.isOn;
                case 20:
                    return _attr20Toggle.isOn;
                case 21:
                    return _attr21Toggle.isOn;
                case 0:
                    return _attr0Toggle.isOn;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Rarities 1 to 5 map to toggles; any other rarity is hidden under the rarity category.
        /// </summary>
        private bool IsShowStar(int starNum)
        {
            switch (starNum)
            {
                case 1:
                    return _star1Toggle.isOn;
                case 2:
                    return _star2Toggle.isOn;
                case 3:
                    return _star3Toggle.isOn;
                case 4:
                    return _star4Toggle.isOn;
                case 5:
                    return _star5Toggle.isOn;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Writes the favorite flag and a single toggle index into the shared status, then persists
        /// it.
        /// </summary>
        private void SaveUnitFilterStatus()
        {
            SavableSingleton<UnitFilterStatus>.Instance.favoriteToggleIsOn = _favoriteToggle.isOn;
            SavableSingleton<UnitFilterStatus>.Instance.toggleStatus = GettoggleStatusNum();
            SavableSingleton<UnitFilterStatus>.Instance.Save();
        }

        /// <summary>
        /// Reduces the shown category's toggles to one int: -1 when all are on, otherwise the index
        /// of the first selected toggle in a fixed order. Under single-select only one is on; for
        /// example, attribute with only attr20 on gives 3. If none is on, or the stored type is not
        /// 1 to 3, the result stays -1.
        /// </summary>
        private int GettoggleStatusNum()
        {
            int statusNum = -1;
            // Reads the stored type rather than the property so it matches what was just
            // persisted.
            switch ((TYPE)SavableSingleton<UnitFilterStatus>.Instance.currentShowType)
            {
                case TYPE.JOB:
                    if (_swordToggle.isOn && _spearToggle.isOn && _axeToggle.isOn && _bowToggle.isOn && _magicToggle.isOn && _healToggle.isOn)
                    {
                        statusNum = -1;
                    }
                    else if (_swordToggle.isOn)
                    {
                        statusNum = 0;
                    }
                    else if (_spearToggle.isOn)
                    {
                        statusNum = 1;
                    }
                    else if (_axeToggle.isOn)
                    {
                        statusNum = 2;
                    }
                    else if (_bowToggle.isOn)
                    {
                        statusNum = 3;
                    }
                    else if (_magicToggle.isOn)
                    {
                        statusNum = 4;
                    }
                    else if (_healToggle.isOn)
                    {
                        statusNum = 5;
                    }
                    break;
                case TYPE.ATTR:
                    if (_attr0Toggle.isOn && _attr10Toggle.isOn && _attr11Toggle.isOn && _attr12Toggle.isOn && _attr20Toggle.isOn && _attr21Toggle.isOn)
                    {
                        statusNum = -1;
                    }
                    else if (_attr10Toggle.isOn)
                    {
                        statusNum = 0;
                    }
                    else if (_attr11Toggle.isOn)
                    {
                        statusNum = 1;
                    }
                    else if (_attr12Toggle.isOn)
                    {
                        statusNum = 2;
                    }
                    else if (_attr20Toggle.isOn)
                    {
                        statusNum = 3;
                    }
                    else if (_attr21Toggle.isOn)
                    {
                        statusNum = 4;
                    }
                    else if (_attr0Toggle.isOn)
                    {
                        statusNum = 5;
                    }
                    break;
                case TYPE.STAR:
                    if (_star1Toggle.isOn && _star2Toggle.isOn && _star3Toggle.isOn && _star4Toggle.isOn && _star5Toggle.isOn)
                    {
                        statusNum = -1;
                    }
                    else if (_star1Toggle.isOn)
                    {
                        statusNum = 0;
                    }
                    else if (_star2Toggle.isOn)
                    {
                        statusNum = 1;
                    }
                    else if (_star3Toggle.isOn)
                    {
                        statusNum = 2;
                    }
                    else if (_star4Toggle.isOn)
                    {
                        statusNum = 3;
                    }
                    else if (_star5Toggle.isOn)
                    {
                        statusNum = 4;
                    }
                    break;
                default:
                    break;
            }
            return statusNum;
        }

        /// <summary>
        /// Stored as an int in UnitFilterStatus, numbered from 1, so JOB is 1, ATTR is 2 and STAR
        /// is 3.
        /// </summary>
        private enum TYPE
        {
            JOB = 1,
            ATTR,
            STAR
        }
    }
}
