/*
 * Detail window for a shikihime, filled in one of two ways: from master data, or from a UnitVO.
 * The master path builds stats from the job attribute entry plus the enhancement entry and hides
 * key ring equipment. The unit path reads the unit's own stats, shows its soul icons and lists the
 * key rings whose unit_id matches. The private helpers pick their source by whether _unitVO is
 * set, so each instance relies on only one of the two overloads having been called.
 */
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Gacha
{
	public class ShikihimeDetailWindow : WindowBase
	{

		[SerializeField]
		Text _nameText;
		[SerializeField]
		Text _levelText;
		[SerializeField]
		Text _buttonText;
		[SerializeField]
		UnitFaceIcon _unitFaceIcon;
		[SerializeField]
		ShikihimeStatusValues _shikihimeStatusValues;
		[SerializeField]
		SkillMasterModule _skillModule;
		[SerializeField]
		KeyRingDetailEquipModule _keyRingDetailEquipModule;
		[SerializeField]
		Transform _soulIconParent;
		[SerializeField]
		GameObject _soulIconPrefab;
		[SerializeField]
		GameObject _changeKeyRingWindowGO;

		[SerializeField]
		GameObject _detailRightGO;

		[SerializeField]
		GameObject _detailKeyRingGO;

		[SerializeField]
		GameObject _noKeyRingsTextGO;

		bool _isShowKeyRingWindow = true;

		private int _power;

		private List<KeyRingVO> _equipsList;

		private ShikihimeMasterVO _shikihimeMasterVO;

		private JobMasterVO _jobMasterVO;

		private JobAttributeMasterVO _jobAttributeMasterVO;

		private EnhancementMasterVO _enhancementMasterVO;

		private UnitVO _unitVO;

		public void Initialize (ShikihimeMasterVO shikihimeMasterVO, JobMasterVO jobMasterVO, List<ActiveAbilityMasterVO> activeAbilityMasterVOs)
		{
			_shikihimeMasterVO = shikihimeMasterVO;
			_jobMasterVO = jobMasterVO;
			// Uses entry [1] of the base job attribute's table. An enhancement entry with this
			// shikihime code must exist, because its power and statusVO are read without a null
			// check.
			this._jobAttributeMasterVO = App.core.jobAttributeMasters [jobMasterVO.base_job_attribute_code] [1];
			this._enhancementMasterVO = App.core.enhancementMasterDic.Values.Where (a => a.shikihime_code == shikihimeMasterVO.code).FirstOrDefault ();

			_nameText.text = shikihimeMasterVO.name;
			// Power for master data is the job attribute power plus the enhancement power, e.g.
			// 120 + 30 = 150.
			_power = _jobAttributeMasterVO.power + _enhancementMasterVO.power;
			// No level is shown for master data.
			_levelText.text = string.Empty;
			this.SetUnitFaceIcon ();
			this.SetStatuses ();
			_skillModule.Initialize (activeAbilityMasterVOs);

			//キー装備は無し
			_changeKeyRingWindowGO.SetActive (false);
		}

		public void Initialize (UnitVO unitVO)
		{
			_unitVO = unitVO;
			_nameText.text = unitVO.name;
			// A job_level of 12 shows "Lv.12".
			_levelText.text = "Lv." + unitVO.job_level.ToString ();

			this.SetUnitFaceIcon ();
			this.SetStatuses ();

			//コアと人形装備情報
			this._soulIconParent.parent.gameObject.SetActive (true);
			this.SetSoul ();

			List<ActiveAbilityMasterVO> activeAbilityMasterVOs = new List<ActiveAbilityMasterVO> ();
			foreach (ActiveAbilityVO activeAbility in unitVO.active_abilities) {
				activeAbilityMasterVOs.Add (activeAbility.master);
			}
			_skillModule.Initialize (activeAbilityMasterVOs);

			// _equipsList is only set here; OnClickShowKeyRingButton reads it to choose between
			// the list and the empty message.
			_equipsList = App.core.playerVO.keyRings.FindAll (x => x.unit_id == _unitVO.id);

			_keyRingDetailEquipModule.Initialize (_equipsList);
		}

		private void SetUnitFaceIcon ()
		{
			// Without a unit, a temporary UnitVO is filled from master data with the first rarity,
			// appearance code, job kind and attribute kind.
			var unitVO = new UnitVO ();
			if (_unitVO != null) {	//ユニットである場合
				unitVO = _unitVO;
			} else {	//ユニットでない場合
				unitVO.rarity = _shikihimeMasterVO.first_rarity;
				unitVO.appearance_code = _shikihimeMasterVO.appearance_code;
				unitVO.job_kind = _jobMasterVO.kind;
				unitVO.attribute_kind = _jobMasterVO.attribute_kind;
			}
			_unitFaceIcon.Initialize (unitVO, 0, null, null, null, true, true);
		}

		private void SetStatuses ()
		{
			if (_unitVO != null) {	//ユニットである場合
				_shikihimeStatusValues.SetData (_unitVO);
			} else {	//ユニットでない場合
				// Sums the job attribute and enhancement status blocks and passes the precomputed
				// power alongside them.
				_shikihimeStatusValues.SetData (StatusVO.GetSumStatusVO (_jobAttributeMasterVO.statusVO, _enhancementMasterVO.statusVO), _power);
			}
		}

		private void SetSoul ()
		{
			// Looks up the grade entry for the unit's current enhancement level, then collects
			// every grade entry sharing that grade, creating one soul icon for each.
			var nowEnhancementGrade = App.core.enhancemetnGradeMasterDic [App.core.enhancementMasterDic [_unitVO.enhancement_code].level];
			var enhancementGrades = App.core.enhancemetnGradeMasterDic.Values.Where (vo => vo.grade == nowEnhancementGrade.grade).ToList ();
			var sceneLoader = SceneLoader.Instance;
			foreach (var enhancementGrade in enhancementGrades) {
				var go = Object.Instantiate<GameObject> (_soulIconPrefab);
				// Entries with a level above the current one keep this default texture.
				var iconTexture = sceneLoader.uiAssets.iconSoul [6];

				//現在のレベルより小さなコア一覧には、その階級の通常コアを使用する。
				if (nowEnhancementGrade.level >= enhancementGrade.level) {
					iconTexture = sceneLoader.uiAssets.iconSoul [nowEnhancementGrade.grade];
				}
				go.FindDeep ("Image").GetComponent<RawImage> ().texture = iconTexture;
				go.transform.SetParent (_soulIconParent, false);
			}
		}

		public void OnClickCloseButton ()
		{
			AnimationClose ();
		}

		/// <summary>
		/// Toggles between the skill view and the key ring view. _isShowKeyRingWindow starts true,
		/// so the first click switches to key rings, or to the no-key-rings text when the list is
		/// empty.
		/// </summary>
		public void OnClickShowKeyRingButton(){
			if (_isShowKeyRingWindow) {
				_buttonText.text = "スキル表示";
				_detailRightGO.SetActive(false);
				if (_equipsList.Count == 0) {
					_noKeyRingsTextGO.SetActive(true);
				} else {
					_detailKeyRingGO.SetActive(true);
				}
			} else {
				_buttonText.text = "装備中人形表示";
				_detailRightGO.SetActive(true);
				_detailKeyRingGO.SetActive(false);
				_noKeyRingsTextGO.SetActive(false);
			}
			_isShowKeyRingWindow = !_isShowKeyRingWindow;
		}

		/// <summary>
		/// Destroys the window's GameObject after the base class cleanup.
		/// </summary>
		protected override void Dispose ()
		{
			base.Dispose ();
			Destroy (this.gameObject);
		}
	}
}
