/*
 * Runs the new-player flow. Before the scene is entered it logs in, loads the opening story and
 * plays it. PlayerCreate is passed to the story player as the handler that creates a player from a
 * name. When the story ends _initialized is set; Update then waits until the faye proxy also
 * exists, starts the first solo battle in the game-start area with party 0, and raises
 * IsNewPlayer. PlayerCreate sends the create request and polls the server until the player is
 * reported created. On success it starts the UUID login; on final failure it clears the saved
 * login id and returns to the title scene.
 */
using UnityEngine;
using Jalriren.Core;
using Jalriren.VO;
using System;
using UniRx;

namespace Jalriren.SceneController
{
    public class PlayerCreateSceneController : SceneControllerBase
    {
        /// <summary>
        /// Static flag raised when the first battle is launched and never cleared here.
        /// </summary>
        public static bool IsNewPlayer = false;
        /// <summary>
        /// Set by the story's end callback and consumed once by Update.
        /// </summary>
        private bool _initialized = false;

        public override string sceneName { get { return "PlayerCreate"; } }

        public override DisplayType displayType { get { return DisplayType.Fullscreen; } }

        public override string bgmName { get { return bgmNone; } }

        protected override void Awake()
        {
            base.Awake();
            // Each step starts inside the previous step's completion callback, so login, story
            // loading and playback run strictly in that order.
            onBeforeEnter += () =>
            {
                App.proxy.userProxy.Login(() =>
                {
                    App.proxy.storyProxy.LoadGameStartStory(() =>
                     {
                         //ストーリーを再生してからプレイヤー作成
                         StoryManager.Instance.storyPlay(App.core.gameStartStoryVO, () =>
                         {
                             this._initialized = true;
                         }
                         , PlayerCreate
                         );
                     }
                    );
                }
                );
            };
        }

        protected override void Update()
        {
            // Both flags are needed because the story can end before the faye proxy exists.
            // Clearing _initialized first makes the battle load fire only once.
            if (this._initialized && App.Instance.fayeProxyCreated)
            {
                _initialized = false;
                var raidAreaCode = App.core.gameInfoVO.game_start_area_code;
                var partyOrder = 0;
                // Party 0 is both added to the selected parties and used as the only raid party
                // order.
                var party = App.core.partyVOs[partyOrder];
                App.core.selectedPartyVOs.Add(party);
                var raidPartyOrder = new int[] { partyOrder };
                SoloBattleScene.Load(raidAreaCode, raidPartyOrder, false);
                PlayerCreateSceneController.IsNewPlayer = true;

            }


        }

        private IObservable<bool> PlayerCreatedObservable()
        {
            // Wraps one CheckPlayerCreated call. A false result becomes OnError, which lets the
            // Retry below subscribe again and ask again. A request error instead opens the failure
            // dialog directly and neither emits a value nor raises an error.
            return Observable.Create<bool>(observer =>
            {
                App.proxy.playerProxy.CheckPlayerCreated(
                    (isFinished) =>
                    {
                        Debug.unityLogger.Log(isFinished);
                        if (isFinished)
                        {
                            observer.OnNext(isFinished);
                        }
                        else
                        {
                            observer.OnError(new Exception());
                        }

                    },
                    error =>
                    {
                        WindowManager.OpenWithModal(ConfirmWindow.Build(
                            titleStr: "プレイヤー作成失敗",
                            mainStr: "プレイヤー作成に失敗しました。\nタイトル画面に戻ります。",
                            onConfirmClick: () =>
                            {
                                StoryManager.Instance.ForceStopStory();
                                TapStartSceneController.Load();
                            },
                            closeButtonText: "閉じる"
                        ));
                    }
                );

                // Returns an empty disposable, so disposing the subscription does not cancel a
                // pending request.
                return Disposable.Empty;
            });
        }


        public void PlayerCreate(string name, Action callback)
        {
            App.proxy.playerProxy.Create(name, delegate (LitJson.JsonData _)
            {
                // The caller's callback runs first, as soon as the create response arrives; the
                // creation check starts after it.
                callback();
                // Every attempt, including each retry, waits 2 seconds before subscribing.
                // Retry(10) bounds how often a false check is asked again before Catch takes over.
                PlayerCreatedObservable()
                    .DelaySubscription(TimeSpan.FromSeconds(2.0f))
                    .Retry(10)//10回までリトライ
                    .Catch<bool, Exception>(ex =>
                     {
                         Debug.unityLogger.LogWarning("Warning", "Finally");
                         // Clearing and saving the stored uuid drops the login id after the final
                         // failure.
                         SavableSingleton<LoginID>.Instance.uuid = string.Empty;
                         SavableSingleton<LoginID>.Instance.Save();

                          WindowManager.OpenWithModal(ConfirmWindow.Build(
                             titleStr: "プレイヤー作成失敗",
                             mainStr: "プレイヤー作成に失敗しました。\nタイトル画面に戻ります。",
                             onConfirmClick: () =>
                             {
                                 StoryManager.Instance.ForceStopStory();
                                 TapStartSceneController.Load();
                             },
                             closeButtonText: "閉じる"
                         ));

                         return Observable.Empty<bool>();
                     })
                    .Subscribe(
                        delegate (bool isFinished)
                        {
                            // Only a true result reaches this handler. It then starts the UUID
                            // login and reports the new player to AppsFlyerManager.
                            App.Instance.UuidLoginStart();
                            AppsFlyerManager.Instance.trackCreatedPlayer();
                        });
                // Runs right after the check is scheduled, not after it succeeds, and only if a
                // player object already exists.
                if (App.core.playerVO != null)
                    App.core.playerVO.isFirst = true;
            }, null);
        }

        protected override void OnQuitCompleteLocal()
        {
            Dispose();
        }
    }
}
