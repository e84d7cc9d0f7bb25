/*
 * Shows a unit's status block, favorite icon, face icon and name, and can overlay the stat change
 * for a level-up. SetData stores the unit that ShowLevelUpDiff and OnClickMoreStatusButton later
 * read, so it must come first.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;
using Scenes.Shared;

namespace Scenes.UnitMenu
{
	public class StatusModule : MonoBehaviour
	{
		[SerializeField]
		private StatusAssignment _unitStatus = null;

		[SerializeField]
		private StatusAssignment _diffUnitStatus = null;

		[SerializeField]
		private UnitFaceIcon _faceIcon;

		[SerializeField]
		private Text _jobNameText;

		[SerializeField]
		private Image _favoriteButtonImage;

		[SerializeField]
		private Sprite _favoriteSprite;

		[SerializeField]
		private Sprite _unfavoriteSprite;

		[SerializeField]
		private GameObject _shikihimeDetailWindow;


		private UnitVO _unitVO;

		public void SetData(UnitVO unitVO)
		{
			_unitVO = unitVO;
			_favoriteButtonImage.sprite = unitVO.favorited ? _favoriteSprite : _unfavoriteSprite;

			_unitStatus.SetData(unitVO);

			_faceIcon.Initialize(unitVO, 0,null , null, null, true, true);
			_jobNameText.text = unitVO.name;
		}

		/// <summary>
		/// Both status rows come from jobAttributeMasters, keyed by base_job_attribute_code and
		/// then by level: the current job_level and toLevel. GetDiffStatusVO yields their
		/// difference, which the diff block then shows.
		/// </summary>
		public void ShowLevelUpDiff(int toLevel)
		{
			_diffUnitStatus.gameObject.SetActive(true);
			StatusVO fromStatus = App.core.jobAttributeMasters[_unitVO.base_job_attribute_code][_unitVO.job_level].statusVO;


			StatusVO toStatus = App.core.jobAttributeMasters[_unitVO.base_job_attribute_code][toLevel].statusVO;

			StatusVO diffStatus = StatusVO.GetDiffStatusVO(fromStatus, toStatus);

			_diffUnitStatus.SetData(diffStatus, true);
		}

		public void HideLevelUpDiff()
		{
			_diffUnitStatus.gameObject.SetActive(false);
		}

		public void OnClickMoreStatusButton()
		{
			var _swindow = Instantiate(_shikihimeDetailWindow).GetComponent<Gacha.ShikihimeDetailWindow>();
			_swindow.Initialize(_unitVO);
			WindowManager.OpenWithModal(_swindow);
		}
	}
}
