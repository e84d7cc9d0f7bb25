/*
 * Modal window showing one avatar master's details: the chip animation, key ring abilities, a name
 * line with the shikihime name and level, and the active skill. Initialize fills everything from
 * the master and the lookup tables. Dispose releases the chip load before the window object is
 * destroyed.
 */
using Jalriren.Core;
using Jalriren.SceneController;
using Jalriren.SwfMovieClip;
using Jalriren.VO;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.UnitMenu
{
    public class AvatarStatusDetailWindow : WindowBase
    {
        [SerializeField]
        private Text _avatarNameText;
        [SerializeField]
        private KeyRingAbilityModule _keyRingAbiliryModule;
        [SerializeField]
        private SkillDetailIcon _selectedSkill;
        [SerializeField]
        private Text _skillTitleText;
        [SerializeField]
        private Text _skillDescriptionText;
        [SerializeField]
        private ShikihimeMovieClip _movieClip;

        private AvatarMasterVO _avatarMasterVO;
        private IDisposable _charChipLoadSubscription;

        public void Initialize(AvatarMasterVO avatarMasterVO)
        {
            _avatarMasterVO = avatarMasterVO;

            // The chip is shown paused on the stay_f label once the asset bundle loads.
            _charChipLoadSubscription = SceneLoader.Instance.LoadAssetBundleAsync(avatarMasterVO.chip_path, (asset => {
                MovieClipAsset movieClipAsset = (asset as GameObject).GetComponent<MovieClipAsset>();
                _movieClip.gameObject.SetActive(true);
                _movieClip.Initialize(movieClipAsset);
                _movieClip.GotoAndPlay("stay_f");
                _movieClip.Stop();
            }));
            // This lookup and the active ability lookup below throw if the code is missing.
            ShikihimeMasterVO shikihimeMasterVO = MasterVO.Instance.ShikihimeMasterDic[_avatarMasterVO.shikihime_code];

            _keyRingAbiliryModule.SetAbility(avatarMasterVO);

            // The line reads shikihime name, outfit name, then " Lv." and the level; the skill
            // title below has no space before "Lv.".
            _avatarNameText.text = shikihimeMasterVO.name + " " + avatarMasterVO.name + " Lv." + avatarMasterVO.level;

            var activeAbilityMasterVO = App.core.activeAbilityMasterDic[avatarMasterVO.active_ability_code];
            _selectedSkill.SetData(activeAbilityMasterVO);
            _skillTitleText.text = activeAbilityMasterVO.name + "Lv." + activeAbilityMasterVO.level;
            _skillDescriptionText.text = activeAbilityMasterVO.description;
        }

        public void OnClickCloseButton()
        {
            AnimationClose();
        }

        protected override void Dispose()
        {
            // The subscription is disposed before the base teardown runs and the object is
            // destroyed.
            if (_charChipLoadSubscription != null)
            {
                _charChipLoadSubscription.Dispose();
                _charChipLoadSubscription = null;
            }
            base.Dispose();
            Destroy(gameObject);
        }
    }
}
