/*
 * One row of the character list. UpdateContent stores the row's master and shows its name and
 * face, and a click opens a detail window for that stored master as a modal.
 */
using Jalriren.VO;
using Scenes.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Event
{
    public class ShikihimeListItem : Jalriren.UI.TableViewCell<ShikihimeMasterVO>
    {

        [SerializeField] Text _shikihimeName;
        [SerializeField] ProfileFaceIcon _unitFaceIcon; //式姫の画像
        [SerializeField] GameObject _voteDatailWindow; //投票ウィンドウ

        ShikihimeMasterVO _shikihimeMaster;

        public override void UpdateContent(ShikihimeMasterVO shikihimeVO)
        {
            _shikihimeMaster = shikihimeVO;
            _shikihimeName.text = shikihimeVO.name;
            _unitFaceIcon.SetUnitFaceIcon(shikihimeVO.appearance_code);
        }

        public void OnClick()
        {
            // A new copy of the window prefab is made for each click; VoteDatailWindow destroys
            // its own GameObject when disposed.
            var go = Instantiate(_voteDatailWindow);
            var window = go.GetComponent<VoteDatailWindow>();

            //投票詳細を開く
            window.Initialize(_shikihimeMaster);

            //警告ウィンドウのように後ろを開けなくしたい場合
            Jalriren.SceneController.WindowManager.OpenWithModal(window , true);
        }
    }
}
