/*
 * Shows one character's name, reading, line, description and scene image, and leads on to voting.
 * Both Initialize overloads end in SetData, which stores the master that OnClickVoteButton later
 * passes on. Voting opens the decide window only when the ticket item exists and its count is
 * nonzero; otherwise a notice opens instead.
 */
using System;
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Event
{
    public class VoteDatailWindow : WindowBase
    {
        const float BackNameNum = 1.5f; //ネームプレート計算時の背景補正


        [SerializeField] Text _bigName; //大文字
        [SerializeField] Text _smalName;//小文字
        [SerializeField] Text _descriptionText; //説明
        [SerializeField] Text _serif; //式姫のセリフ

        [SerializeField] Transform _characterParent; //キャラクター親

        [SerializeField] GameObject _shikihimeVoteDecideWondowGO; //投票するウィンドウ

        ShikihimeMasterVO _shikihimeMaster;

        /// <summary>
        /// Clicking the modal backdrop closes this window with the same animated close.
        /// </summary>
        public override Action onClickModal
        {
            get
            {
                return () => { OnClickClose(); };
            }
        }

        /// <summary>
        /// Looks up the master by the unit's shikihime_code in App.core.shikihimeMasters.
        /// </summary>
        public void Initialize(UnitVO unitVO)
        {
            //式姫マスターを見る
            var master = App.core.shikihimeMasters[unitVO.shikihime_code];

            SetData(master);
        }


        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="shikihimeVO"></param>
        public void Initialize(ShikihimeMasterVO shikihimeVO)
        {
            SetData(shikihimeVO);
        }

        /// <summary>
        /// 構築
        /// </summary>
        /// <param name="shikihimeVO"></param>
        private void SetData(ShikihimeMasterVO shikihimeVO)
        {
            _shikihimeMaster = shikihimeVO;
            _bigName.text = shikihimeVO.name;

            //名前分の距離に動かす
            RectTransform smalRect = _smalName.rectTransform;
            // Places the reading after the large name at font size × (name length − 1.5). For
            // example, a 40-point, 2-character name gives x = 40 × 0.5 = 20.
            smalRect.anchoredPosition = new Vector2(_bigName.fontSize * (shikihimeVO.name.Length - BackNameNum) ,0 );

            _smalName.text = shikihimeVO.ruby;

            // preferredWidth depends on the text, so this line must come after the reading is set.
            smalRect.sizeDelta = new Vector2(_smalName.preferredWidth , smalRect.sizeDelta.y);

            _serif.text = shikihimeVO.full_message;

            _descriptionText.text = shikihimeVO.full_description;


            // The image loads asynchronously. Passing false to SetParent keeps the prefab's local
            // layout under _characterParent.
            SceneLoader.Instance.LoadAssetBundleAsync(shikihimeVO.face_scene_image_path, asset => {

                var chara = GameObject.Instantiate((GameObject)asset);

                chara.transform.SetParent(_characterParent, false);
            });


        }

        /// <summary>
        /// ウィンドウを閉じる
        /// </summary>
        public void OnClickClose()
        {
            AnimationClose();
        }

        public void OnClickVoteButton()
        {
            ItemMasterVO item = MasterVO.Instance.ItemMasterVOs.Find(a => a.code == ShikihimeVoteDecideWindow.TICKET_CODE);

            // If the ticket master is missing or its count is zero, a notice opens instead of the
            // decide window.
            if(item != null && item.have_num != 0)
            {
                var go = Instantiate(_shikihimeVoteDecideWondowGO);
                var window = go.GetComponent<ShikihimeVoteDecideWindow>();

                //投票ウィンドウを開く
                window.Initialize(_shikihimeMaster);

                //警告ウィンドウのように後ろを開けなくしたい場合
                Jalriren.SceneController.WindowManager.OpenWithModal(window, true);

            }
            else
            {
                ConfirmWindow confirm = ConfirmWindow.Build("確認", "投票券を持っていないため投票できません",null, "閉じる");

                Jalriren.SceneController.WindowManager.OpenWithModal(confirm , true);
            }

        }

        /// <summary>
        /// This window is instantiated per opening, so disposing destroys its GameObject.
        /// </summary>
        protected override void Dispose()
        {
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
