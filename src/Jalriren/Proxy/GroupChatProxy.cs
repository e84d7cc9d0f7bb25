/*
 * Wraps the group chat endpoints, turning each JSON response into GroupChatVO or GroupChatMemberVO
 * lists for the caller's callback. Load, Join, RejectApplication, Leave and RemoveChat return the
 * player's chat list and also store it in App.core.currentGroupChatVOs, so later readers see the
 * latest list from the server. LoadOwnerOrSubLeaderGroupChat returns the same kind of list without
 * storing it, and member-level calls return the member list and leave shared state alone. Reads go
 * out as GET with string query values, and changes go out as POST with a JsonData body whose ints
 * are cast to JsonData.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;

namespace Jalriren.Proxy{
    public class GroupChatProxy : BaseProxy{
        public GroupChatProxy(){
        }

        /// <summary>
        /// The response is ignored, so currentGroupChatVOs is not updated here. The new chat
        /// appears there only after a later Load or another call that returns the chat list.
        /// </summary>
        public void Create(string group_chat_name, Action callback){
            var data = new JsonData();
            data["name"] = group_chat_name;
            loader.PostJSON("/api/group_chats.json", data, json => {
                callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Unlike Load, the result is not written to App.core.currentGroupChatVOs, so this list
        /// never replaces the stored chat list.
        /// </summary>
        public void LoadOwnerOrSubLeaderGroupChat(Action<List<GroupChatVO>> callback){
            loader.GetJSON("/api/group_chats/owner_or_sub_leader_group_chats.json", null, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                callback(vos);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void Load(Action<List<GroupChatVO>> callback){
            loader.GetJSON("/api/group_chats.json", null, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                App.core.currentGroupChatVOs = vos;
                callback(vos);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Only the callback is fired, and both the response and the stored chat list are left
        /// untouched.
        /// </summary>
        public void Invite(int group_chat_id, int player_id, Action callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/group_chats/invite.json", data, json => {
                callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// error_callback is passed through to the loader. App.core.currentGroupChatVOs is assigned
        /// only inside the success callback.
        /// </summary>
        public void Join(int group_chat_id, Action<List<GroupChatVO>> callback, AppLoader.ErrorCallback error_callback = null){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            loader.PostJSON("/api/group_chats/join.json", data, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                App.core.currentGroupChatVOs = vos;
                callback(vos);
            }, error_callback, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void RejectApplication(int group_chat_id, Action<List<GroupChatVO>> callback, AppLoader.ErrorCallback error_callback = null){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            loader.PostJSON("/api/group_chats/reject_application.json", data, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                App.core.currentGroupChatVOs = vos;
                callback(vos);
            }, error_callback, isShowModal: true, isShowImage: true, showTips: false);
        }


        /// <summary>
        /// No error callback is passed here, unlike Join and RejectApplication.
        /// </summary>
        public void Leave(int group_chat_id, Action<List<GroupChatVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            loader.PostJSON("/api/group_chats/leave.json", data, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                App.core.currentGroupChatVOs = vos;
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void RemoveChat(int group_chat_id, Action<List<GroupChatVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            loader.PostJSON("/api/group_chats/remove_chat.json", data, json => {
                List<GroupChatVO> vos = BuildGroupChatVOs(json);
                App.core.currentGroupChatVOs = vos;
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The id travels as a query string value, so it is converted with ToString rather than
        /// cast to JsonData as the POST calls do.
        /// </summary>
        public void Members(int group_chat_id, Action<List<GroupChatMemberVO>> callback){
            var data = new Dictionary<string, string>(){
                {"group_chat_id", group_chat_id.ToString()}
            };
            loader.GetJSON("/api/group_chats/members.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The response is parsed as the member list and handed to the callback, and nothing is
        /// cached.
        /// </summary>
        public void RemoveMember(int group_chat_id, int player_id, Action<List<GroupChatMemberVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/group_chats/remove_member.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void AssignSubLeader(int group_chat_id, int player_id, Action<List<GroupChatMemberVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/group_chats/assign_sub_leader.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Sends only the chat id, with no player id, and posts to resign_sub_leader.
        /// </summary>
        public void ResingSubLeader(int group_chat_id, Action<List<GroupChatMemberVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            loader.PostJSON("/api/group_chats/resign_sub_leader.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void DevolutionAuth(int group_chat_id, int player_id, Action<List<GroupChatMemberVO>> callback){
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/group_chats/devolution_group_chat_auth.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Unlike RejectApplication, which sends only the chat id and returns chat lists, this call
        /// names a player and returns the member list.
        /// </summary>
        public void RemoveApplication(int group_chat_id, int player_id, Action<List<GroupChatMemberVO>> callback){
            
            var data = new JsonData();
            data["group_chat_id"] = (JsonData)group_chat_id;
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/group_chats/remove_application.json", data, json => {
                var vos = BuildGroupChatMemberVOs(json);
                callback(vos);
            }, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Expects a JSON array and keeps the server's order, so an empty array yields an empty
        /// list. Each element is mapped field by field through json2vo.
        /// </summary>
        public List<GroupChatVO> BuildGroupChatVOs(JsonData json){
            List<GroupChatVO> vos = new List<GroupChatVO>();
            for (int i = 0; i < json.Count; i++){
                vos.Add(BuildGroupChatVO(json[i]));
            }
            return vos;
        }

        public GroupChatVO BuildGroupChatVO(JsonData json){
            GroupChatVO vo = new GroupChatVO();
            json2vo(vo, json);
            return vo;
        }

        /// <summary>
        /// Uses the same array walk as BuildGroupChatVOs, in response order, and serves every
        /// member-level call.
        /// </summary>
        private List<GroupChatMemberVO> BuildGroupChatMemberVOs(JsonData json){
            List<GroupChatMemberVO> vos = new List<GroupChatMemberVO>();
            for (int i = 0; i < json.Count; i++){
                vos.Add(BuildGroupChatMemberVO(json[i]));
            }
            return vos;
        }

        /// <summary>
        /// Fields are copied by json2vo first. When player_info is present, it is then built
        /// through App.proxy.playerProxy.BuildPlayerVO. Without that key, playerVO keeps whatever
        /// value GroupChatMemberVO starts with.
        /// </summary>
        private GroupChatMemberVO BuildGroupChatMemberVO(JsonData json){
            GroupChatMemberVO vo = new GroupChatMemberVO();
            json2vo(vo, json);
            if(json.Keys.Contains("player_info")){
                vo.playerVO = App.proxy.playerProxy.BuildPlayerVO(json["player_info"]);
            }
            return vo;
        }
    }
}
