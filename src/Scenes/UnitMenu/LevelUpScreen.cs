using System;
using UnityEngine;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.UnitMenu
{
	/// <summary>
	/// Level up with money: the held button spends money into levels, each level reached shows the
	/// status gain, and releasing after at least one level asks the server for it. Another unit
	/// picked in the list becomes the target.
	/// </summary>
	public class LevelUpScreen : ScreenBase
	{
		[SerializeField]
		private LevelUpModule _levelUpModule;

		private UnitVO _unitVO;

		/// <summary>
		/// The unit's level when the module last took it. The server updates the unit in place, so
		/// a different level means the money went through and the module starts again from there.
		/// </summary>
		private int _moduleJobLevel;

		private Action<int> _onLevelUpEffect;

		private Action<UnitVO, int> _onDecide;

		private Action _onClose;

		/// <param name="onLevelUpEffect">given the level the unit would reach</param>
		/// <param name="onDecide">given the unit and the money to spend on it</param>
		public void Initialize(UnitVO unitVO, Action<int> onLevelUpEffect, Action<UnitVO, int> onDecide, Action onClose)
		{
			_unitVO = unitVO;
			_moduleJobLevel = unitVO.job_level;
			_onLevelUpEffect = onLevelUpEffect;
			_onDecide = onDecide;
			_onClose = onClose;

			_levelUpModule.Initialize(unitVO, OnLevelUpEffect, OnReleased);
		}

		public void OnClickUnitsListItem(UnitVO unitVO)
		{
			_unitVO = unitVO;
			_moduleJobLevel = unitVO.job_level;
			_levelUpModule.UpdateData(unitVO);
		}

		void Update()
		{
			if (_unitVO != null && _unitVO.job_level != _moduleJobLevel)
			{
				_moduleJobLevel = _unitVO.job_level;
				_levelUpModule.UpdateData(_unitVO);
			}
		}

		private void OnLevelUpEffect(int levelUpCount)
		{
			if (_onLevelUpEffect != null)
			{
				_onLevelUpEffect(_unitVO.job_level + levelUpCount);
			}
		}

		/// <summary>
		/// The module reports 0 when no level was reached, and then nothing is spent.
		/// </summary>
		private void OnReleased(UnitVO unitVO, int useMoney)
		{
			if (useMoney > 0 && _onDecide != null)
			{
				_onDecide(unitVO, useMoney);
			}
		}

		public void OnClickCloseButton()
		{
			Close();
		}

		/// <summary>
		/// The close callback runs however the screen goes, before base disposal.
		/// </summary>
		protected override void Dispose()
		{
			if (_onClose != null)
			{
				_onClose();
			}
			base.Dispose();
			Destroy(gameObject);
		}
	}
}
