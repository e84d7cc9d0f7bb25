/*
 * Shows one reward item in the battle result. Awake shrinks its icon and frame to zero scale.
 * Initialize shows a katagami icon or a regular item icon depending on the item kind, and fills in
 * a hidden quantity. ItemPop grows the icon in 0.25 seconds, then the frame in 0.1 seconds, and
 * only then reveals the quantity.
 */
using Scenes.Shared;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.ExpeditionMenu.Result
{
    public class BattleResultItemListItem : MonoBehaviour
    {
        [SerializeField]
        private RectTransform _iconParentRT;
        [SerializeField]
        private RectTransform _frameRt;
        [SerializeField]
        private ItemIcon _itemIcon;
        [SerializeField]
        private KatagamiIcon _katagamiIcon;
        [SerializeField]
        private Text _getNumText;

        public BattleRewardItemVO _battleRewardItemVO;
        public ItemVO _itemVO;

        private void Awake()
        {
            // Both start at zero scale so the item stays invisible until ItemPop animates it in.
            _iconParentRT.localScale = Vector3.zero;
            _frameRt.localScale = Vector3.zero;
        }
        
        public void Initialize(BattleRewardItemVO battleRewardItemVO)
        {
            _battleRewardItemVO = battleRewardItemVO;
            _itemVO = _battleRewardItemVO.itemVO;

            switch (_itemVO.master.kind)
            {
                // 型紙
                case (int)ItemMasterVO.ITEM_KIND.KATAGAMI:
                    _katagamiIcon.Initialize(_itemVO.master);
                    _katagamiIcon.gameObject.SetActive(true);
                    break;

                // 通常アイテム
                default:
                    _itemIcon.Initialize(_itemVO.master);
                    _itemIcon.gameObject.SetActive(true);
                    break;
            }

            // The quantity text is filled now but stays hidden until the frame tween in ItemPop
            // completes.
            _getNumText.gameObject.SetActive(false);
            _getNumText.text = _itemVO.num.ToString();
        }


        public GoTween ItemPop()
        {
            GoTween result = _iconParentRT.scaleTo(0.25f, new Vector3(1f, 1f, 1f), GoEaseType.Linear);

            result.setOnCompleteHandler((t) =>
            {
                GoTween anim = _frameRt.scaleTo(0.1f, new Vector3(1f, 1f, 1f), GoEaseType.Linear);

                anim.setOnCompleteHandler((f) =>
                {
                    _getNumText.gameObject.SetActive(true);
                });

                // The returned icon tween destroys itself once it has started the frame tween, so
                // callers must not reuse it after completion.
                t.destroy();
            });

            return result;
        }
    }
}
