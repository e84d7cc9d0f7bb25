/*
 * Lets the player choose how many vote tickets to send to one character, then submits them.
 * Initialize must run first: it reads the ticket master and the held count, then wires the plus
 * and minus buttons. Holding a button repeats its step through Invoke with a shrinking delay until
 * release cancels it. Every count change goes through UpdateData, which refreshes the texts and
 * sets the plus, minus and decide buttons from the three Able checks. Deciding posts the vote,
 * then chains a result notice, a thanks window and the closing of this window.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Event
{
    public class ShikihimeVoteDecideWindow : WindowBase
    {

        ShikihimeMasterVO _shikihimeMasterVO; //投票する相手
        ItemMasterVO _voteItemMaster; //チケットマスター
        int _sendNum; //送る投票券の枚数
        /// <summary>
        /// A snapshot of have_num taken in Initialize; the Able checks compare against this copy,
        /// not the master's live value.
        /// </summary>
        int _haveVoteTicketNum; //現在の所持投票券枚数

        [SerializeField] Text _description; //説明文
        [SerializeField] Text _sendNumText; //送る投票券の枚数
        [SerializeField] Text _haveNumText; //現在の所持数と送った場合の表記

        [SerializeField] ShadingButton _rightButton; //加算ボタン
        bool _pushingRightButton = false; //今プッシュされているか
        [SerializeField] ShadingButton _leftButton;  //減算ボタン
        bool _pushingLeftButton = false; //今プッシュされているか
        const float FIRST_UPDATE_TIME = 0.5f; //最初の更新間隔
        const float MAX_UPDATE_TIME = 0.01f; //最短の更新間隔
        float _updateTime = FIRST_UPDATE_TIME; //現在の更新時間

        [SerializeField] ShadingButton _decideButton; //投票ボタン
        [SerializeField] GameObject _voteThanksWindow; //投票ありがとうウィンドウ

        /// <summary>
        /// VoteDatailWindow also uses this code to check for tickets before it opens this window.
        /// </summary>
        public const int TICKET_CODE = 90203; //投票ティンケットのコード


        #region Inilializing

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="shikihimeMasterVO"></param>
        public void Initialize(ShikihimeMasterVO shikihimeMasterVO)
        {

            _shikihimeMasterVO = shikihimeMasterVO;
            // Initialize needs a ticket master with this code; VoteDatailWindow opens this window
            // only after finding one with a nonzero count.
            _voteItemMaster = MasterVO.Instance.ItemMasterVOs.Find(a => a.code == TICKET_CODE);
            _haveVoteTicketNum = _voteItemMaster.have_num;

            //更新
            _haveNumText.text = _voteItemMaster.name + "の所持数：" + string.Format("{0:#,0}", _haveVoteTicketNum) + " → <color=red>" + string.Format("{0:#,0}", _haveVoteTicketNum - _sendNum) + "</color>";

            //0で初期化　ここで内容物が貼り付けられる
            UpdateData(0);

            _description.text = shikihimeMasterVO.name + "に投票する" + _voteItemMaster.name + "の数";

            // Press handlers start the stepping, and release handlers cancel any pending repeat.
            _rightButton.onPressed = OnClickRight;
            _rightButton.onReleased = UpRight;
            _pushingRightButton = false;

            _leftButton.onPressed = OnClickLeft;
            _leftButton.onReleased = UpLeft;
            _pushingLeftButton = false;
        }

        #endregion

        #region Event

        /// <summary>
        /// 枚数ボタンを上限値にする
        /// </summary>
        public void OnClickMax()
        {
            // Each pass sets the count to the master's current have_num. When that equals the
            // snapshot from Initialize, one pass makes AbleToRight false and the loop ends.
            while (AbleToRight())
            {
                UpdateData(_voteItemMaster.have_num);
            }
        }

        /// <summary>
        /// Every count change passes through here. It stores the count and redraws the
        /// held-to-remaining text: for example, 1200 held with 5 sent shows 1,200 → 1,195 in red.
        /// It then re-derives which buttons can be used.
        /// </summary>
        void UpdateData(int toNum)
        {

            _sendNum = toNum;
            _sendNumText.text = _sendNum.ToString();

            //更新
            _haveNumText.text = _voteItemMaster.name + "の所持数：" + string.Format("{0:#,0}", _haveVoteTicketNum) + " → <color=red>" + string.Format("{0:#,0}", _haveVoteTicketNum - _sendNum) + "</color>";

            _rightButton.interactable = AbleToRight();
            _leftButton.interactable = AbleToLeft();
            _decideButton.interactable = AbleToDecide();
        }

        public void OnClickRight()
        {
            // Resetting the delay makes each new press start slowly; the flag lets OnRight keep
            // repeating until UpRight clears it.
            _pushingRightButton = true; //今プッシュされている
            _updateTime = FIRST_UPDATE_TIME;
            OnRight();
        }

        /// <summary>
        /// 枚数ボタン加算
        /// </summary>
        public void OnRight()
        {
            // Ends the repeat at the upper limit. Turning off interactable does not cancel an
            // Invoke that is already scheduled, so this check is what stops it.
            if(!AbleToRight())
            {
                return;
            }

            // A call that arrives after release ends here.
            if(!_pushingRightButton)
            {
                return;
            }

            UpdateData(_sendNum + 1);

            // Invoke finds the method by its name string, so renaming OnRight would silently stop
            // the repeat.
            Invoke("OnRight", _updateTime);

            // Each step shortens the delay by (0.5 − 0.01) / 5 = 0.098 s. The delays therefore run
            // 0.5, 0.402, 0.304, 0.206 and 0.108, after which the clamp below holds them at 0.01.
            _updateTime -= (FIRST_UPDATE_TIME - MAX_UPDATE_TIME) / 5; //定倍数追記していく

            if (MAX_UPDATE_TIME > _updateTime)
            {
                _updateTime = MAX_UPDATE_TIME;
            }
        }

        /// <summary>
        /// Cancels the pending repeat and clears the flag, so holding ends exactly on release.
        /// </summary>
        public void UpRight()
        {
            if(IsInvoking("OnRight"))
            {
                CancelInvoke("OnRight");
            }
            _pushingRightButton = false; //プッシュを止める
        }

        public void OnClickLeft()
        {
            // Works like OnClickRight but counts downward.
            _updateTime = FIRST_UPDATE_TIME;
            _pushingLeftButton = true; //今プッシュされている
            OnLeft();
        }

        /// <summary>
        /// 枚数ボタン減算
        /// </summary>
        public void OnLeft()
        {

            // Ends the repeat when the count reaches 0, so it never goes negative.
            if (!AbleToLeft())
            {
                return;
            }

            if (!_pushingLeftButton)
            {
                return;
            }

            UpdateData(_sendNum - 1);
            Invoke("OnLeft", _updateTime);

            // Uses the same shrinking schedule as OnRight.
            _updateTime -= (FIRST_UPDATE_TIME - MAX_UPDATE_TIME) / 5; //定倍数追記していく

            if (MAX_UPDATE_TIME > _updateTime)
            {
                _updateTime = MAX_UPDATE_TIME;
            }
        }

        public void UpLeft()
        {
            if (IsInvoking("OnLeft"))
            {
                CancelInvoke("OnLeft");
            }
            _pushingLeftButton = false; //プッシュを止める
        }

        /// <summary>
        /// 投票を決定する
        /// 確認ウィンドウを挟む
        /// 成功でthanksが出る
        /// </summary>
        public void OnClickDecide()
        {
            // UpdateData already disables the button in this state; this guard covers a click that
            // still arrives.
            if(!AbleToDecide())
            {
                return;
            }

            // The character's appearance_code is sent as the unit code. The proxy deducts _sendNum
            // from the held ticket item only after the server replies, and then this callback
            // runs.
            App.proxy.shikihimeVoteProxy.Vote(_shikihimeMasterVO.appearance_code , _sendNum , () =>
            {
                // The thanks window and the closing of this window happen only inside the callback
                // passed to this notice.
                ConfirmWindow confirm = ConfirmWindow.Build("確認", _shikihimeMasterVO.name + "に" + _sendNum + "票投票しました",
                    () =>
                    {

                        var go = Instantiate(_voteThanksWindow);
                        var window = go.GetComponent<VoteThanksWindow>();

                        //投票お礼を開く
                        window.Initialize(_shikihimeMasterVO);

                        //警告ウィンドウのように後ろを開けなくしたい場合
                        Jalriren.SceneController.WindowManager.OpenWithModal(window, true);

                        //このウィンドウを閉じる
                        OnClickCloseButton();
                    }, "閉じる");

                Jalriren.SceneController.WindowManager.OpenWithModal(confirm , true);

            });
        }
        #endregion

        #region Valid
        bool AbleToRight()
        {
            // The upper limit is the snapshot: with 10 held, plus turns off once the count reaches
            // 10.
            if(_haveVoteTicketNum <= _sendNum)
            {
                return false;
            }
            return true;
        }

        bool AbleToLeft()
        {
            if (0 >= _sendNum)
            {
                return false;
            }
            return true;
        }

        bool AbleToDecide()
        {
            // A count of 0, or more than the number held, cannot be sent; with 10 held, both 0 and
            // 11 disable decide.
            if(_sendNum == 0 || _sendNum > _haveVoteTicketNum)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region Close
        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        /// <summary>
        /// Each opener instantiates this window fresh from a prefab, so disposing destroys the
        /// whole GameObject.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
        #endregion
    }
}
