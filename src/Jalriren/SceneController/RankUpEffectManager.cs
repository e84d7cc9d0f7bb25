/*
 * Plays the rank-up presentation. RankUp snapshots the old rank and AP, reloads the player, fills
 * RankUpModule and starts OpenRankUpAnimation. That animation turns the face cut-in edge-on, and
 * ChangeFaceScene waits for this before swapping the NPC objects and playing the main chain held
 * in _chain. Taps come back through OnClickRankUpModule with the module's state: TANKO skips to
 * the end of _chain, and CLOSE runs CloseRankUpAnimation, which swaps the objects back, hides the
 * module and may show the rate box.
 */
using System.Collections;
using Jalriren.Core;
using Jalriren.UI;
using Jalriren.VO;
using UnityEngine;
using Jalriren.Util;
using Jalriren.Core.AssetBundle;

namespace Jalriren.SceneController
{
	public class RankUpEffectManager : MonoBehaviour
	{
        [SerializeField] private RankUpModule        _rankUpModule;
        [SerializeField] private Jalriren.Sound.SEContainer _rankupSE;
        [SerializeField] private Jalriren.Sound.SEContainer _tankoJumpSE;

        private GoTweenChain    _chain;
        private CutInOut        _faceSceneCutInOut;
        private Transform        _originalParentTransform;
        private GameObject      _npcObject;

        [SerializeField] private GameObject _npcDifGO;



        public void RankUp(CutInOut faceSceneCutInOut, GameObject npcObject = null)
        {
            _faceSceneCutInOut = faceSceneCutInOut;

            // A null argument keeps the NPC object from an earlier call.
            if(npcObject != null)
            {
                _npcObject = npcObject;
            }

            // 旧ランク保持
            RankUpVO rankUpVO = new RankUpVO();
            // Both the rank and the max job level slots take the player's rank, on the before side
            // here and on the after side in the callback.
            rankUpVO.before_max_job_level = rankUpVO.before_rank = App.core.playerVO.rank;
            rankUpVO.before_max_ap = App.core.playerVO.max_ap;
            // AP is captured before the reload so the heal can be derived: 20 before and 95 after
            // gives healAP 75.
            int currentAP = App.core.playerVO.ap;

            // 新ランク取得（playerを更新）
            App.proxy.playerProxy.LoadSelf(
                () =>
                {
                    // Button groups refresh only when rank 10 is crossed: 9 to 10 refreshes, 10 to
                    // 11 does not.
                    if (rankUpVO.before_max_job_level < 10 && App.core.playerVO.rank >= 10)
                    {
                        ButtonGroupManager.Instance.UpdateButtonGroups();
                    }

                    // プレイヤー情報更新

                    //　現在T-AP -　旧ランク時T-AP　＝　回復T-AP
                    int healAP = App.core.playerVO.ap - currentAP;

                    rankUpVO.after_max_job_level = rankUpVO.after_rank = App.core.playerVO.rank;
                    rankUpVO.after_max_ap = App.core.playerVO.max_ap;

                    // True only when rank 15 is crossed, e.g. 14 to 15 or 12 to 16. The flag is
                    // captured in the click callback so the close step knows about it.
                    bool withReview = rankUpVO.before_rank <= 14 && rankUpVO.after_rank >= 15;

                    _rankUpModule.Initialize(rankUpVO, healAP, (state) => { OnClickRankUpModule(state, withReview); });

                    OpenRankUpAnimation();

                    AppsFlyerManager.Instance.trackRankUp();
                });
        }



        private void OpenRankUpAnimation()
        {
            // 部位替え
            RectTransform npcRT = _faceSceneCutInOut.transform as RectTransform;

            // Replaces any earlier chain; the tap handler acts on whichever chain is current.
            _chain = new GoTweenChain();

            GoTween moveNPCToSouth = npcRT.scaleTo(0.5f, new Vector3(1.1f, 0.9f, 1f), GoEaseType.Linear);
            GoTweenFlow moveToLeft = new GoTweenFlow();
            moveToLeft.insert(0f, _faceSceneCutInOut.transform.scaleTo(0.25f, new Vector3(1f, 1f, 1f)));
            moveToLeft.insert(0f, npcRT.anchoredPositionTo(0.5f, new Vector2(-360, 50f), GoEaseType.CircOut));
            moveToLeft.setOnBeginHandler((t) => 
            {
                _tankoJumpSE.PlaySE();
            });

            GoTweenFlow ribonMainIn = new GoTweenFlow();
            ribonMainIn.insert(0f, _rankUpModule.RibonFadeInTween());
            ribonMainIn.insert(0f, npcRT.anchoredPositionTo(0.5f, new Vector2(-360f, -380f), GoEaseType.ExpoOut));

            GoTween mainContentF = _rankUpModule.MainFadeInTween();

            // The tweens are already built, so reparenting here only changes where the face draws.
            // It is moved back in CloseRankUpAnimation.
            _faceSceneCutInOut.transform.SetParent(_rankUpModule.transform); 

            // Later siblings draw on top in Unity UI, so the ribbon covers the reparented face.
            _rankUpModule.transform.Find("Ribbon").transform.SetAsLastSibling();

            // This turns the face edge-on and plays alone. The chain's first step turns it back to
            // 0, so the NPC swap happens while it is invisible.
            GoTween InverseTankoRotation = (npcRT as Transform).rotationTo(0.25f, new Vector3(0f, 90f, 0f));

            _chain.append((npcRT as Transform).rotationTo(0.25f, new Vector3(0f, 0f, 0f)));

            _chain.append(moveNPCToSouth);
            _chain.append(moveToLeft);
            _chain.appendDelay(0.5f);

            _chain.append(ribonMainIn);
            _chain.append(mainContentF);

            // Runs on natural completion only; a tap removes it before forcing complete and starts
            // the voice and info itself, so they are started once per route.
            _chain.setOnCompleteHandler( (t) => {
                _rankupSE.PlaySE();

                VoiceMasterVO.LoadVoice(10, 0, 2, (voice) => {
                    SoundManager.Instance.PlayVoice(voice.voice_path);

                    StartCoroutine(_rankUpModule.ShowInfoAsync());
                });


                t.destroy();
            }); 
            

            InverseTankoRotation.play();

            // The chain is started from the coroutine, not here, so it cannot begin before the
            // flip ends.
            StartCoroutine(ChangeFaceScene(InverseTankoRotation, _chain));


        }

        private IEnumerator ChangeFaceScene(GoTween tankoRotate, GoTweenChain chain)
        {
            // 裏面に切り替わるまで待つ
            yield return new WaitWhile(() => tankoRotate.state == GoTweenState.Running);

            // The NPC object is optional; without one, only _npcDifGO is switched.
            if (_npcObject != null)
            {
                _npcObject.SetActive(false);
            }

            _npcDifGO.SetActive(true);

            chain.play();
        }

        private void OnClickRankUpModule(int state, bool withReview)
        {
            switch (state)
            {
                case (int)RankUpModule.STATE.TANKO:

                    // A TANKO tap after the chain has finished does nothing. Setting POPNUM first
                    // makes further taps match no case until ShowInfoAsync sets CLOSE.
                    if (_chain != null && _chain.state == GoTweenState.Running)
                    {
                        _rankUpModule.state = RankUpModule.STATE.POPNUM;
                        _chain.setOnCompleteHandler(null);
                        _chain.complete();
                        _chain.destroy();
                        _rankupSE.PlaySE();


                        Jalriren.VO.VoiceMasterVO.LoadVoice(10, 0, 2, (voice) => {
                            SoundManager.Instance.PlayVoice(voice.voice_path);

                            StartCoroutine(_rankUpModule.ShowInfoAsync());
                        });
                    }
                break;

                case (int)RankUpModule.STATE.CLOSE:

                    // NONE matches no case, so taps during the close animation are ignored.
                    _rankUpModule.state = RankUpModule.STATE.NONE;
                    CloseRankUpAnimation( withReview );

                break;
            }
        }

        private void CloseRankUpAnimation(bool withReview)
        {
            // 部位替え
            RectTransform npcRT = _faceSceneCutInOut.transform as RectTransform;
            // 戻しバグ防止
            npcRT.transform.SetParent(transform);

            GoTweenChain chain = new GoTweenChain();

            GoTweenFlow ribonMainOut = new GoTweenFlow();
            ribonMainOut.insert(0f, _rankUpModule.RibonFadeOutTween());
            ribonMainOut.insert(0f, npcRT.anchoredPositionTo(0.5f, new Vector2(-480f, -460f)));

            chain.append(ribonMainOut);
            chain.append(_rankUpModule.MainFadeOutTween());
            // This ends edge-on again. The complete handler swaps the objects back and then turns
            // the face to 0, mirroring the opening flip.
            chain.append((npcRT as Transform).rotationTo(0.25f, new Vector3(0, 90, 0)));

            chain.setOnCompleteHandler((t) => 
            {
                if (_npcObject != null)
                {
                    _npcObject.SetActive(true);
                }

                _npcDifGO.SetActive(false);
                GoTween setRotationReset = (npcRT as Transform).rotationTo(0.25f, new Vector3(0, 0, 0));
                setRotationReset.setOnCompleteHandler( (x) => 
                {
                    _rankUpModule.gameObject.SetActive(false);

                    // The chain is destroyed only after the rotation reset finishes, and the
                    // module is hidden first.
                    t.destroy();

                    if (withReview)
                    {
                        Scenes.Shared.RateBoxManager.Instance.IncrementCustomCounter(5);
                        Scenes.Shared.RateBoxManager.Instance.ShowRateBox(false);
                    }
                });
            });

            chain.play();
        }

    }
}
