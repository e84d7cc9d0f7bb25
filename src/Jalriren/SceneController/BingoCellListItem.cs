using System;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    /// <summary>
    /// ビンゴカードの1マス。達成したマスはグレーアウトしてスタンプを押す。
    /// </summary>
    public class BingoCellListItem : MonoBehaviour
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Text _countText;
        [SerializeField] private Button _button;

        private BingoCellVO _bingoCellVO;
        private Action<BingoCellVO> _onClick;

        public BingoCellVO bingoCellVO
        {
            get { return _bingoCellVO; }
        }

        private void Awake()
        {
            _button.onClick.AddListener(() =>
            {
                if (_onClick != null)
                {
                    _onClick(_bingoCellVO);
                }
            });
        }

        /// <summary>
        /// A completed cell shows its stamp over the grey-out; the count reads e.g. "3/5".
        /// </summary>
        public void SetData(BingoCellVO bingoCellVO, Action<BingoCellVO> onClick)
        {
            _bingoCellVO = bingoCellVO;
            _onClick = onClick;

            _titleText.text = bingoCellVO.master.title;
            _countText.text = bingoCellVO.count + "/" + bingoCellVO.master.count;
            SetCompleted(bingoCellVO.IsCompleted());
        }

        /// <summary>
        /// Takes the stamp off a cell whose completion is about to be played and marks the cell
        /// as seen at now, so the stamp is played once.
        /// </summary>
        public void InactivateBeforeAnimation(DateTime now)
        {
            SetCompleted(false);
            _bingoCellVO.seen_at = now;
        }

        private void SetCompleted(bool completed)
        {
            gameObject.FindDeep("GrayOut", true).SetActive(completed);
            gameObject.FindDeep("Stamp", true).SetActive(completed);
        }
    }
}
