/*
 * Shows one emblem's details for a given unit and, on its equip button, hands that emblem to the
 * callback supplied by the opener before playing the close animation.
 */
using System;
using Jalriren.SceneController;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.UnitMenu
{
    public class EmblemDetailWindow : WindowBase
    {
        [SerializeField]
        private Scenes.Shared.EmblemDetailModule _emblemDetailModule = null;

        private Action<EmblemVO> _onClickEquipButtonCallback;
        private EmblemVO _emblemVO;

        public void Initialize(EmblemVO emblemVO, UnitVO unitVO, Action<EmblemVO> onClickEquipButtonCallback)
        {
            this._emblemVO = emblemVO;
            this._onClickEquipButtonCallback = onClickEquipButtonCallback;
            // The role bonus flag is evaluated for the unit passed in; the unit itself is not
            // kept.
            this._emblemDetailModule.SetData(this._emblemVO, this._emblemVO.IsApplyRoleBonus(unitVO));
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(this.gameObject);
        }

        public void OnClickEquipButton()
        {
            if (this._onClickEquipButtonCallback != null)
            {
                this._onClickEquipButtonCallback(this._emblemVO);
            }
            this.AnimationClose();
        }
    }
}
