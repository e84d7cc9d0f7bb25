/*
 * Wraps the guild endpoints and keeps the local guild objects and player state in step with each
 * successful call. Lookups build fresh GuildVO lists from the response through BuildGuildVOs and
 * BuildGuildVO. Member changes (InvitePlayer, Join, Authorize, Kick) edit the GuildVO the caller
 * passed in and hand back that same instance instead of reading the response. Creating, joining,
 * quitting or deactivating a guild also rewrites the player's guild info on App.core.playerVO, and
 * quitting or deactivating resets App.core.huntingStatus. Settings updates only post and fire the
 * callback.
 */
using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;
using UniLinq;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.Proxy{
    public class GuildProxy : BaseProxy{
        public GuildProxy(){
        }

        /// <summary>
        /// The new guild's id and name come from the response, not from the arguments, and are
        /// written to the player before the callback runs. callback may be null.
        /// </summary>
        public void CreateGuild(string name, int policy, string icon_name, Action<GuildVO> callback){
            var data = new JsonData();
            data["name"] = (JsonData)name;
            data["icon_name"] = (JsonData)icon_name;
            data["policy"] = (JsonData)policy;
            loader.PostJSON("/api/guilds.json", data, json => {
                GuildVO guildVO = BuildGuildVO(json);
                App.core.playerVO.UpdateGuildInfo(guildVO.id, guildVO.name);
                if (callback != null) callback(guildVO);
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The guild id is placed in the URL path, so no query parameters are sent.
        /// </summary>
        public void Load(int guild_id, Action<GuildVO> callback){
            loader.GetJSON("/api/guilds/" + guild_id + ".json", null, json => {
                GuildVO guildVO = BuildGuildVO(json);
                if (callback != null) callback(guildVO);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void PickRandom(Action<List<GuildVO>> callback){
            loader.GetJSON("/api/guilds/pick_random.json", null, json => {
                List<GuildVO> guildVOs = BuildGuildVOs(json);
                if (callback != null) callback(guildVOs);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Uri.EscapeUriString escapes the name before it goes into the query data, and it throws
        /// ArgumentNullException when name is null, before any request is made. display_id is sent
        /// unescaped. Each result is built as a PlayerVOBase in response order.
        /// </summary>
        public void SearchPlayers(string name, string display_id, Action<List<PlayerVOBase>> callback){
            var data = new Dictionary<string, string>();
            var encoded_name = Uri.EscapeUriString (name);
            data["player_name"] = encoded_name;
            data["display_id"] = display_id;
            loader.GetJSON("/api/guilds/search_players.json", data, json => {
                List<PlayerVOBase> playerVOs = new List<PlayerVOBase>();
                for (int i = 0; i < json.Count; i++){
                    playerVOs.Add(BuildPlayerVOBase(json[i]));
                }
                if (callback != null) callback(playerVOs);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The invitation is built locally from the guild id, the recipient and the current player
        /// as sender, then appended to guildVO.guild_invitation_vos. The response body is not read,
        /// so calling this twice for the same player appends two entries.
        /// </summary>
        public void InvitePlayer(GuildVO guildVO, int player_id, Action<GuildVO> callback){
            var data = new JsonData();
            data["recipient_id"] = (JsonData)player_id;
            loader.PostJSON("/api/guilds/" + guildVO.id + "/invite.json", data, json => {
                GuildInitationVO vo = new GuildInitationVO();
                vo.guild_id = guildVO.id;
                vo.recipient_id = player_id;
                vo.sender_id = App.core.playerVO.id;
                guildVO.guild_invitation_vos.Add(vo);
                if (callback != null) callback(guildVO);
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The new member is created locally with role 3 and the current player. The player's guild
        /// info is set to this guild, the home guild invitation badge is cleared, and member_count
        /// grows by one on the passed guildVO. The posted body is an empty JsonData.
        /// </summary>
        public void Join(GuildVO guildVO, Action<GuildVO> callback){
            var data = new JsonData();
            loader.PostJSON("/api/guilds/" + guildVO.id + "/join.json", data, json => {
                GuildMemberVO vo = new GuildMemberVO();
                vo.role = 3; 
                vo.player_vo = App.core.playerVO;
                App.core.playerVO.UpdateGuildInfo(guildVO.id, guildVO.name);
                App.core.badgeVO.UpdateHomeGuildInvitation(false);
                guildVO.member_count++;
                guildVO.guild_member_vos.Add(vo);
                if (callback != null) callback(guildVO);
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Uses the same escaping as SearchPlayers, with the name sent under the key name. Null
        /// entries in the result are skipped by BuildGuildVOs.
        /// </summary>
        public void SearchGuild(string name, string display_id, Action<List<GuildVO>> callback){
            var data = new Dictionary<string, string>();
            var encoded_name = Uri.EscapeUriString(name);
            data["name"] = encoded_name;
            data["display_id"] = display_id;
            loader.GetJSON("/api/guilds/search.json", data, json => {
                List<GuildVO> guildVOs = BuildGuildVOs(json);
                if (callback != null) callback(guildVOs);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void GetInvitaitons(Action<List<GuildVO>> callback){
            loader.GetJSON("/api/guilds/invitations.json", null, json => {
                List<GuildVO> guildVOs = BuildGuildVOs(json);
                if (callback != null) callback(guildVOs);
            }, null, null, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Sets role 2 on the first member whose player id matches, then stops. If no member
        /// matches, the guild is returned unchanged.
        /// </summary>
        public void Authorize(GuildVO guildVO, int player_id, Action<GuildVO> callback){
            var data = new JsonData();
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/guilds/" + guildVO.id + "/authorize.json", data, json => {
                for(int i = 0; i < guildVO.guild_member_vos.Count; i++){
                if(guildVO.guild_member_vos[i].player_vo.id == player_id){
                    guildVO.guild_member_vos[i].role = 2;
                    break;
                    }
                }
                if (callback != null) callback(guildVO);
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Removes the first member whose player id matches and lowers member_count by one,
        /// mirroring the increment in Join.
        /// </summary>
        public void Kick(GuildVO guildVO, int player_id, Action<GuildVO> callback){
            var data = new JsonData();
            data["player_id"] = (JsonData)player_id;
            loader.PostJSON("/api/guilds/" + guildVO.id + "/kick.json", data, json => {
                var vo = guildVO.guild_member_vos.FirstOrDefault(a => a.player_vo.id == player_id);
                guildVO.guild_member_vos.Remove(vo);
                guildVO.member_count--;
                if (callback != null) callback(guildVO);
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Guild id 0 with the label 未所属 marks the player as outside any guild. huntingStatus goes
        /// back to 0, the same default GardenProxy.Load uses.
        /// </summary>
        public void Deactivate(int guild_id, Action callback){
            loader.PostJSON("/api/guilds/" + guild_id + "/deactivate.json", null, json => {
                App.core.playerVO.UpdateGuildInfo(0, "未所属");
                App.core.huntingStatus = 0;
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Leaves the player in the same state as Deactivate does.
        /// </summary>
        public void Quit(int guild_id, Action callback){
            loader.PostJSON("/api/guilds/" + guild_id + "/quit.json", null, json => {
                App.core.playerVO.UpdateGuildInfo(0, "未所属");
                App.core.huntingStatus = 0;
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void UpdateMessage(int guild_id, string message, Action callback){
            var data = new JsonData();
            data["message"] = (JsonData)message;
            loader.PostJSON("/api/guilds/" + guild_id + "/message.json", data, json => {
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The policy enum is sent as its integer value.
        /// </summary>
        public void UpdatePolicy(int guild_id, GuildVO.POLICY policy, Action callback){
            var data = new JsonData();
            data["policy"] = (JsonData)(int)policy;
            loader.PostJSON("/api/guilds/" + guild_id + "/policy.json", data, json => {
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void UpdateIconImage(int guild_id, string icon_name, Action callback){
            var data = new JsonData();
            data["icon_name"] = (JsonData)icon_name;
            loader.PostJSON("/api/guilds/" + guild_id + "/icon.json", data, json => {
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        public void UpdateRecruitMessage(int guild_id, string recruit_message, Action callback){
            var data = new JsonData();
            data["recruit_message"] = (JsonData)recruit_message;
            loader.PostJSON("/api/guilds/" + guild_id + "/recruit_message.json", data, json => {
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// The three settings go in one request, and each is posted as an int.
        /// </summary>
        public void UpdateRecruitStatus(int guild_id, int recruit_target, int active_status, int active_time, Action callback){
            var data = new JsonData();
            data["recruit_target"] = (JsonData)recruit_target;
            data["active_status"] = (JsonData)active_status;
            data["active_time"] = (JsonData)active_time;
            loader.PostJSON("/api/guilds/" + guild_id + "/recruit_status.json", data, json => {
                if (callback != null) callback();
            }, isShowModal: true, isShowImage: true, showTips: false);
        }

        /// <summary>
        /// Null elements in the array are skipped, so the result can be shorter than the response.
        /// For example, three entries with one null give two guilds.
        /// </summary>
        private List<GuildVO> BuildGuildVOs(JsonData json){
            List<GuildVO> vos = new List<GuildVO>();
            for (int i = 0; i < json.Count; i++){
                if (json[i] != null){
                    GuildVO vo = BuildGuildVO(json[i]);
                    vos.Add(vo);
                }
            }
            return vos;
        }

        /// <summary>
        /// Top-level fields are copied by json2vo, then the optional members and invitations arrays
        /// are appended to the lists already on the new GuildVO. Each member gets player_vo from
        /// its player_info before json2vo copies the member's own fields. The two update timestamps
        /// are kept as raw strings and set only when their key exists and is not null; otherwise
        /// they keep their defaults.
        /// </summary>
        private GuildVO BuildGuildVO(JsonData json){
            GuildVO vo = new GuildVO();
            json2vo(vo, json);
            if(json.Keys.Contains("members")){
                for (int i = 0; i < json["members"].Count; i++){
                    GuildMemberVO member_vo = new GuildMemberVO();
                    member_vo.player_vo = BuildPlayerVOBase(json["members"][i]["player_info"]);
                    json2vo(member_vo, json["members"][i]);
                    vo.guild_member_vos.Add(member_vo);
                }
            }
            if(json.Keys.Contains("invitations")){
                for (int i = 0; i < json["invitations"].Count; i++){
                    GuildInitationVO vo2 = new GuildInitationVO();
                    json2vo(vo2, json["invitations"][i]);
                    vo.guild_invitation_vos.Add(vo2);
                }
            }
            if(json.Keys.Contains("message_updated_at") && json["message_updated_at"] != null){
                vo.message_updated_at_str = (string)json["message_updated_at"];
            }
            if(json.Keys.Contains("recruit_message_updated_at") && json["recruit_message_updated_at"] != null){
                vo.recruit_message_updated_at_str = (string)json["recruit_message_updated_at"];
            }
            return vo;
        }
    }
}
