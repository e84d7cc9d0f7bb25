/*
 * Fills one table row with an enemy unit's name, face icon and the item count reported by the
 * select-spirit window, and keeps the unit so that a click can open that window's send-item view
 * for it. UpdateContent must run before OnClickButton, because the click uses the unit stored
 * there.
 */
namespace Scenes.Event
{
    using UnityEngine;
    using UnityEngine.UI;
    using Jalriren.VO;
    using Scenes.Shared;

    public class SpiritRankinEnemyListItem : Jalriren.UI.TableViewCell<EnemyUnitMasterVO>
    {
        [SerializeField] Text _name = default;
        [SerializeField] EnemyUnitIcon _unitFaceIcon = default;
        [SerializeField] Text _itemNumText = default;
        [SerializeField] SpiritRankingSelectSpiritWindow _SpiritRankingSelectSpiritWindow = default;
        EnemyUnitMasterVO _enemyUnitVO;

        public override void UpdateContent(EnemyUnitMasterVO a_unitVO)
        {
            _enemyUnitVO = a_unitVO;

            _name.text = a_unitVO.name;

            _unitFaceIcon.Initialize(a_unitVO);

            // The parent window supplies the count for the unit's code, and a counter suffix is
            // added to it.
            _itemNumText.text = _SpiritRankingSelectSpiritWindow.GetItemNum(a_unitVO.code) + "個";
        }


        public void OnClickButton()
        {
            _SpiritRankingSelectSpiritWindow.OpenSendItemWindow(_enemyUnitVO);
        }
    }
}
