/*
 * Shows one avatar level's chip animation, name, key-ring ability and active skill, and lets the
 * user step through the other levels that share its appearance_code. Initialize starts an
 * asynchronous chip load and caches the records one level below and above. The dec/inc handlers
 * then shift those three records along by one level and redraw through UpdateAvatarData.
 * CheckLevelButtonIsActive keeps each button usable only while a neighbour exists. Dispose
 * releases the load subscription before destroying the window.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalriren.SceneController;
using Jalriren.Core;
using Jalriren.VO;
using Scenes.UnitMenu;
using Jalriren.SwfMovieClip;
using System;
using UniLinq;

namespace Scenes.Gacha
{
    public class AvatarInfoWindow : WindowBase
    {
        [SerializeField] private Text _avatarNameText;
        [SerializeField] private KeyRingAbilityModule _keyRingAbiliryModule;
        [SerializeField] private SkillDetailIcon _selectedSkill;
        [SerializeField] private Text _skillTitleText;
        [SerializeField] private Text _skillDescriptionText;
        [SerializeField] private GameObject _shikihimeDetailWindow;
        [SerializeField] private ShikihimeMovieClip _movieClip;
        [SerializeField] private Jalriren.UI.ShadingButton _decButton;
        [SerializeField] private Jalriren.UI.ShadingButton _incButton;

        private AvatarMasterVO _avatarMasterVO;
        /// <summary>
        /// Kept so Dispose can release the chip load if the window closes before the asset arrives.
        /// </summary>
        private IDisposable _charChipLoadSubscription;

        /// <summary>
        /// Records one level below and one level above the shown avatar with the same
        /// appearance_code; null when no such level exists.
        /// </summary>
        private AvatarMasterVO _decAvatarMasterVO;
        private AvatarMasterVO _incAvatarMasterVO;

        public void Initialize(Jalriren.VO.AvatarMasterVO avatarMasterVO)
        {
            _avatarMasterVO = avatarMasterVO;
            _charChipLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(avatarMasterVO.chip_path,
                (asset) =>
                {
                    // The bundle asset is cast to GameObject and is expected to carry a
                    // MovieClipAsset component.
                    var clip = ((asset as GameObject).GetComponent<MovieClipAsset>() as MovieClipAsset);
                    _movieClip.gameObject.SetActive(true);
                    _movieClip.Initialize(clip);
                    // Jumping to "stay_f" and stopping straight away shows the chip held at that
                    // pose rather than animating.
                    _movieClip.GotoAndPlay("stay_f", true);
                    _movieClip.Stop();
                });

            // List.Find returns null when nothing matches. For a level 3 avatar this looks up
            // levels 2 and 4; if level 1 is shown, the lower record stays null.
            _decAvatarMasterVO = MasterVO.Instance.AvatarMasterVOs.Find(a => a.appearance_code == _avatarMasterVO.appearance_code && a.level == _avatarMasterVO.level - 1);
            _incAvatarMasterVO = MasterVO.Instance.AvatarMasterVOs.Find(a => a.appearance_code == _avatarMasterVO.appearance_code && a.level == _avatarMasterVO.level + 1);
            // Must run after both neighbours are looked up, because it reads them to set the
            // buttons.
            CheckLevelButtonIsActive();

            // The dictionary indexer throws if the shikihime code is missing from the master data.
            ShikihimeMasterVO shikihimeMaster = MasterVO.Instance.ShikihimeMasterDic[_avatarMasterVO.shikihime_code];

            _keyRingAbiliryModule.SetAbility(avatarMasterVO);

            // テキスト類
            _avatarNameText.text = string.Format("{0} {1} Lv.{2}", shikihimeMaster.name, avatarMasterVO.name, avatarMasterVO.level);
            var skillMaster = App.core.activeAbilityMasterDic[avatarMasterVO.active_ability_code];
            _selectedSkill.SetData(skillMaster);
            _skillTitleText.text = string.Format("{0}Lv.{1}", skillMaster.name, skillMaster.level);
            _skillDescriptionText.text = skillMaster.description;
        }

        /// <summary>
        /// Redraws only the text, ability and skill parts; the chip animation stays the one loaded
        /// in Initialize.
        /// </summary>
        private void UpdateAvatarData()
        {
            ShikihimeMasterVO shikihimeMaster = MasterVO.Instance.ShikihimeMasterDic[_avatarMasterVO.shikihime_code];
            _keyRingAbiliryModule.SetAbility(_avatarMasterVO);
            _avatarNameText.text = string.Format("{0} {1} Lv.{2}", shikihimeMaster.name, _avatarMasterVO.name, _avatarMasterVO.level);
            var skillMaster = App.core.activeAbilityMasterDic[_avatarMasterVO.active_ability_code];
            _selectedSkill.SetData(skillMaster);
            _skillTitleText.text = string.Format("{0} Lv.{1}", skillMaster.name, skillMaster.level);
            _skillDescriptionText.text = skillMaster.description;
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        public void OnClickDetailButton()
        {
            ShikihimeDetailWindow detailWindow = Instantiate(_shikihimeDetailWindow).GetComponent<ShikihimeDetailWindow>();
            ShikihimeMasterVO shikihimeMaster = MasterVO.Instance.ShikihimeMasterDic[_avatarMasterVO.shikihime_code];
            // Picks the job for this shikihime at its first rarity; FirstOrDefault yields null
            // when no job matches.
            JobMasterVO jobMaster = App.core.jobMasters.Values.FirstOrDefault(a => a.shikihime_code == shikihimeMaster.code && a.rarity == shikihimeMaster.first_rarity);
            var ability_codes = jobMaster.active_ability_codes;
            // The filter gathers the masters whose codes the job lists, but in dictionary order.
            var activeAbilities = App.core.activeAbilityMasterDic.Where(a => ability_codes.Contains(a.Key)).Select(a => a.Value).ToList();
            // Joining from ability_codes restores the job's own order and repeats an ability for
            // each time its code appears. For example, codes [7, 3] give ability 7 followed by
            // ability 3.
            activeAbilities = ability_codes.Join(activeAbilities, x => x, y => y.code, (x, y) => y).ToList();

            detailWindow.Initialize(shikihimeMaster, jobMaster, activeAbilities);
            WindowManager.OpenWithModal(detailWindow);
        }

        public void OnClickLevelDecButton()
        {
            if (_decAvatarMasterVO != null)
            {
                // Shifts the window down one level. Starting from dec=2, shown=3, inc=4, this
                // gives inc=3 and shown=2, then looks up level 1 as the new dec.
                _incAvatarMasterVO = _avatarMasterVO;
                _avatarMasterVO = _decAvatarMasterVO;
                _decAvatarMasterVO = MasterVO.Instance.AvatarMasterVOs.Find(a => a.appearance_code == _avatarMasterVO.appearance_code && a.level == _avatarMasterVO.level - 1);
                UpdateAvatarData();
                CheckLevelButtonIsActive();
            }
        }

        public void OnClickLevelIncButton()
        {
            if (_incAvatarMasterVO != null)
            {
                // Mirror of the decrement shift: from dec=2, shown=3, inc=4, this gives dec=3 and
                // shown=4, then looks up level 5.
                _decAvatarMasterVO = _avatarMasterVO;
                _avatarMasterVO = _incAvatarMasterVO;
                _incAvatarMasterVO = MasterVO.Instance.AvatarMasterVOs.Find(a => a.appearance_code == _avatarMasterVO.appearance_code && a.level == _avatarMasterVO.level + 1);
                UpdateAvatarData();
                CheckLevelButtonIsActive();
            }
        }
        private void CheckLevelButtonIsActive()
        {
            // A missing neighbour disables its button; the null guards in the click handlers cover
            // the same case.
            _decButton.interactable = (_decAvatarMasterVO != null) ? true : false;
            _incButton.interactable = (_incAvatarMasterVO != null) ? true : false;
        }

        protected override void Dispose()
        {
            // Nulled after disposal so a repeated Dispose does not release the subscription twice.
            if (_charChipLoadSubscription != null)
            {
                _charChipLoadSubscription.Dispose();
                _charChipLoadSubscription = null;
            }

            base.Dispose();
            // The window destroys its own GameObject after the base teardown.
            Destroy(gameObject);
        }
    }
}
