using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.VO;

namespace Scenes.Event
{
    /// <summary>
    /// New-year lottery: shows the top three the player has picked, or that nothing is picked yet.
    /// </summary>
    public class NewYearLotteryWindow : WindowBase
    {
        [SerializeField] private GameObject _decidedGO;
        [SerializeField] private GameObject _undecidedGO;
        [SerializeField] private Text _firstNameText;
        [SerializeField] private Text _secondNameText;
        [SerializeField] private Text _thirdNameText;

        /// <summary>
        /// A null lottery means the player has not picked yet.
        /// </summary>
        public void Initialize(LotteryVO lotteryVO)
        {
            _decidedGO.SetActive(lotteryVO != null);
            _undecidedGO.SetActive(lotteryVO == null);
            if (lotteryVO == null)
            {
                return;
            }

            _firstNameText.text = "1位：" + ShikihimeName(lotteryVO.first_code);
            _secondNameText.text = "2位：" + ShikihimeName(lotteryVO.second_code);
            _thirdNameText.text = "3位：" + ShikihimeName(lotteryVO.third_code);
        }

        private string ShikihimeName(int code)
        {
            ShikihimeMasterVO master;
            return MasterVO.Instance.ShikihimeMasterDic.TryGetValue(code, out master) ? master.name : string.Empty;
        }

        public void OnClickCloseButton()
        {
            AnimationClose(null);
        }

        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
