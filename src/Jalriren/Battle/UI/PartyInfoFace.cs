/*
 * Shows one unit in a party row: Init stores the UnitVO, sets its face texture if the asset loads
 * and colours the frame by job_kind, and Update refreshes the HP/MP gauges every frame.
 */
using UnityEngine;
using Jalriren.Util;
using Jalriren.VO;
using Jalriren.Battle.Unit ;
using Jalriren.UI;
using UnityEngine.UI;

// face shown in the party information panel
namespace Jalriren.Battle.UI
{
    public class PartyInfoFace : MonoBehaviour
    {
        public RawImage faceImage ;
        public Image hpGauge ;
        public Image mpGauge ;
        public RawImage colorFrame ;
        public GameObject deadIcon ;

        UnitVO _unitVO;

        public void Init( GameObject faceGO, PartyInfo partyInfo, UnitVO unitVO )
        {
            _unitVO = unitVO;
            
            // character face icon image .
            var _tex = BattleAssets.Instance.GetAsset<Texture2D>( unitVO.face_icon_image_path );

            // If the asset is missing, the texture already set stays.
            if(_tex != null)
                faceImage.texture =_tex ;

            // job colour
            colorFrame.color = UIConstValues.COLOR_JOB[ unitVO.job_kind ] ;
        }

        // every frame .
        public void Update( )
        {
            if( _unitVO == null )
                return ;

            hpGauge.fillAmount = ( float ) _unitVO.battle_real_hp / ( float ) _unitVO.max_hp ;
            mpGauge.fillAmount = ( float ) _unitVO.real_mp / ( float ) _unitVO.max_mp ;

            // Toggles only when the icon is out of step with the unit, so the icon ends up shown
            // exactly when the unit is not alive.
            if( deadIcon.activeSelf == _unitVO.alive ) deadIcon.SetActive( !deadIcon.activeSelf );
        }

        void OnDestroy()
        {
            _unitVO = null;
        }
    }
}
