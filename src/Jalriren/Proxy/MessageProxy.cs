/*
 * Fetches chat data from the server, turns each JSON array into message or conversation value
 * objects, and posts new messages. Load and LoadPersonalMessage store their lists on App.core,
 * replacing the previous lists. The two member-list loaders hand their conversations to the caller
 * instead. Every builder fills a VO through json2vo, then attaches a PlayerVOBase when the entry
 * carries a nested player object: messages read it from "player", conversations from
 * "receive_player". Callbacks run only after the data has been built and stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalriren.Core;
using Jalriren.VO;
using Jalriren.Util;
using LitJson;

namespace Jalriren.Proxy
{
    public class MessageProxy : BaseProxy
    {
        /// <summary>
        /// Numeric message kinds are static fields, not constants, so their values can be changed
        /// at run time.
        /// </summary>
        public static int TYPE_WORLD = 1;
        public static int TYPE_FIELD = 2;
        public static int TYPE_GUILD = 3;
        public static int TYPE_RECRUIT = 5;
        public static int TYPE_LEGION = 7;
        public static int TYPE_GROUP_CHAT = 8;
        public static int TYPE_SYSTEM = 10;
        public static int TYPE_PRIVATE = 11;
        public static int TYPE_ADMIN = 12;
        
        public MessageProxy() { }

        public void Load(Action callback, AppLoader.ErrorCallback errorCallback)
        {
            // One request fills three lists: the "world", "question" and "guild" arrays of the
            // response each become a separate list on App.core. A null callback is skipped, and
            // errors go to errorCallback.
            loader.GetJSON("/api/messages.json", null, json => {
                var messages = BuildMessageVOList(json["world"]);
                App.core.messageVOList = messages;
                var questions = BuildMessageVOList(json["question"]);
                App.core.questionMessageVOList = questions;
                var guilds = BuildMessageVOList(json["guild"]);
                App.core.guildMessageVOList = guilds;
                if (callback != null) callback();
            }, errorCallback);
        }

        public void LoadPersonalMessage(int other_player_id, Action callback)
        {
            JsonData p = new JsonData();
            p["other_player_id"] = other_player_id;

            // Posts the other player's ID and replaces App.core.personalMessageVOList with the
            // returned "personal" array; no error callback is passed here.
            loader.PostJSON("/api/messages/personal_messages.json", p, json => {
                var personals = BuildMessageVOList(json["personal"]);
                App.core.personalMessageVOList = personals;
                if (callback != null) callback();
            });
        }

        public void LoadGuildChatMemberList(Action<List<ConversationVO>> callback)
        {
            loader.GetJSON("/api/messages/guild_chat_member_list.json", null, json => {
                var conversations = BuildConversationVOs(json);
                if (callback != null) callback(conversations);
            });
        }

        public void LoadPersonalChatMemberList(Action<List<ConversationVO>> callback)
        {
            loader.GetJSON("/api/messages/personal_chat_member_list.json", null, json => {
                var conversations = BuildConversationVOs(json);
                if (callback != null) callback(conversations);
            });
        }

        public void Create(
            string content,
            int messageKind,
            int guildID = 0,
            int receiverID = 0,
            string stampName = null)
        {
            // Builds a nested "message" object. Zero guild and receiver IDs and a null stamp name
            // are left out of the request, so the default arguments add no keys.
            JsonData p = new JsonData();
            p["message"] = new JsonData();
            p["message"]["content"] = content;
            p["message"]["kind"] = messageKind;
            if (guildID != 0) p["message"]["guild_id"] = guildID;
            if (receiverID != 0) p["message"]["receiver_id"] = receiverID;
            if (stampName != null) p["message"]["stamp_name"] = stampName;

            // The response is not read and nothing is stored.
            loader.PostJSON("/api/messages.json", p, json => {
            });
        }

        private List<MessageVO> BuildMessageVOList(JsonData json)
        {
            List<MessageVO> vos = new List<MessageVO>();
            for (int i = 0; i < json.Count; i++) {
                MessageVO my_vo = BuildMessageVO(json[i]);
                vos.Add(my_vo);
            }
            return vos;
        }

        public MessageVO BuildMessageVO(JsonData json)
        {
            MessageVO vo = new MessageVO();
            json2vo(vo, json);

            // Entries without a "player" key leave playerVOBase at whatever MessageVO sets by
            // default.
            if (json.Keys.Contains("player")) {
                PlayerVOBase player = new PlayerVOBase();
                player = BuildPlayerVOBase(json["player"]);
                vo.playerVOBase = player;
            }

            return vo;
        }

        public List<ConversationVO> BuildConversationVOs(JsonData json)
        {
            List<ConversationVO> vos = new List<ConversationVO>();
            for (int i = 0; i < json.Count; i++) {
                ConversationVO my_vo = BuildConversationVO(json[i]);
                vos.Add(my_vo);
            }
            return vos;
        }

        public ConversationVO BuildConversationVO(JsonData json)
        {
            ConversationVO vo = new ConversationVO();
            json2vo(vo, json);

            if (json.Keys.Contains("receive_player")) {
                PlayerVOBase player = new PlayerVOBase();
                player = BuildPlayerVOBase(json["receive_player"]);
                vo.playerVOBase = player;
            }

            return vo;
        }
    }
}
