/*
 * Plays a one-shot gacha cut-in for an avatar. Initialize starts loading the face-scene image into
 * the FaceScene child, plus a half-transparent black copy into FaceSceneShadow for the stopper
 * variant. It fills in the name texts, then SetTweens builds and immediately plays a single chain:
 * the label slides in, the names and face slide and fade in, the cut-in holds, and then the whole
 * view fades out. The chain's completion handler clears _isTweening. The Move coroutine waits on
 * that flag and then calls Dispose, which destroys the GameObject. Child objects are found lazily
 * by name and cached.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Jalriren.Core;
using Jalriren.VO;

namespace Scenes.Gacha
{
    public class GachaAvatarCutIn : MonoBehaviour
    {
        private GoTweenFlow _labelTween;
        private GoTweenFlow _nameTween;
        private GoTweenFlow _serifTween;
        private GoTweenFlow _faceTween;
        private GoTweenChain _bgLightTween;
        private GoTween _fadeOutTween;

        private GoTweenConfig _fadeInTweenConfig;
        private GoTweenConfig _fadeOutTweenConfig;
        private GoTweenConfig _labelTweenConfig;
        private GoTweenConfig _nameTweenConfig;
        private GoTweenConfig _serifTweenConfig;
        private GoTweenConfig _faceSceneTweenConfig;

        private GoTweenChain _currentTweenChain;
        /// <summary>
        /// Stopper mode adds the shadow copy, delays the real face by 0.2 s and shortens its slide
        /// from 200 to 50 units.
        /// </summary>
        private bool _isStopper;
        private GameObject _labelGO;
        private GameObject _faceSceneGO;
        private GameObject _faceSceneShadowGO;
        private GameObject _avatarNameGO;
        private GameObject _nameGO;
        private GameObject _rarityStarsGO;

        /// <summary>
        /// Each child property searches by name on first access and caches the result. Because
        /// Unity's null check also matches destroyed objects, a lost object is searched for again,
        /// and a child that cannot be found is searched for on every access.
        /// </summary>
        private GameObject labelGO
        {
            get
            {
                if (_labelGO == null)
                {
                    _labelGO = this.FindDeep("Label", true);
                }
                return _labelGO;
            }
        }

        private GameObject faceSceneGO
        {
            get
            {
                if (_faceSceneGO == null)
                {
                    _faceSceneGO = this.FindDeep("FaceScene", true);
                }
                return _faceSceneGO;
            }
        }
        private GameObject faceSceneShadowGO
        {
            get
            {
                if (_faceSceneShadowGO == null)
                {
                    _faceSceneShadowGO = this.FindDeep("FaceSceneShadow", true);
                }
                return _faceSceneShadowGO;
            }
        }

        private GameObject avatarNameGO
        {
            get
            {
                if (_avatarNameGO == null)
                {
                    // The name texts are looked up under Label, not the whole cut-in.
                    _avatarNameGO = labelGO.FindDeep("AvatarName", true);
                }
                return _avatarNameGO;
            }
        }
        private GameObject nameGO
        {
            get
            {
                if (_nameGO == null)
                {
                    _nameGO = labelGO.FindDeep("Name", true);
                }
                return _nameGO;
            }
        }
        private GameObject rarityStarsGO
        {
            get
            {
                if (_rarityStarsGO == null)
                {
                    _rarityStarsGO = labelGO.FindDeep("RarityStars", true);
                }
                return _rarityStarsGO;
            }
        }
        /// <summary>
        /// Set true when the chain starts and false in its completion handler; Move polls it.
        /// </summary>
        private bool _isTweening;

        public void Initialize(AvatarVO vo, bool isStopper = false)
        {
            _isStopper = isStopper;

            // The load callback is not tracked, so the face image may arrive after the tweens have
            // started. It then appears under CanvasGroups whose alpha is already animating.
            SceneLoader.Instance.LoadAssetBundleAsync(vo.master.face_scene_image_path,
                (asset) =>
                {
                    Instantiate(asset, faceSceneGO.transform, false);

                    // The shadow copy is made only in stopper mode and only when the shadow child
                    // exists.
                    if (_isStopper && faceSceneShadowGO != null)
                    {
                        GameObject faceSceneShadow = (GameObject)Instantiate(asset, faceSceneShadowGO.transform, false);
                        // Iterating a Transform visits direct children only, so only the
                        // first-level Images are tinted black at alpha 0.5; deeper Images keep
                        // their colours.
                        foreach (Transform transform in faceSceneShadow.transform)
                        {
                            var image = transform.GetComponent<Image>();
                            if (image != null)
                            {
                                image.color = new Color(0f, 0f, 0f, 0.5f);
                            }
                        }
                    }
                });

            // Label is activated before SetTweens reads and moves it.
            labelGO.SetActive(true);
            ShikihimeMasterVO shikihimeVO = App.core.shikihimeMasters[vo.master.shikihime_code];
            nameGO.GetComponent<Text>().text = shikihimeVO.name;
            avatarNameGO.GetComponent<Text>().text = vo.master.name;
            SetTweens();
        }

        private void SetTweens()
        {
            // The fade-in config is shared by every fade-in tween below; the fade-out config is
            // used only on the root CanvasGroup.
            _fadeInTweenConfig = new GoTweenConfig()
                .addTweenProperty(new FloatTweenProperty("alpha", 1.0f));
            _fadeOutTweenConfig = new GoTweenConfig()
                .addTweenProperty(new FloatTweenProperty("alpha", 0.0f));

            CanvasGroup nameCanvasGroup = nameGO.GetComponent<CanvasGroup>();
            CanvasGroup avatarNameCanvasGroup = avatarNameGO.GetComponent<CanvasGroup>();
            CanvasGroup faceSceneCanvasGroup = faceSceneGO.GetComponent<CanvasGroup>();
            // The shadow object may be absent; every shadow step checks for null.
            CanvasGroup faceSceneShadowCanvasGroup = (faceSceneShadowGO != null) ? faceSceneShadowGO.GetComponent<CanvasGroup>() : null;
            // Alphas start at zero so every fade-in begins from invisible.
            nameCanvasGroup.alpha = 0;
            avatarNameCanvasGroup.alpha = 0;
            faceSceneCanvasGroup.alpha = 0;
            if (faceSceneShadowCanvasGroup != null)
            {
                faceSceneShadowCanvasGroup.alpha = 0;
            }

            // The label starts 1300 units to the left and the relative +1300 tween brings it back
            // to x 0.
            labelGO.GetRectTransform().anchoredPosition = new Vector2(-1300f, 0f);
            _labelTweenConfig = new GoTweenConfig()
                .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(1300f, 0f), true));
            _nameTweenConfig = new GoTweenConfig()
                .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(200f, 0f), true));
            _serifTweenConfig = new GoTweenConfig()
                .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(200f, 0f), true));
            if (_isStopper)
            {
                _faceSceneTweenConfig = new GoTweenConfig()
                .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-50f, 0f), true));
            }
            else
            {
                _faceSceneTweenConfig = new GoTweenConfig()
                    .addTweenProperty(new AnchoredPositionTweenProperty(new Vector2(-200f, 0f), true));
            }


            _labelTween = new GoTweenFlow()
                .insert(0f, new GoTween(labelGO.transform,
                                        0.4f,
                                        _labelTweenConfig));


            // setIsFrom makes the relative offset the starting point. The name therefore enters
            // from 200 units to the right and settles at its layout position while fading in over
            // 0.3 s.
            _nameTween = new GoTweenFlow()
                .insert(0f, new GoTween(nameGO.transform,
                                        0.3f,
                                        _nameTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(nameCanvasGroup,
                                        0.3f,
                                        _fadeInTweenConfig));

            _serifTween = new GoTweenFlow()
                .insert(0f, new GoTween(avatarNameGO.transform,
                                        0.4f,
                                        _serifTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(avatarNameCanvasGroup,
                                        0.4f,
                                        _fadeInTweenConfig));

            // Face slides in from the left: by 200 units normally, or by 50 units in stopper mode.
            _faceTween = new GoTweenFlow();

            if (_isStopper)
            {
                // The shadow steps are skipped when the prefab has no shadow child.
                if (faceSceneShadowGO != null)
                {
                    // Shadow starts at 0 s and the real face at 0.2 s, so the face settles over
                    // its shadow 0.2 s later; each part takes 0.4 s.
                    _faceTween.insert(0f, new GoTween(faceSceneShadowGO.transform,
                                        0.4f,
                                        _faceSceneTweenConfig.setIsFrom()))
                    .insert(0f, new GoTween(faceSceneShadowCanvasGroup,
                                        0.4f,
                                        _fadeInTweenConfig));
                }
                _faceTween.insert(0.2f, new GoTween(faceSceneGO.transform,
                                        0.4f,
                                        _faceSceneTweenConfig.setIsFrom()))
                .insert(0.2f, new GoTween(faceSceneCanvasGroup,
                                        0.4f,
                                        _fadeInTweenConfig));
            }
            else
            {
                _faceTween.insert(0f, new GoTween(faceSceneGO.transform,
                                        0.4f,
                                        _faceSceneTweenConfig.setIsFrom()))
                .insert(0f, new GoTween(faceSceneCanvasGroup,
                                        0.4f,
                                        _fadeInTweenConfig));
            }

            // Fades the root CanvasGroup, which hides the whole cut-in at once.
            _fadeOutTween = new GoTween(GetComponent<CanvasGroup>(), 0.4f, _fadeOutTweenConfig);


            GoTweenFlow textTween = new GoTweenFlow();
            if (_isStopper)
            {
                // Within the text flow, the avatar name starts at 0 s, the shikihime name at 0.3 s
                // and the face at 0.8 s. The flow therefore lasts 1.2 s, or 1.4 s in stopper mode
                // with the extra 0.2 s face delay.
                textTween.insert(0f, _serifTween)
                    .insert(0.3f, _nameTween)
                    .insert(0.8f, _faceTween);
            }
            else
            {
                textTween.insert(0f, _serifTween)
                    .insert(0.3f, _nameTween)
                    .insert(0.8f, _faceTween);
            }

            // Total run is 0.4 s label + 1.2 s text (1.4 s in stopper mode) + 1.0 s hold + 0.4 s
            // fade-out, which is about 3.0 s (3.2 s in stopper mode).
            _currentTweenChain = new GoTweenChain()
                .append(_labelTween)
                .append(textTween)
                .appendDelay(1.0f)
                .append(_fadeOutTween);
            _currentTweenChain.setOnCompleteHandler(tween =>
            {
                // Clearing the flag here is what releases the wait in Move.
                _currentTweenChain.destroy();
                _isTweening = false;
            });
            _currentTweenChain.play();
            _isTweening = true;
        }

        public IEnumerator Move()
        {
            // Waits one frame at a time until the chain finishes, then tears the cut-in down.
            yield return new WaitWhile(() => _isTweening);
            Dispose();
        }

        /// <summary>
        /// Can also be called directly to end the cut-in early; it stops the chain and destroys the
        /// GameObject.
        /// </summary>
        public void Dispose()
        {
            _currentTweenChain.destroy();
            Destroy(gameObject);
        }

    }
}
