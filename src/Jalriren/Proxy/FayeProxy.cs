/*
 * Connects the game to a Faye pub/sub server for realtime play. Subscription methods open player,
 * battle, matching, guild, chat and system channels, and each JSON payload that arrives is passed
 * to a newly built handler object. Command methods fill Faye.Message dictionaries and send them
 * through Publish, mostly to the battle command channel. CreateClient must run before every method
 * except Disconnect, because those methods use _client without a null check. Channel-name fields
 * and three boolean flags are shared between the Open, Close and publish methods. A failed publish
 * ends in a modal dialog that leads to ReturnToTitle.
 */
using System;
using System.Linq;
using Jalriren.VO;
using LitJson;
using Jalriren.Battle;
using Jalriren.Core;
using Jalriren.Proxy.Faye;

namespace Jalriren.Proxy
{
    /// <summary>
    /// Besides the Faye client, it holds the names of the battle and guild channels currently in
    /// use and flags that stop matching and chat channels from being subscribed twice.
    /// </summary>
    public class FayeProxy : BaseProxy, IRealtimeBattleProxy
    {
        /// <summary>
        /// Null until CreateClient runs; Disconnect is the only method that checks for null.
        /// </summary>
        global::Faye.Client _client;

        /// <summary>
        /// Set to "/battle/{id}/command" by OpenBattleCh and cleared by CloseBattleCh. Nearly every
        /// battle command is published here, so those commands expect OpenBattleCh to have run
        /// first.
        /// </summary>
        String _battleCmdCh;
        /// <summary>
        /// Used as the subscribed info channel, as the channel name read by CloseBattleCh, and as
        /// the target of BattleNotifyStampCmd.
        /// </summary>
        String _battleInfoCh;
        /// <summary>
        /// Stores the last guild channel opened, so CloseGuildCh knows which channel to
        /// unsubscribe.
        /// </summary>
        String _guildCh;

        /// <summary>
        /// Each flag becomes true when a subscription is requested, not when the server confirms
        /// it. The matching Close method or Reset sets it back to false.
        /// </summary>
        bool _isConnectingMatchingList = false;
        bool _isConnectingMatchingInfo = false;
        bool _isConnectingChat = false;

        /// <summary>
        /// OpenChatCh and CloseChatCh both copy this array and add the player's private chat
        /// channel, so an edit here changes both the subscribe list and the unsubscribe list.
        /// </summary>
        public string[] channels = {
            "/chat/world",
            "/chat/question",
            "/chat/guild"
        };

        /// <summary>
        /// The Faye message lambdas read these fields each time a message arrives, not when the
        /// subscription is made. A callback assigned after the channel is opened still reaches the
        /// next MatchingEventHandler.
        /// </summary>
        public Action onUpdateMember;
        public Action onRoomCountChange;
        public Action<int, string> onStampReceive;

        /// <summary>
        /// Read when each chat message arrives and passed to a new ChatEventHandler, just like the
        /// matching callbacks.
        /// </summary>
        public Action<MessageVO> onReceiveChatMessage;

        public FayeProxy()
        {

        }

        /// <summary>
        /// Each call builds a new client from the configured URL. onTrigger is assigned straight
        /// after construction so that transport up/down events reach OnTrigger.
        /// </summary>
        public void CreateClient()
        {
            UnityEngine.Debug.Log("App.serverConfig.fayeUrl:" + App.serverConfig.fayeUrl);
            _client = new global::Faye.Client(App.serverConfig.fayeUrl);
            _client.onTrigger = OnTrigger;
        }

        /// <summary>
        /// Clears only the three flags. It does not unsubscribe or touch the channel-name fields,
        /// so after a Reset the next Open call for matching list, matching info or chat subscribes
        /// again.
        /// </summary>
        public void Reset()
        {
            _isConnectingMatchingList = false;
            _isConnectingMatchingInfo = false;
            _isConnectingChat = false;
        }

        /// <summary>
        /// Forwards to the client's HandleMessage. Unlike Disconnect, it has no null guard, so
        /// CreateClient must have run.
        /// </summary>
        public void HandleMessage()
        {
            _client.HandleMessage();
        }

        public void Disconnect()
        {
            if (_client == null) return;
            _client.Disconnect();
        }

        /// <summary>
        /// Disconnects first, then closes windows, stops any story, clears the flags, cancels asset
        /// loading and drops the current raid battle. The asset-bundle loader reset and the
        /// clearing of MasterVO.Instance wait for the title scene's load callback, so they run only
        /// after that scene has loaded.
        /// </summary>
        public void ReturnToTitle()
        {
            Disconnect();
            UnityEngine.Debug.Log("ReturnToTitle: Disconnect!");
            SceneController.WindowManager.CloseAllWindow();
            UnityEngine.Debug.Log("ReturnToTitle: CloseAllWindow!");
            StoryManager.Instance.ForceStopStory();
            UnityEngine.Debug.Log("ReturnToTitle: ForceStopStory!");
            Reset();
            UnityEngine.Debug.Log("ReturnToTitle: Reset!");
            SceneLoader.Instance.CancelLoadingAsset();
            UnityEngine.Debug.Log("ReturnToTitle: CancelLoadingAsset!");
            App.core.currentRaidBattle = null;
            SceneController.TapStartSceneController.Load(() =>
            {
                UnityEngine.Debug.Log("ReturnToTitle: Load TapStartScene!");
                Core.AssetBundle.AssetBundleManager.ResetAssetBundleLoader();
                UnityEngine.Debug.Log("ReturnToTitle: ResetAssetBundleLoader!");
                MasterVO.Instance = null;
            });
        }

        /// <summary>
        /// Logs only the transport up and down events; any other event name is ignored. A down
        /// event is logged as an error but starts no reconnect or recovery here.
        /// </summary>
        void OnTrigger(String eventName)
        {
            switch (eventName)
            {
                case "transport:up":
                    UnityEngine.Debug.Log("Faye: CONNECTION:UP");
                    break;
                case "transport:down":
                    UnityEngine.Debug.LogError("Faye: CONNECTION:DOWN");
                    break;
            }
        }

        /// <summary>
        /// The promise resolves with 1 from the subscribe success callback, so code chained on it
        /// waits for the subscription to be confirmed; the value 1 itself carries no information. A
        /// PlayerEventHandler is built for each payload and is not stored here.
        /// </summary>
        public RSG.Utils.Promise<int> OpenPlayerCh()
        {
            RSG.Utils.Promise<int> promise = new RSG.Utils.Promise<int>();
            _client.Subscribe(App.core.playerVO.player_ch, (json) =>
            {
                PlayerEventHandler handler = new PlayerEventHandler(json);
            },
            () =>
            {
                promise.Resolve(1);
            });
            return promise;
        }

        /// <summary>
        /// Works like OpenPlayerCh on the player's battle channel. Each payload goes to a
        /// BattleEventHandler tagged "playerBattleCh", and the promise resolves on subscribe
        /// success.
        /// </summary>
        public RSG.Utils.Promise<int> OpenPlayerBattleCh()
        {
            RSG.Utils.Promise<int> promise = new RSG.Utils.Promise<int>();
            _client.Subscribe(App.core.playerVO.player_battle_ch, (json) =>
            {
                BattleEventHandler handler = new BattleEventHandler("playerBattleCh", json);
            },
            () => {
                promise.Resolve(1);
            });
            return promise;
        }

        /// <summary>
        /// Builds both channel names from battle_id; for example, 42 gives "/battle/42/info" and
        /// "/battle/42/command". Only the info channel is subscribed; the command name is only a
        /// publish target. onSuccess may be null and is passed to Subscribe unchanged.
        /// </summary>
        public void OpenBattleCh(int battle_id, Action onSuccess = null)
        {
            _battleInfoCh = "/battle/" + battle_id + "/info";
            _client.Subscribe(_battleInfoCh, (json) =>
            {
                BattleEventHandler handler = new BattleEventHandler("battleCh", json);
            },
            onSuccess);

            _battleCmdCh = "/battle/" + battle_id + "/command";
        }

        /// <summary>
        /// Returns early if no info channel was ever set. Otherwise it unsubscribes the info
        /// channel (its callback logs the name) and nulls the command channel, so later battle
        /// commands have no channel name.
        /// </summary>
        public void CloseBattleCh()
        {
            if (_battleInfoCh == null) return;
            _client.Unsubscribe(_battleInfoCh, (json) =>
            {
                Util.Utils.Log("battle unsubscribe: " + _battleInfoCh);
            });
            _battleCmdCh = null;
        }

        /// <summary>
        /// If the flag is already set, the promise resolves at once and no second subscription is
        /// made. Otherwise the flag is set before Subscribe, and the promise resolves on the
        /// success callback.
        /// </summary>
        public RSG.Utils.Promise<int> OpenMatchingListCh()
        {
            RSG.Utils.Promise<int> promise = new RSG.Utils.Promise<int>();

            if (_isConnectingMatchingList == true)
            {
                promise.Resolve(1);
            }
            else 
            {
                _isConnectingMatchingList = true;
                _client.Subscribe("/matching/list", (json) =>
                {
                    MatchingEventHandler handler = new MatchingEventHandler("matchingListCh", json, 
                        onUpdateMember, onRoomCountChange, onStampReceive);
                },
                () =>
                {
                    promise.Resolve(1);
                });
            }
            return promise;
        }

        /// <summary>
        /// Skips everything when the flag is false, so a close without a matching open never sends
        /// an unsubscribe.
        /// </summary>
        public void CloseMatchingListCh()
        {
            if (_isConnectingMatchingList == false) return;
            _isConnectingMatchingList = false;
            _client.Unsubscribe("/matching/list", (json) => {});
        }

        /// <summary>
        /// One flag covers every matching id. While one matching channel is open, a call with a
        /// different id returns without subscribing. No completion callback or promise is offered.
        /// </summary>
        public void OpenMatchingCh(int matchingId)
        {
            if (_isConnectingMatchingInfo == true) return;
            _isConnectingMatchingInfo = true;
            _client.Subscribe(MatchingCh(matchingId), (json) =>
            {
                MatchingEventHandler handler = new MatchingEventHandler("matchingInfoCh", json, 
                    onUpdateMember, onRoomCountChange, onStampReceive);
            });
        }

        /// <summary>
        /// The channel name is rebuilt from the argument rather than stored, so the caller must
        /// pass the id used to open it. For example, opening 7 and closing 8 clears the flag but
        /// unsubscribes "/matching/8".
        /// </summary>
        public void CloseMatchingCh(int matchingId)
        {
            if (_isConnectingMatchingInfo == false) return;
            _isConnectingMatchingInfo = false;
            _client.Unsubscribe(MatchingCh(matchingId), (json) => { });
        }

        /// <summary>
        /// For example, 15 becomes "/matching/15". BattleEntryChatCmd also uses it to choose its
        /// publish target.
        /// </summary>
        String MatchingCh(int matchingId)
        {
            return "/matching/" + matchingId;
        }

        /// <summary>
        /// Overwrites _guildCh on every call, so after two opens CloseGuildCh unsubscribes only the
        /// latest guild channel. Payloads are passed to a GuildEventHandler with the label
        /// "battleCh".
        /// </summary>
        public void OpenGuildCh(int guild_id, Action onSuccess = null)
        {
            _guildCh = "/guilds/" + guild_id;
            _client.Subscribe(_guildCh, (json) =>
            {
                GuildEventHandler handler = new GuildEventHandler("battleCh", json);
            },
            onSuccess);
        }

        /// <summary>
        /// Unsubscribes the stored guild channel and clears the field, so a second close returns at
        /// the null guard.
        /// </summary>
        public void CloseGuildCh()
        {
            if (_guildCh == null) return;
            _client.Unsubscribe(_guildCh, (json) =>
            {
                Util.Utils.Log("guild unsubscribe: " + _guildCh);
            });
            _guildCh = null;
        }


        /// <summary>
        /// Subscribes to four channels in one call: the three fixed chat channels plus the player's
        /// private chat channel. The promise resolves right after Subscribe is called, without
        /// waiting for a success callback. A repeated call while the flag is set only resolves.
        /// </summary>
        public RSG.Utils.Promise<int> OpenChatCh()
        {
            RSG.Utils.Promise<int> promise = new RSG.Utils.Promise<int>();

            if(_isConnectingChat == true)
            {
                promise.Resolve(1);
                return promise;
            }

            _isConnectingChat = true;
            var channelList = channels.ToList();
            channelList.Add(App.core.playerVO.player_private_chat_ch);
            _client.Subscribe(channelList, (json) =>
            {
                ChatEventHandler handler = new ChatEventHandler(json, onReceiveChatMessage);
            });
            promise.Resolve(1);

            return promise;
        }

        /// <summary>
        /// Unlike the other Close methods, it has no flag check. It clears the flag and
        /// unsubscribes each channel one at a time, rebuilding the list from the current playerVO.
        /// </summary>
        public void CloseChatCh()
        {
            _isConnectingChat = false;
            var channelList = channels.ToList();
            channelList.Add(App.core.playerVO.player_private_chat_ch);
            channelList.ForEach(channel =>
            {
                _client.Unsubscribe(channel, (json) => { });
            });
        }

        /// <summary>
        /// Has no guard flag, so each call makes another subscription. The promise resolves as soon
        /// as Subscribe has been called.
        /// </summary>
        public RSG.Utils.Promise<int> OpenSystemCh()
        {
            RSG.Utils.Promise<int> promise = new RSG.Utils.Promise<int>();

            _client.Subscribe("/system", (json) =>
            {
                SystemEventHandler handler = new SystemEventHandler(json);
            });
            promise.Resolve(1);

            return promise;
        }

        
        public delegate void FayeCallback();

        /*** 送信系 ***/

        void Publish(string channelName, global::Faye.Message message)
        {
            // Every outgoing command goes through here. Success is ignored. On failure, any
            // running tutorial is stopped and a modal confirm window opens, and its single button
            // calls ReturnToTitle, so any failed send ends with the player back at the title
            // screen.
            _client.Publish(channelName, message)
            .Done((i) => { })
            .Catch((exception) =>
            {
                TutorialPlayer.Instance.ForceStopTutorial();

                string title = "サーバと切断";
                string body = "サーバとの接続が切れました。 \nタイトル画面に戻ります。";
                var window = SceneController.ConfirmWindow.Build(title,
                    body,
                    ReturnToTitle, "閉じる");
                SceneController.WindowManager.OpenWithModal(window);
            });
        }

        /// <summary>
        /// Sends to the matching channel of App.core.currentMatchingVO, not to the battle command
        /// channel, and carries the player name instead of ids or a timer.
        /// </summary>
        public void BattleEntryChatCmd(String message)
        {
            var msg = new global::Faye.Message();
            msg["command_type"] = "chat";
            msg["name"] = App.core.playerVO.name;
            msg["message"] = message;
            Publish(MatchingCh(App.core.currentMatchingVO.id), msg);
        }

        /// <summary>
        /// Reads the 2x-speed setting from BattleSpeed.Instance. It returns the same timer value it
        /// put in the message, so the caller holds exactly what was sent.
        /// </summary>
        public Int32 BattleStartCmd()
        {
            Int32 publish_timer = Util.Utils.GetTimer();
            var msg = new global::Faye.Message();
            msg["command_type"] = "start";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["speed2x"] = BattleSpeed.Instance.is_speedx2;
            msg["publish_timer"] = publish_timer;
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        /// <summary>
        /// Stamps a fresh timer into the message but does not return it, unlike BattleStartCmd and
        /// BattleSyncUnitCmd.
        /// </summary>
        public void BattleSyncAllCmd()
        {
            var msg = new global::Faye.Message();
            msg["command_type"] = "sync_all";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["publish_timer"] = Util.Utils.GetTimer();
            Publish(_battleCmdCh, msg);
        }

        /// <summary>
        /// Identifies the unit to sync by unit type and battle index and returns the timer that was
        /// sent.
        /// </summary>
        public Int32 BattleSyncUnitCmd(int a_unit_type, int a_battle_index)
        {
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "sync_unit";
            msg["player_id"] = App.core.playerVO.id;
            msg["unit_type"] = a_unit_type;
            msg["battle_index"] = a_battle_index;
            msg["client_id"] = App.loader.client_id;
            msg["publish_timer"] = publish_timer;
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        /// <summary>
        /// Carries only the command type and the two ids, with no timer and no message counter.
        /// </summary>
        public void BattlePlayerIdsCmd()
        {
            var msg = new global::Faye.Message();
            msg["command_type"] = "player_ids";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            Publish(_battleCmdCh, msg);
        }


        /// <summary>
        /// Same minimal payload as BattlePlayerIdsCmd, with command type "mode".
        /// </summary>
        public void BattleModeCmd()
        {
            var msg = new global::Faye.Message();
            msg["command_type"] = "mode";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            Publish(_battleCmdCh, msg);
        }


        //ユーザーが行動を選択したコマンド（攻撃）
        public int BattleAttackSelectedTargetCmd(UnitVO a_unitVO, UnitVO a_target_unitVO)
        {
            // The shared counter in App.core is increased before use, so a counter of 4 sends 5.
            // Only the attack, item and ability commands increase it; speed, pause, auto-target,
            // sortie and wait do not.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "battle_command";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["enemy_index"] = a_target_unitVO.battle_index; ;
            msg["publish_timer"] = publish_timer;
            Util.Utils.Log("BattleAttackSelectedTargetCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        //ユーザーが行動を選択したコマンド（倍速）
        public void BattleSpeedCmd(bool speed2x)
        {
            // Sends the flag given by the caller; BattleStartCmd instead reads it from
            // BattleSpeed.Instance.
            var msg = new global::Faye.Message();
            msg["command_type"] = "battle_speed";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["speed2x"] = speed2x;
            Publish(_battleCmdCh, msg);
        }

        //ユーザーが行動を選択したコマンド（一時停止）
        public void BattlePauseCmd(bool pause)
        {
            // Sends the pause state as given, with no timer and no message counter.
            var msg = new global::Faye.Message();
            msg["command_type"] = "pause";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["pause"] = pause;
            Publish(_battleCmdCh, msg);
        }

        // バトル中アイテム使用
        public int BattleItemOneCommandCmd(UnitVO a_unitVO, UnitVO a_target_unitVO, ItemVO a_itemVO)
        {
            // Item commands use the key target_index, while attack and enemy-ability commands use
            // enemy_index.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "battle_item";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = a_target_unitVO.battle_index;
            msg["item_code"] = a_itemVO.item_code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleItemOneCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }


        /// <summary>
        /// The target is fixed at 0 whatever units are present, so the payload names only the user,
        /// the item and the whole party.
        /// </summary>
        public int BattleItemPartyCommandCmd(UnitVO a_unitVO, ItemVO a_itemVO)
        {
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "battle_item";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = 0; //全体0で確定
            msg["item_code"] = a_itemVO.item_code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleItemPartyCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }


        /// <summary>
        /// The payload is field for field the same as BattleItemPartyCommandCmd, so the receiver
        /// cannot tell the two calls apart.
        /// </summary>
        public int BattleItemAllCommandCmd(UnitVO a_unitVO, ItemVO a_itemVO)
        {
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "battle_item";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = 0; //とりあえず全体ターゲットは0でみておく
            msg["item_code"] = a_itemVO.item_code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleItemPartyCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }



        // バトル中スキル(敵単体)
        public int BattleAbilityEnemyOneCommandCmd(UnitVO a_unitVO, EnemyUnitVO a_enemyUnitVO, ActiveAbilityVO a_activeAbilityVO)
        {
            // Uses command type "ability_enemy" and puts the chosen enemy's battle index in
            // enemy_index.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "ability_enemy";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["enemy_index"] = a_enemyUnitVO.battle_index;
            msg["ability_code"] = a_activeAbilityVO.code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleAbilityEnemyOneCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        // バトル中スキル(敵全体)
        public int BattleAbilityEnemyAllCommandCmd(UnitVO a_unitVO, ActiveAbilityVO a_activeAbilityVO)
        {
            // Same command type as the single-enemy version; the only difference is enemy_index 0.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "ability_enemy";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["enemy_index"] = 0; //全体
            msg["ability_code"] = a_activeAbilityVO.code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleAbilityEnemyAllCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }


        // バトル中スキル(味方単体)
        public int BattleAbilityOneCommandCmd(UnitVO a_unitVO, UnitVO a_target_unitVO, ActiveAbilityVO a_activeAbilityVO)
        {
            // Uses command type "ability_player" with the ally's battle index in target_index.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "ability_player";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = a_target_unitVO.battle_index;
            msg["ability_code"] = a_activeAbilityVO.code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleAbilityOneCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        // バトル中スキル(味方PT)
        public int BattleAbilityPartyAllCommandCmd(UnitVO a_unitVO, ActiveAbilityVO a_activeAbilityVO)
        {
            // Builds the same payload as BattleAbilityPlayerAllCommandCmd; both send target_index
            // 0.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "ability_player";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = 0; //とりあえず全体ターゲットは0でみておく
            msg["ability_code"] = a_activeAbilityVO.code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleAbilityPartyAllCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }


        // バトル中スキル(味方全体PV)
        public int BattleAbilityPlayerAllCommandCmd(UnitVO a_unitVO, ActiveAbilityVO a_activeAbilityVO)
        {
            // Apart from the log text, identical to BattleAbilityPartyAllCommandCmd.
            App.core.battle_message_id++;
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "ability_player";
            msg["player_id"] = App.core.playerVO.id;
            msg["battle_message_id"] = App.core.battle_message_id;
            msg["client_id"] = App.loader.client_id;
            msg["battle_index"] = a_unitVO.battle_index;
            msg["target_index"] = 0; //とりあえず全体ターゲットは0でみておく
            msg["ability_code"] = a_activeAbilityVO.code;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleAbilityPlayerAllCommandCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }


        // 自動ターゲット設定(敵単体)
        public int BattleSetAutoTargetCmd(EnemyUnitVO a_enemyUnitVO)
        {
            // Sends a target choice, not an action, so the message counter is left alone; only the
            // enemy's battle index and the timer are sent.
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "set_auto_target";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["target_index"] = a_enemyUnitVO.battle_index;
            msg["publish_timer"] = publish_timer;

            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        // 出撃
        public int BattleSortieCmd()
        {
            // The command type on the wire is "sally". The timer is both sent and returned.
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "sally";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleSortieCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        // 待機
        public int BattleWaitCmd()
        {
            // Same shape as BattleSortieCmd with command type "wait".
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "wait";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("battleWaitCmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        //スタンプ実装
        public int BattleNotifyStampCmd(Battle.BattleInfo.Stamp stamp)
        {
            // Goes to the info channel, not the command channel, inside a two-level envelope:
            // {info_type:"stamp", info:{player_id, client_id, stamp:{stamp_name, player_id,
            // in_battle}}}. The outer player_id is the sender; the inner one comes from the stamp.
            // The timer is returned but not put in the message.
            Int32 publish_timer = Util.Utils.GetTimer();

            JsonData stamp_json = new JsonData();
            stamp_json["stamp_name"] = stamp.stamp_name;
            stamp_json["player_id"] = stamp.player_id;
            stamp_json["in_battle"] = stamp.in_battle;

            var msg = new global::Faye.Message();
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["stamp"] = stamp_json;

            var msg2 = new global::Faye.Message();
            msg2["info_type"] = "stamp";
            msg2["info"] = msg;

            Util.Utils.Log("BattleNotifyStampCmd=" + msg2.ToJson());
            Publish(_battleInfoCh, msg2);

            return publish_timer;
        }

        //敵のAI設定を変更できるようにした
        // AI On/Offコマンド
        public int SetAICmd(bool is_set)
        {
            // The command type starts as "unset_ai" and becomes "set_ai" only when is_set is true.
            Int32 publish_timer = Util.Utils.GetTimer();

            var msg = new global::Faye.Message();
            msg["command_type"] = "unset_ai";
            if (is_set) msg["command_type"] = "set_ai";

            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            msg["publish_timer"] = publish_timer;

            Util.Utils.Log("setAICmd=" + msg.ToJson());
            Publish(_battleCmdCh, msg);

            return publish_timer;
        }

        //未実装
        public int BattleChangeUnitCmd(int slotNo1 ,int a_battle_index, int slotNo2, int b_battle_index)
        {
            Int32 publish_timer = Util.Utils.GetTimer();

            return publish_timer;
        }

        /// <summary>
        /// Sends the "force_win" command with only the player and client ids, no timer and no
        /// message counter.
        /// </summary>
        public void ForceWinCmd()
        {
            var msg = new global::Faye.Message();
            msg["command_type"] = "force_win";
            msg["player_id"] = App.core.playerVO.id;
            msg["client_id"] = App.loader.client_id;
            Publish(_battleCmdCh, msg);
        }



    } //FayeProxy
}
