using System;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.Proxy;
using Jalriren.Sound;
using Jalriren.UI;
using Jalriren.VO;
using Scenes.Matching;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UniLinq;

namespace Jalriren.SceneController
{
    public class ChatWindow : MonoBehaviour
    {
        private const float THRESHOLD_FIX_SCROLL_Y = -100.0f;

        private const int MAX_WORLD_MESSAGE_LIST_NUM    = 50;
        private const int MAX_GUILD_MESSAGE_LIST_NUM    = 100;
        private const int MAX_PERSONAL_MESSAGE_LIST_NUM = 50;
        private const int MAX_GUILD_MEMBER_LIST_NUM     = 50;
        private const int MAX_PERSONAL_MEMBER_LIST_NUM  = 100;

        [SerializeField] private GameObject           _modalGO;
        [SerializeField] private RectTransform        _mainContentRt;

        [SerializeField] private GameObject _myMessageListItemPrefab;
        [SerializeField] private GameObject _myStampMessageListItemPrefab;
        [SerializeField] private GameObject _otherMessageListItemPrefab;
        [SerializeField] private GameObject _otherStampMessageListItemPrefab;
        [SerializeField] private GameObject _otherPlayerListItemPrefab;

        [SerializeField] private GameObject _worldTabGO;
        [SerializeField] private GameObject _guildTabGO;
        [SerializeField] private GameObject _personalTabGO;
        [SerializeField] private GameObject _questionTabGO;
        [SerializeField] private GameObject _guildBadgeGO;
        [SerializeField] private GameObject _personalBadgeGO;

        [SerializeField] private ShadingButton _sendButton;
        [SerializeField] private ShadingButton _stampButton;

        [SerializeField] private ChatHeader     _chatHeader;
        [SerializeField] private StampModule    _stampModule;

        [SerializeField] private InputField _input;

        [SerializeField] private GameObject _worldChatMessageListGO;
        [SerializeField] private GameObject _guildChatMessageListGO;
        [SerializeField] private GameObject _personalChatMessageListGO;
        [SerializeField] private GameObject _questionChatMessageListGO;
        [SerializeField] private GameObject _guildChatMemberListGO;
        [SerializeField] private GameObject _personalChatMemberListGO;

        [SerializeField] private SEContainer _pageSEContainer;
        [SerializeField] private SEContainer _stampSE;

        [SerializeField] private EventTrigger _inputEventTrigger;

        [SerializeField] private GameObject _chatProfileWindowPrefab;

        public PlayerVOBase currentChatPlayerVO;

        private WorldChatMessageList    _worldChatMessageList;
        private GuildChatMessageList    _guildChatMessageList;
        private PersonalChatMessageList _personalChatMessageList;
        private QuestionChatMessageList _questionChatMessageList;
        private GuildChatMemberList     _guildChatMemberList;
        private PersonalChatMemberList  _personalChatMemberList;

        private bool _opened;

        public bool opened
        {
            get { return _opened; }
        }

        public DateTime guildLastCloseTime;
        public DateTime personalLastCloseTime;

        private enum MODE
        {
            INIT,
            WORLD,  //ワールドチャット
            GUILD,  //ギルドチャット
            PERSONAL, //パーソナルチャット
            QUESTION, //質問チャット
            GUILD_MEMBER,  //ギルドチャットユーザーリスト
            PERSONAL_MEMBER,  //パーソナルチャットユーザーリスト
        }
        private ChatWindow.MODE _mode;

        void Awake()
        {
            _worldChatMessageList = _worldChatMessageListGO.GetComponent<WorldChatMessageList>();
            _worldChatMessageList.Initialize();

            _questionChatMessageList = _questionChatMessageListGO.GetComponent<QuestionChatMessageList>();
            _questionChatMessageList.Initialize();

            _guildChatMessageList = _guildChatMessageListGO.GetComponent<GuildChatMessageList>();
            _guildChatMessageList.Initialize();

            _personalChatMessageList = _personalChatMessageListGO.GetComponent<PersonalChatMessageList>();
            _personalChatMessageList.Initialize();

            _guildChatMemberList = _guildChatMemberListGO.GetComponent<GuildChatMemberList>();
            _guildChatMemberList.Initialize();

            _personalChatMemberList = _personalChatMemberListGO.GetComponent<PersonalChatMemberList>();
            _personalChatMemberList.Initialize();

            OnClickWorldTab();

            guildLastCloseTime    = App.Now;
            personalLastCloseTime = App.Now;
            _guildBadgeGO.SetActive(false);
            _personalBadgeGO.SetActive(false);

            // 入力欄のサロゲート文字対応(iOSのみ完全対応が不可能なため削除対応)
            this._input.onValueChanged.AddListener( (_) => {
                this.DeleteSurrogateText();
            } );

            // Viewアニメーション
            this._input.onEndEdit.AddListener((val) =>
            {
                if (Input.GetKeyDown(KeyCode.Escape))
                {
                    // jumpには主にIMEの変換キャンセルで入る
                    return;
                }

                if (!this._input.interactable)
                {
                    // ギルドメンバー画面ではこの処理は行わない
                    return;
                }

                GetCurrentList().viewPortRT.sizeDelta = new Vector2(
                    GetCurrentList().viewPortRT.sizeDelta.x,
                    GetCurrentList().viewPortHeight
                );
            });
        }

        public void DeleteSurrogateText()
        {
            string text = string.Empty;
            foreach (var c in this._input.text.ToCharArray())
            {
                if (!char.IsSurrogate(c))
                {
                    text += c;
                }
            }
            this._input.text = text;
        }

        public void OnPointerClickInputField()
        {
            if (this._mode == MODE.GUILD_MEMBER || this._mode == MODE.PERSONAL_MEMBER)
            {
                // ギルド・フレンドリストでは通知のスクロール位置を固定しない
                return;
            }
            
            float height;
            if (this._chatHeader.gameObject.activeSelf)
            {
                //ヘッダーが表示されている時の高さ
                height =  193;
            }
            else
            {
                //ヘッダーが非表示の時の高さ
                height =  255;
            }

            GetCurrentList().viewPortRT.sizeDelta = new Vector2(
                GetCurrentList().viewPortRT.sizeDelta.x,
                height
            );
        }

        public void OnClickSendButton()
        {
            if (this._mode == MODE.GUILD_MEMBER || this._mode == MODE.PERSONAL_MEMBER)
            {
                // ギルド・フレンドリストでは送信できないように
                return;
            }
            
            string message = _input.text;
            
            switch (this._mode)
            {
                case MODE.WORLD:
                case MODE.QUESTION:
                    App.proxy.messageProxy.Create(message, (int)(_mode), 0, 0, null);
                    break;
                case MODE.GUILD:
                    App.proxy.messageProxy.Create(message, (int)(_mode), App.core.playerVO.guild_id, 0, null);
                    break;
                case MODE.PERSONAL:
                    App.proxy.messageProxy.Create(message, (int)(_mode), 0, currentChatPlayerVO.id, null);
                    break;
            }
            _input.text = string.Empty;
        }

        public void Open()
        {
            App.proxy.messageProxy.Load(
                () =>
                {
                    SceneLoader.Instance.mainOverlay.upperSmallChatArea.SetBadge(false);
                    SetListOnOpen();
                    ActivateLastOpenedList();

                    _opened = true;
                    OpenTween();
                },
                null
            );
        }

        public void OpenForPersonalChat(PlayerVOBase playerVOBase)
        {
            currentChatPlayerVO = playerVOBase;
            App.proxy.messageProxy.Load(
                () =>
                {
                    SceneLoader.Instance.mainOverlay.upperSmallChatArea.SetBadge(false);

                    SetListOnOpen();
                    _mode = MODE.INIT;
                    OnClickPersonalButton(currentChatPlayerVO);

                    _opened = true;
                    OpenTween();
                },
                null
            );
        }

        /// <summary>チャットウィンドウOpen時に、全リストを生成</summary>
        private void SetListOnOpen()
        {
            List<MessageVO> worldMessageVOs = new List<MessageVO>(App.core.messageVOList);
            List<MessageVO> questionMessageVOs = new List<MessageVO>(App.core.questionMessageVOList);
            List<MessageVO> guildMessageVOs = new List<MessageVO>(App.core.guildMessageVOList);

            List<MessageVO> orderedMessageVOs = worldMessageVOs.Concat(questionMessageVOs).OrderBy((vo) => vo.id).ToList();
            orderedMessageVOs = orderedMessageVOs.Concat(guildMessageVOs).OrderBy((vo) => vo.id).ToList();

            CreateMessageListItems(orderedMessageVOs);
        }

        /// <summary>前回開いていたリストをアクティブ</summary>
        private void ActivateLastOpenedList()
        {
            MODE lastMode = this._mode;
            this._mode = MODE.INIT;
            switch (lastMode)
            {
                case MODE.WORLD:
                    OnClickWorldTab();
                    break;
                case MODE.QUESTION:
                    OnClickQuestionTab();
                    break;
                case MODE.GUILD:
                    OnClickGuildTab();
                    break;
                case MODE.GUILD_MEMBER:
                    OnClickGuildMemberButton();
                    break;
                case MODE.PERSONAL:
                    OnClickPersonalButton(currentChatPlayerVO);
                    break;
                case MODE.PERSONAL_MEMBER:
                    OnClickPersonalTab();
                    break;
            }
        }

        private void CreateMessageListItems(List<MessageVO> newMessageVOs, bool personal = false)
        {
            if (personal)
            {
                _personalChatMessageList.ClearList();
            }
            else
            {
                _worldChatMessageList.ClearList();
                _questionChatMessageList.ClearList();
                _guildChatMessageList.ClearList();
            }

            foreach (MessageVO messageVO in newMessageVOs)
            {
                CreateMessageListItem(messageVO);
            }
        }

        private void CreateMessageListItem(MessageVO messageVO)
        {
            Transform newListItemTf = null;
            ChatListBase targetList = GetListForType(messageVO.message_type);
            if (targetList.contentRT.childCount >= targetList.maxListNum)
            {
                Destroy(targetList.contentRT.GetChild(0).gameObject);
            }

            if (messageVO.stamp_name != null)
            {
                //スタンプメッセージ
                if (messageVO.playerVOBase.id == App.core.playerVO.id)
                {
                    newListItemTf = Instantiate(_myStampMessageListItemPrefab).transform;
                }
                else
                {
                    newListItemTf = Instantiate(_otherStampMessageListItemPrefab).transform;
                }
                newListItemTf.GetComponent<StampMessageListItem>().Initialize(
                    messageVO,
                    OnClickFaceIcon
                );
            }
            else
            {
                //テキストメッセージ
                if (messageVO.playerVOBase.id == App.core.playerVO.id)
                {
                    newListItemTf = Instantiate(_myMessageListItemPrefab).transform;
                }
                else
                {
                    newListItemTf = Instantiate(_otherMessageListItemPrefab).transform;
                }
                newListItemTf.GetComponent<MessageListItem>().Initialize(
                    messageVO,
                    OnClickFaceIcon
                );
            }
            newListItemTf.SetParent(targetList.contentRT, false);
        }

        public void OnReceiveMessage(MessageVO messageVO)
        {
            if (!_opened || messageVO.playerVOBase.id <= 0)
            {
                // チャット画面が開いていない時、システムメッセージへの受信は行わない
                return;
            }

            if (!CheckMessageToMe(messageVO, false))
            {
                //ターゲットがちぐはぐの場合は追加しない
                return;
            }

            CreateMessageListItem(messageVO);

            if (messageVO.message_type == (int)(_mode))
            {
                if (messageVO.stamp_name != null)
                {
                    _stampSE.PlaySE();
                }
                else
                {
                    _pageSEContainer.PlaySE();
                }

                if (GetCurrentList().contentRT.anchoredPosition.y < THRESHOLD_FIX_SCROLL_Y)
                {
                    //0以下でスクロールバー出現
                    return;
                }
                GetCurrentList().contentRT.anchoredPosition = new Vector2(0.0f, 0.0f);
            }
        }

        public void SetBadge(MessageVO messageVO)
        {
            if (messageVO.playerVOBase.id <= 0)
            {
                // システムメッセージへの受信は行わない
                return;
            }

            if (!CheckMessageToMe(messageVO, true))
            {
                //ターゲットがちぐはぐの場合はバッジ表示即さない
                return;
            }

            //ギルド未読Badgeを更新
            if (_mode != MODE.GUILD && messageVO.message_type == (int)(MODE.GUILD) && messageVO.parsed_time > this.guildLastCloseTime)
            {
                _guildBadgeGO.SetActive(true);
            }
            //パーソナル未読Badgeを更新
            else if (_mode != MODE.PERSONAL && messageVO.message_type == (int)(MODE.PERSONAL) && messageVO.parsed_time > this.personalLastCloseTime)
            {
                _personalBadgeGO.SetActive(true);
            }
        }

        /// <summary>受け取ったメッセージが自分と結びつきがあるか判定する</summary>
        private bool CheckMessageToMe(MessageVO messageVO, bool forBadge)
        {
            switch (messageVO.message_type)
            {
                //respons_logic.md 6. LINE_TYPE参照。
                //ワールド・質問・システムメッセージは、必ず表示
                case (int)MODE.WORLD:
                case (int)MODE.QUESTION:
                case 11: // システムメッセージ
                    return true;
                case (int)MODE.GUILD:
                    return CheckGuildMessageToMe(messageVO);
                case (int)MODE.PERSONAL:
                    return CheckPersonalMessageToMe(messageVO, forBadge);
                default:
                    return false;
            }
        }

        private bool CheckGuildMessageToMe(MessageVO messageVO)
        {
            // ギルドメッセージは所属ギルドのみ
            if (messageVO.guild_id != App.core.playerVO.guild_id)
            {
                return false;
            }
            return true;
        }

        private bool CheckPersonalMessageToMe(MessageVO messageVO, bool forBadge)
        {
            // パーソナルメッセージはバッジチェック時は必ず表示しておく
            if (forBadge)
            {
                return true;
            }

            if (currentChatPlayerVO == null)
            {
                return false;
            }
            if (messageVO.playerVOBase.id != App.core.playerVO.id && messageVO.playerVOBase.id != currentChatPlayerVO.id)
            {
                //自分と会話の相手以外の会話を弾く
                return false;
            }
            return true;
        }

        public void OnClickCloseButton()
        {
            ChatListBase currentList = GetCurrentList();
            currentList.viewPortRT.sizeDelta = new Vector2(
                currentList.viewPortRT.sizeDelta.x, 
                currentList.viewPortHeight
            );
            _opened = false;
            _stampModule.CloseStampWindown();
            CloseTween();
        }

        private void OpenTween()
        {
            _modalGO.SetActive(true);

            GoTweenConfig mainContentTweenConfig = new GoTweenConfig();
            mainContentTweenConfig.vector2Prop("anchoredPosition", Vector2.zero, isRelative:false);
            GoTween moveTween = Go.to(_mainContentRt, 0.2f, mainContentTweenConfig);
            moveTween.setOnCompleteHandler((AbstractGoTween t) =>
            {
                t.destroy();
                _stampModule.Initialize(
                    App.core.stampMasters.Values.ToList(),
                    (StampMasterVO master) =>
                    {
                        switch (_mode)
                        {
                            case MODE.WORLD:
                            case MODE.QUESTION:
                                App.proxy.messageProxy.Create(string.Empty, (int)(_mode), 0, 0, master.name);
                                break;
                            case MODE.GUILD:
                                App.proxy.messageProxy.Create(string.Empty, (int)(_mode), App.core.playerVO.guild_id, 0, master.name);
                                break;
                            case MODE.PERSONAL:
                                App.proxy.messageProxy.Create(string.Empty, (int)(_mode), 0, currentChatPlayerVO.id, master.name);
                                break;
                        }
                    }
                );
            });

            moveTween.play();
        }

        private void CloseTween()
        {
            _modalGO.SetActive(false);

            GoTweenConfig mainContentTweenConfig = new GoTweenConfig();
            mainContentTweenConfig.vector2Prop("anchoredPosition", new Vector2(-880, 0.0f), isRelative:false);
            Go.to(_mainContentRt, 0.2f, mainContentTweenConfig).setOnCompleteHandler(
                (AbstractGoTween t) =>
                {
                    ClearAllMessageList();
                }
            );
        }

        private void CreateConversationListItems(List<ConversationVO> conversationVOs)
        {
            _guildChatMemberList.ClearList();
            _personalChatMemberList.ClearList();

            var orderedConversationVOs = conversationVOs.OrderByDescending((a) => a.parsed_time).OrderBy((__) => __.time == null).ToList();
            foreach (ConversationVO conversationVO in orderedConversationVOs)
            {
                CreateConversationListItem(conversationVO);
            }
        }

        private void CreateConversationListItem(ConversationVO conversationVO)
        {
            Transform newListItemTf = Instantiate(_otherPlayerListItemPrefab).transform;

            ChatListBase targetList;
            targetList = GetCurrentList();
            if (targetList.contentRT.childCount >= targetList.maxListNum)
            {
                Destroy(targetList.contentRT.GetChild(0).gameObject);
            }

            newListItemTf.GetComponent<OtherPlayerListItem>().Initialize(conversationVO, OnClickFaceIcon, OnClickPersonalButton);
            newListItemTf.SetParent(targetList.contentRT, false);
        }

        private void ClearAllMessageList()
        {
            _worldChatMessageList.ClearList();
            _questionChatMessageList.ClearList();
            _guildChatMessageList.ClearList();
            _personalChatMessageList.ClearList();
            _guildChatMemberList.ClearList();
            _personalChatMemberList.ClearList();
        }

        private void InactiveAllList()
        {
            _worldChatMessageList.listGO.SetActive(false);
            _questionChatMessageList.listGO.SetActive(false);
            _guildChatMessageList.listGO.SetActive(false);
            _personalChatMessageList.listGO.SetActive(false);
            _guildChatMemberList.listGO.SetActive(false);
            _personalChatMemberList.listGO.SetActive(false);
        }

        private void ActivateChatHeader(PlayerVOBase playerVOBase = null)
        {
            switch (_mode)
            {
                case MODE.WORLD:
                case MODE.QUESTION:
                case MODE.PERSONAL_MEMBER:
                    _chatHeader.gameObject.SetActive(false);
                    break;
                case MODE.GUILD:
                     _chatHeader.gameObject.SetActive(true);
                    _chatHeader.UpdateContents(
                        App.core.playerVO.guild_name,
                        "メンバー",
                        OnClickGuildMemberButton
                    );
                    break;
                case MODE.GUILD_MEMBER:
                     _chatHeader.gameObject.SetActive(true);
                     _chatHeader.UpdateContents(
                         App.core.playerVO.guild_name,
                         "ちゃっと",
                         OnClickGuildTab
                     );
                     break;
                case MODE.PERSONAL:
                    _chatHeader.gameObject.SetActive(true);
                    if (playerVOBase != null)
                    {
                        _chatHeader.UpdateContentsForPersonal(playerVOBase);
                    }
                    break;
                default:
                    _chatHeader.gameObject.SetActive(false);
                    break;
            }
        }

        private void InteractSendModule(bool pushable)
        {
            _sendButton.interactable = pushable;
            _stampButton.interactable = pushable;
            _input.interactable = pushable;
        }

        public void OnClickWorldTab()
        {
            if (_mode == MODE.WORLD)
            {
                return;
            }
            if (_mode == MODE.GUILD)
            {
                guildLastCloseTime = App.Now;
            }
            else if (_mode == MODE.PERSONAL)
            {
                personalLastCloseTime = App.Now;
            }

            _mode = MODE.WORLD;
            currentChatPlayerVO = null;
            _worldTabGO.GetComponent<Image>().material = null;
            _questionTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _guildTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _personalTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;

            InactiveAllList();

            _worldChatMessageList.listGO.SetActive(true);
            ActivateChatHeader();
            InteractSendModule(true);
        }

        public void OnClickQuestionTab()
        {
            if (_mode == MODE.QUESTION)
            {
                return;
            }
            if (_mode == MODE.GUILD)
            {
                guildLastCloseTime = DateTime.Now;
            }
            else if (_mode == MODE.PERSONAL)
            {
                personalLastCloseTime = DateTime.Now;
            }

            _mode = MODE.QUESTION;
            currentChatPlayerVO = null;
            _worldTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _questionTabGO.GetComponent<Image>().material = null;
            _guildTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _personalTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;

            InactiveAllList();

            _questionChatMessageList.listGO.SetActive(true);
            ActivateChatHeader();
            InteractSendModule(true);
        }

        public void OnClickGuildTab()
        {
            if (_mode == MODE.GUILD || App.core.playerVO.guild_id == 0)
            {
                //ギルド所属していない場合は動かさない
                return;
            }
            if (_mode == MODE.PERSONAL)
            {
                personalLastCloseTime = App.Now;
            }

            _mode = MODE.GUILD;
            _guildBadgeGO.SetActive(false);
            currentChatPlayerVO = null;
            _worldTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _questionTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
            _guildTabGO.GetComponent<Image>().material = null;
            _personalTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;

            InactiveAllList();

            _guildChatMessageList.listGO.SetActive(true);
            ActivateChatHeader();
            InteractSendModule(true);
        }

        public void OnClickPersonalButton(PlayerVOBase playerVOBase)
        {
            if (_mode == MODE.PERSONAL)
            {
                return;
            }
            if (_mode == MODE.GUILD)
            {
                guildLastCloseTime = App.Now;
            }

            if (playerVOBase == null)
            {
                return;
            }
            App.proxy.messageProxy.LoadPersonalMessage(
                playerVOBase.id,
                () =>
                {
                    _mode = MODE.PERSONAL;
                    currentChatPlayerVO = playerVOBase;
                    _worldTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _questionTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _guildTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _personalTabGO.GetComponent<Image>().material = null;

                    InactiveAllList();
                    InteractSendModule(true);

                    _personalChatMessageList.listGO.SetActive(true);
                    ActivateChatHeader(playerVOBase);

                    List<MessageVO> orderedMessageVOs = App.core.personalMessageVOList.OrderBy((vo) => vo.id).ToList();
                    CreateMessageListItems(orderedMessageVOs, personal:true);
                }
            );
        }

        public void OnClickPersonalTab()
        {
            if (_mode == MODE.PERSONAL_MEMBER)
            {
                //リスト選択中は動かさない
                return;
            }
            if (_mode == MODE.GUILD)
            {
                guildLastCloseTime = App.Now;
            }
            else if (_mode == MODE.PERSONAL)
            {
                personalLastCloseTime = App.Now;
            }
   
            App.proxy.messageProxy.LoadPersonalChatMemberList(
                (List<ConversationVO> conversationVOs) =>
                {
                    _mode = MODE.PERSONAL_MEMBER;
                    _personalBadgeGO.SetActive(false);
                    currentChatPlayerVO = null;
                    _worldTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _questionTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _guildTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _personalTabGO.GetComponent<Image>().material = null;

                    InactiveAllList();

                    _personalChatMemberList.listGO.SetActive(true);
                    ActivateChatHeader();
                    InteractSendModule(false);
                    CreateConversationListItems(conversationVOs);
                    _personalChatMemberList.SetNoListMessage(conversationVOs.Count == 0);
                }
            );
        }

        public void OnClickGuildMemberButton()
        {
            if (_mode == MODE.GUILD_MEMBER || App.core.playerVO.guild_id == 0)
            {
                //ギルドメンバー中・ギルド非所属は動かさない
                return;
            }
            if (_mode == MODE.GUILD)
            {
                guildLastCloseTime = App.Now;
            }
            else if (_mode == MODE.PERSONAL)
            {
                personalLastCloseTime = App.Now;
            }

            App.proxy.messageProxy.LoadGuildChatMemberList(
                (List<ConversationVO> conversationVOs) =>
                {
                    _mode = MODE.GUILD_MEMBER;
                    currentChatPlayerVO = null;
                    _worldTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _questionTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;
                    _guildTabGO.GetComponent<Image>().material = null;
                    _personalTabGO.GetComponent<Image>().material = SceneLoader.Instance.materials.grayScele;

                    InactiveAllList();

                    _guildChatMemberList.listGO.SetActive(true);
                    ActivateChatHeader();
                    InteractSendModule(false);
                    CreateConversationListItems(conversationVOs);
                }
            );
        }

        public void OnClickFaceIcon(PlayerVOBase playerVOBase)
        {
            ChatProfileWindow chatProfileWindow = Instantiate(_chatProfileWindowPrefab).GetComponent<ChatProfileWindow>();
            chatProfileWindow.Initialize(playerVOBase, OnClickPersonalButton, true);
            WindowManager.OpenWithModal(chatProfileWindow, true);
        }

        /// <summary>メッセージに対応するリストを返す</summary>
        private ChatListBase GetListForType(int type)
        {
            switch (type)
            {
                case (int)MODE.WORLD:
                case 11: // システムメッセージ
                    return _worldChatMessageList;
                case (int)MODE.QUESTION:
                    return _questionChatMessageList;
                case (int)MODE.GUILD:
                    return _guildChatMessageList;
                case (int)MODE.PERSONAL:
                    return _personalChatMessageList;
                default:
                    return _worldChatMessageList;
            }
        }

        /// <summary>現在表示中のリストを返す</summary>
        private ChatListBase GetCurrentList()
        {
            switch (_mode)
            {
                case MODE.INIT:
                case MODE.WORLD:
                    return _worldChatMessageList;
                case MODE.QUESTION:
                    return _questionChatMessageList;
                case MODE.GUILD:
                    return _guildChatMessageList;
                case MODE.PERSONAL:
                    return _personalChatMessageList;
                case MODE.GUILD_MEMBER:
                    return _guildChatMemberList;
                case MODE.PERSONAL_MEMBER:
                    return _personalChatMemberList;
                default:
                    return _worldChatMessageList;
            }
        }
    }
}
