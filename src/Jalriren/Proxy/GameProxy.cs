/*
 * Talks to the game server through the inherited loader and turns its JSON replies into view
 * objects for the client. GetAccessPoint asks a given host which API host to use, and stops at a
 * dialog on maintenance or a forced update. Init then picks the title flow mode: prologue, load
 * game or new game. Masters runs LoadMasterWithIterator as a coroutine, which replaces each master
 * list on the MasterVO singleton from one masters reply; only after that does Masters call
 * MasterVO.Instance.Initialize and then the caller. The private Build helpers each walk one JSON
 * array, pass each row to json2vo and copy nested arrays, objects and time strings by hand.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.SceneController;
using LitJson;
using System;

namespace Jalriren.Proxy
{
    public class GameProxy : BaseProxy
    {

        public GameProxy() : base() { }

		/// <summary>
		/// Sends the version, the build number and PlayerVO.osTypeKey to the access point endpoint,
		/// with host passed as GetJSON's last argument. Only the default branch stores the reply in
		/// ServerConfig and calls back with ServerConfig.Instance.apiHost. On maintenance or a
		/// forced update the callback never runs, so startup waits at the dialog. callback may be
		/// null.
		/// </summary>
		public void GetAccessPoint(string host, string version, string buildNumber, Action<string> callback) {
            Dictionary<string, string> paramDic = new Dictionary<string, string>();
            paramDic["version"] = version;
            paramDic["build_number"] = buildNumber;
            paramDic["os_type_key"] = PlayerVO.osTypeKey;

			loader.GetJSON("/api/access_points", paramDic, delegate(JsonData json) {
                AccessPointVO accessPointVO = this.BuildVO<AccessPointVO>(json);
            
                // Any status other than MAINTENANCE and FORCE_UPDATE falls through to default and
                // is treated as success.
                switch(accessPointVO.status) {
                    // メンテナンス
                    case AccessPointVO.StatusType.MAINTENANCE:
                        Debug.Log("MAINTENANCE");
                        WindowManager.OpenWithModal(ConfirmWindow.Build("情報", accessPointVO.message, null, "閉じる"), true);
                        break;
                    // 強制アップデート
                    case AccessPointVO.StatusType.FORCE_UPDATE:
                        Debug.Log("EXPIRED");
                        // For a forced update the dialog's action opens an external store URL, and
                        // the callback is still not called.
                        WindowManager.OpenWithModal(ConfirmWindow.Build("情報", accessPointVO.message, () => {
                            Application.OpenURL("https://play.google.com/store/apps/details?id=com.jalriren.hinemosu");
                        }, "閉じる"), true);
                        break;
                        default:
                        Debug.Log("default");
                        // The configuration must be set before the callback runs, because the
                        // callback receives apiHost read back from ServerConfig, not taken from
                        // accessPointVO.
                        ServerConfig.Instance.SetConfigFrom(accessPointVO);
                        if(callback != null) callback(ServerConfig.Instance.apiHost);
                        break;
                }
			}, null, host);
		}

        /// <summary>
        /// Posts to the init endpoint and reports through callback whether a saved player exists.
        /// The callback gets true only for LOAD_GAME and false for both PROLOGUE and NEW_GAME, so a
        /// caller that must tell those two apart has to read the mode set on App.main. callback is
        /// invoked without a null check, so it must not be null.
        /// </summary>
        public void Init(Action<bool> callback) {
            loader.PostJSON("/api/games/init.json", null, delegate (JsonData json) {
                // The status check comes first. A reply whose status equals
                // PlayerVO.STATUS_PROLOGUE never reaches the client_id read, so such a reply need
                // not carry client_id. The (int) cast requires status to be numeric.
                if (json.Keys.Contains("status") && (int)json["status"] == PlayerVO.STATUS_PROLOGUE)
                {
                    App.main.setMode(SceneController.TitleFlowController.Mode.PROLOGUE);
                    callback (false);
                } else
                {
                    // Outside the prologue case client_id is read without a Keys check, so the
                    // reply must contain it. It is stored on App.loader before any mode is chosen.
                    App.loader.client_id= (string)json["client_id"];

                    // A missing player_created key counts the same as false and leads to NEW_GAME.
                    if (json.Keys.Contains("player_created") && (bool)json["player_created"])
                    {
                        App.main.setMode(SceneController.TitleFlowController.Mode.LOAD_GAME);
                        callback(true);
                    } else
                    {
                        App.main.setMode(SceneController.TitleFlowController.Mode.NEW_GAME);
                        callback (false);
                    }
                }

            });
        }

		/// <summary>
		/// Starts LoadMasterWithIterator on App.Instance, so loading runs as a coroutine and this
		/// method returns before the data arrives. MasterVO.Instance.Initialize runs only after the
		/// master lists have been assigned, and callback runs after it if callback is non-null.
		/// </summary>
		public void Masters(Action callback) {
			App.Instance.StartCoroutine(LoadMasterWithIterator(() => {
				MasterVO.Instance.Initialize();
				if(callback != null) { callback(); }
			}));
		}

		/// <summary>
		/// Returns the iterator from GetJsonWithIterator without starting it. The caller must run
		/// it as a coroutine, as Masters does. isShowModal is forwarded to the loader. callback is
		/// invoked without a null check once all the lists are filled.
		/// </summary>
		public IEnumerator LoadMasterWithIterator(Action callback, bool isShowModal = true) {
			Debug.unityLogger.Log("url: /api/games/masters.json\ntype: GET");

			return loader.GetJsonWithIterator("/api/games/masters.json", null, delegate (JsonData json) {
				// マスター
                MasterVO.Instance.GameInfoVO = new GameInfoVO ();
				json2vo(MasterVO.Instance.GameInfoVO, json);

				// Every key here is read with a plain indexer and no Keys check, so the masters
				// reply must contain each one. Types with nested data go through a dedicated
				// builder; the rest use the generic BuildVOs.
				MasterVO.Instance.EnemyUnitMasterVOs = BuildEnemyUnitMasterVOs(json["enemy_unit_masters"]);
				MasterVO.Instance.ShikihimeMasterVOs = BuildVOs<ShikihimeMasterVO>(json["shikihime_masters"]);
				MasterVO.Instance.StampMasterVOs = BuildStampMasterVOs(json["stamp_masters"]);
				MasterVO.Instance.RegionMasterVOs = BuildVOs<RegionMasterVO>(json["region_masters"]);
				MasterVO.Instance.MissionMasterVOs = BuildVOs<MissionMasterVO>(json["mission_masters"]);
				MasterVO.Instance.QuestMasterVOs = BuildQuestMasterVOs(json["quest_masters"]);
				MasterVO.Instance.GachaMasterVOs = BuildGachaMasterVOs(json["gacha_masters"]);
				MasterVO.Instance.EventMasterVOs = BuildEventMasterVOs(json["event_masters"]);
				MasterVO.Instance.HomeBannerMasterVOs = BuildHomeBannerMasterVOs(json["home_banner_masters"]);
				MasterVO.Instance.VoiceMasterVOs = BuildVoiceMasters(json["voice_masters"]);
				MasterVO.Instance.NpcMasterVOs = BuildVOs<NpcMasterVO>(json["npc_masters"]);
				MasterVO.Instance.ItemMasterVOs = BuildVOs<ItemMasterVO>(json["item_masters"]);
				MasterVO.Instance.KeyRingMasterVOs = BuildVOs<KeyRingMasterVO>(json["key_ring_masters"]);
				MasterVO.Instance.KeyRingComposingMasterVOs = BuildVOs<KeyRingComposingMasterVO>(json["key_ring_composing_masters"]);
				MasterVO.Instance.TipsVOs = BuildTipsVOs(json["tips_masters"]);
				MasterVO.Instance.JobMasterVOs = BuildJobMasterVOs(json["job_masters"]);
				MasterVO.Instance.JobLevelMasterVOs = BuildVOs<JobLevelMasterVO>(json["job_level_masters"]);
				MasterVO.Instance.JobAttributeMasterVOs = BuildJobAttributeMasterVOs(json["job_attribute_masters"]);
				MasterVO.Instance.AreaMasterVOs = BuildAreaMasterVOs(json["area_masters"]);
				MasterVO.Instance.EnhancementMasterVOs = BuildEnhancementMasters(json["enhancement_masters"]);
				MasterVO.Instance.EnemyGroupMasterVOs = BuildEnemyGroupVOs(json["enemy_group_masters"]);
				MasterVO.Instance.ShopMasterVOs = BuildShopMasterVOs(json["shop_masters"]);
				MasterVO.Instance.ActiveAbilityMasterVOs = BuildActiveAbilityMasterVOs(json["active_ability_masters"]);
				MasterVO.Instance.PassiveAbilityMasterVOs = BuildPassiveAbilityMasterVOs(json["passive_ability_masters"]);
				MasterVO.Instance.EnhancementGradeMasterVOs = BuildVOs<EnhancementGradeMasterVO>(json["enhancement_grade_masters"]);
				MasterVO.Instance.ShopHelpMasterVOs = BuildShopHelpMasterVOs(json["shop_help_masters"]);
				MasterVO.Instance.AvatarMasterVOs = BuildVOs<AvatarMasterVO>(json["avatar_masters"]);
				MasterVO.Instance.KeyRingLevelMasterVOs = BuildVOs<KeyRingLevelMasterVO>(json["key_ring_level_masters"]);
				MasterVO.Instance.DropBonusLevelMasterVOs = BuildVOs<DropBonusLevelMasterVO>(json["drop_bonus_level_masters"]);
				MasterVO.Instance.RaidMasterVOs = BuildRaidMasterVOs(json["rails_masters"]);
				MasterVO.Instance.RankingCategoryMasterVOs = BuildRankingCategoryMasterVOs(json["ranking_category_masters"]);
				MasterVO.Instance.LoginBonusMasterVOs = BuildLoginBonusMasterVOs(json["login_bonus_masters"]);
				MasterVO.Instance.BingoMasterVOs = BuildBingoMasterVOs(json["bingo_masters"]);
				MasterVO.Instance.HuntingMasterVOs = BuildHuntingMasterVOs(json["hunting_masters"]);
				MasterVO.Instance.EnemyGroupPickMasterVOs = BuildVOs<EnemyGroupPickMasterVO>(json["enemy_group_pick_masters"]);
				MasterVO.Instance.SubStoryMasterVOs = BuildSubStoryMasterVOs(json["sub_story_masters"]);
				MasterVO.Instance.TitleMasterVOs = BuildTitleMasterVOs(json["title_masters"]);
				// エンブレム
				MasterVO.Instance.EmblemMasterVOs = BuildEmblemMasterVOs(json["emblem_masters"]);
				MasterVO.Instance.EmblemRankMasterVOs = BuildVOs<EmblemRankMasterVO>(json["emblem_rank_masters"]);
				MasterVO.Instance.EmblemProductMasterVOs = BuildEmblemProductMasterVOs(json["emblem_product_masters"]);

				// callback runs last, after the emblem lists, so the code it triggers
				// (MasterVO.Initialize, when called through Masters) sees every list assigned.
				callback();
			}, null, null, isShowModal);
		}

		// スタンプマスタをVOに変換済みのリストを返す
		private List<StampMasterVO> BuildStampMasterVOs(JsonData json) {
			// Builds one StampMasterVO per array element in array order; an empty array yields an
			// empty list.
			List<StampMasterVO> vos = new List<StampMasterVO>();
			for(int i = 0;i < json.Count;i++) {
				JsonData data = json[i];
				StampMasterVO vo = new StampMasterVO();
				json2vo(vo, data);

				// categories
				if(data.Keys.Contains("categories")) {
					// categories is copied as ints into the field named categoris. When the key is
					// absent that field keeps whatever the VO starts with. For example, categories
					// [1, 4] gives categoris {1, 4}.
					vo.categoris = new List<int>();
					for(int j = 0;j < data["categories"].Count; j++) {
						vo.categoris.Add((int)data["categories"][j]);
					}
				}

				vos.Add(vo);
			}
			return vos;
		}

		// jobマスターをVOに変換済みのリストを返す
		private List<JobMasterVO> BuildJobMasterVOs(JsonData json) {
			// Same pattern as stamps: active_ability_codes is optional and, when present, becomes
			// an int list in array order. When it is absent the field is left unassigned.
			List<JobMasterVO> vos = new List<JobMasterVO>();
			for(int i = 0;i < json.Count;i++) {
				JsonData data = json[i];
				JobMasterVO vo = new JobMasterVO();
				json2vo(vo, data);

				// active_ability_codes
				if (json[i].Keys.Contains("active_ability_codes")) {
					vo.active_ability_codes = new List<int>();
					for (int j=0; j<data["active_ability_codes"].Count; j++) {
						vo.active_ability_codes.Add ((int)data["active_ability_codes"] [j]);
					}
				}

				vos.Add(vo);
			}
			return vos;
		}

		// ShopMasterをVOに変換済みのリストを返す
		private List<ShopMasterVO> BuildShopMasterVOs(JsonData json) {
			// beginning_at and end_at are kept as raw strings in the *_str fields, and a JSON null
			// leaves them unset just as a missing key does. update_times is optional, but
			// categories is read without a check, so every shop row must carry it.
			List<ShopMasterVO> vos = new List<ShopMasterVO>();
			for(int i = 0;i < json.Count;i++) {
                JsonData data = json[i];
                ShopMasterVO vo = new ShopMasterVO();
                json2vo(vo, data);
                if(data.Keys.Contains("beginning_at") && data["beginning_at"] != null) vo.beginning_at_str = (string)data["beginning_at"];
                if(data.Keys.Contains("end_at") && data["end_at"] != null) vo.end_at_str = (string)data["end_at"];

                if (json[i].Keys.Contains("update_times")) {
                    var vos_times = new List<string>();
                    for (int j = 0; j < data["update_times"].Count; j++) {
                        vos_times.Add((string)data["update_times"][j]);
                    }

                    vo.update_times = vos_times;
                }

				// Each shop gets a fresh categories list with one ShopCategoryMasterVO per
				// element.
				vo.categories = new List<ShopCategoryMasterVO>();
				for(int j = 0;j < data["categories"].Count;j++) {
					JsonData catData = data["categories"][j];
					ShopCategoryMasterVO catvo = new ShopCategoryMasterVO();
					json2vo(catvo, catData);

					vo.categories.Add(catvo);
				}
				vos.Add(vo);
			}
			return vos;
		}
        
		// GachaMasterをVOに変換済みのリストを返す
		private List<GachaMasterVO> BuildGachaMasterVOs(JsonData json) {
			// recommended_avatar_codes, recommended_item_codes and gacha_stopper_masters are read
			// without Keys checks, so each gacha row must hold all three arrays. Each one is built
			// into a new list before it is assigned.
			List<GachaMasterVO> vos = new List<GachaMasterVO>();
			for(int i = 0;i < json.Count;i ++) {
				GachaMasterVO vo = new GachaMasterVO();
				json2vo(vo, json[i]);

                var recommended_avatar_codes = new List<int>();
				for(int j = 0;j < json[i]["recommended_avatar_codes"].Count;j ++) {
					recommended_avatar_codes.Add((int)json[i]["recommended_avatar_codes"][j]);
				}
				vo.recommended_avatar_codes = recommended_avatar_codes;

				var recommended_item_codes = new List<int>();
				for(int j = 0;j < json[i]["recommended_item_codes"].Count;j ++) {
					recommended_item_codes.Add((int)json[i]["recommended_item_codes"][j]);
				}
				vo.recommended_item_codes = recommended_item_codes;

				var stoppers = new List<GachaStopperMasterVO>();
				for(int j = 0 ; j < json[i]["gacha_stopper_masters"].Count ; j++) {
					GachaStopperMasterVO stopperVO = new GachaStopperMasterVO();
					json2vo(stopperVO, json[i]["gacha_stopper_masters"][j]);

					stoppers.Add(stopperVO);
				}
				vo.gacha_stopper_masters = stoppers;

                // The open time is read from the "opend_at" key into open_at_str. A missing or
                // null key leaves it unset, and closed_at is handled the same way.
                if (json[i].Keys.Contains("opend_at") && json[i] ["opend_at"] != null) 
                    vo.open_at_str = (string)json[i]["opend_at"];

                if (json[i].Keys.Contains("closed_at") && json[i] ["closed_at"] != null) 
                    vo.closed_at_str = (string)json[i]["closed_at"];
                vos.Add(vo);
            }
			return vos;
		}

        // EnemyUnitMasterをVOに変換済みのリストを返す
        private List<EnemyUnitMasterVO> BuildEnemyUnitMasterVOs(JsonData json) {
			// attacks is a JSON object, not an array. Its values become Attack entries in the
			// order Keys returns them, and the keys themselves are dropped; for example, an object
			// with two entries yields two Attack objects. The VO is added to the list before
			// attacks is filled, and this works because the list holds that same object.
			List<EnemyUnitMasterVO> vos = new List<EnemyUnitMasterVO>();
			for(int i = 0;i < json.Count;i ++) {
				EnemyUnitMasterVO vo = new EnemyUnitMasterVO();
				json2vo(vo, json[i]);
				vos.Add(vo);

				vo.attacks = new List<Attack>();
				foreach (string key in json[i]["attacks"].Keys) {
					Attack attack = new Attack ();
					json2vo (attack, json[i]["attacks"][key]);
					vo.attacks.Add (attack);
				}
			}
			return vos;
		}

		// EnemyGroupMasterをVOに変換済みのリストを返す
		private List<EnemyGroupMasterVO> BuildEnemyGroupVOs(JsonData json) {
			// drop_item_masters and enemy_unit_codes are required arrays on each group. Each
			// becomes a new list: DropItem entries are filled through json2vo, and unit codes are
			// cast to int.
			List<EnemyGroupMasterVO> vos = new List<EnemyGroupMasterVO>();
			for(int i = 0;i < json.Count;i ++) {
				JsonData jsonEnemyGroup = json[i];
				EnemyGroupMasterVO vo = new EnemyGroupMasterVO();
				json2vo(vo, jsonEnemyGroup);

				// ドロップ
				vo.drop_item_array = new List<DropItem>();
				for (int j = 0; j < jsonEnemyGroup["drop_item_masters"].Count; j++) {
					JsonData jsonDroItem = jsonEnemyGroup["drop_item_masters"][j];
					DropItem dropItem = new DropItem ();
					json2vo (dropItem, jsonDroItem);

					vo.drop_item_array.Add (dropItem);
				}

				vo.enemy_unit_codes = new List<int> ();
				for (int j = 0; j < jsonEnemyGroup ["enemy_unit_codes"].Count; j++) {
					int enemyUnitCode = (int)jsonEnemyGroup ["enemy_unit_codes"] [j];
					vo.enemy_unit_codes.Add (enemyUnitCode);
				}

				vos.Add(vo);
			}
			return vos;
		}
        
		// アクティブアビリティマスタをVOに変換済みのリストを返す
		private List<ActiveAbilityMasterVO> BuildActiveAbilityMasterVOs(JsonData json) {
            // Hands each element to BuildActiveAbilityMaster and keeps array order.
            List<ActiveAbilityMasterVO> vos = new List<ActiveAbilityMasterVO>();
            for(int i = 0;i < json.Count;i ++) {
                vos.Add(BuildActiveAbilityMaster(json[i]));
            }
            return vos;
        }
        
        public List<AreaMasterVO> BuildAreaMasterVOs(JsonData json) {
            // Public, unlike the other builders. enemy_group_pick_kinds, still_story and a
            // non-null wall_master are optional; when one is absent its field is left untouched.
            List<AreaMasterVO> vos = new List<AreaMasterVO>();
            for(int i = 0;i < json.Count;i ++) {
                var vo = new AreaMasterVO();
                json2vo(vo, json[i]);
                // pos is set only when both x and y exist. The values are cast to int before
                // becoming the Vector2, so x 3 and y 5 give (3, 5).
                if(json[i].Keys.Contains("x") && json[i].Keys.Contains("y")) vo.pos = new Vector2((int)json[i]["x"], (int)json[i]["y"]);

                if (json [i].Keys.Contains ("enemy_group_pick_kinds")) {
					var pickList = new List<int> ();
					for (int j = 0; j < json[i]["enemy_group_pick_kinds"].Count; j++) {
						pickList.Add ((int)json [i]["enemy_group_pick_kinds"] [j]);
					}
					vo.enemy_group_pick_kinds = pickList;
				}

                if(json[i].Keys.Contains ("still_story")) {
                    var storyList = new List<string>();
                    for(int j = 0; j < json[i]["still_story"].Count; j++) {
                        storyList.Add((string)json[i]["still_story"][j]);
                    }
                    vo.still_story = storyList;
                }

                if(json[i].Keys.Contains("wall_master") && json[i]["wall_master"] != null) {
                    var wallMasterVO = new WallMasterVO();
                    json2vo(wallMasterVO, json[i]["wall_master"]);
                    vo.wall_master = wallMasterVO;
                }

                vos.Add(vo);
            }
            return vos;
        }

		// エンハンスマスタ
		private List<EnhancementMasterVO> BuildEnhancementMasters(JsonData masters) {
			// Each required_item_masters entry becomes an EnhanceItemVO whose ItemVO takes
			// quantity as num, plus item_code. Its area_codes and raid_codes arrays must be
			// present, though they may be empty.
			var vos = new List<EnhancementMasterVO> ();
			for (int i = 0; i < masters.Count; i++) {
				var vo = new EnhancementMasterVO ();
				json2vo (vo, masters [i]);

                vo.requireItemVOs = new List<EnhanceItemVO>();
                for(int j = 0; j < masters [i] ["required_item_masters"].Count; j++) {
                    var enhancementVO = new EnhanceItemVO();

					var itemVO = new ItemVO ();
					itemVO.num = (int)masters[i]["required_item_masters"][j]["quantity"];
					itemVO.item_code = (int)masters [i] ["required_item_masters"] [j] ["item_code"];
                    enhancementVO.itemVO = itemVO;

                    enhancementVO.area_codes = new List<int>();
                    for(int k = 0; k < masters[i]["required_item_masters"][j]["area_codes"].Count; k++) {
                        enhancementVO.area_codes.Add((int)masters[i]["required_item_masters"][j]["area_codes"][k]);
                    }

                    enhancementVO.raid_codes = new List<int>();
                    for (int k = 0; k < masters[i]["required_item_masters"][j]["raid_codes"].Count; k++)
                    {
                        enhancementVO.raid_codes.Add((int)masters[i]["required_item_masters"][j]["raid_codes"][k]);
                    }

                    vo.requireItemVOs.Add(enhancementVO);
                }

				// ステータス
				vo.statusVO = new StatusVO ();
				// statusVO is filled from the same row as the master itself, so status values sit
				// at the row's top level rather than in a nested object.
				json2vo (vo.statusVO, masters [i]);

				vos.Add (vo);
			}

			return vos;
		}
        
        // ジョブ修正値マスタ
		private List<JobAttributeMasterVO> BuildJobAttributeMasterVOs(JsonData masters) {
			// As in the enhancement builder, json2vo runs twice on each flat row: once for the VO
			// and once for its statusVO.
			var vos = new List<JobAttributeMasterVO> ();
			for (int i = 0; i < masters.Count; i++) {
				var vo = new JobAttributeMasterVO ();
				json2vo (vo, masters [i]);
				// ステータス
				json2vo (vo.statusVO, masters [i]);

				vos.Add (vo);
			}

			return vos;
		}
        // イベントマスタ
		private List<EventMasterVO> BuildEventMasterVOs(JsonData masters) {
			// Event rows add only their two time strings on top of json2vo.
			var vos = new List<EventMasterVO> ();
			for (int i = 0; i < masters.Count; i++) {
				var vo = new EventMasterVO ();
				json2vo (vo, masters [i]);

                // Both the key and null are checked, so a JSON null time leaves the string unset.
                if (masters[i].Keys.Contains("beginning_at") && masters[i]["beginning_at"] != null) vo.beginning_at_str = (string)masters[i]["beginning_at"];
                if (masters[i].Keys.Contains("end_at") && masters[i]["end_at"] != null) vo.end_at_str = (string)masters[i]["end_at"];
                vos.Add (vo);
			}

			return vos;
		}

        // ホームバナーマスタ
		private List<HomeBannerMasterVO> BuildHomeBannerMasterVOs(JsonData masters) {
			// Home banner times are kept as strings only when the key is present and non-null, the
			// same way as for events.
			var vos = new List<HomeBannerMasterVO> ();
			for (int i = 0; i < masters.Count; i++) {
				var vo = new HomeBannerMasterVO ();
				json2vo (vo, masters [i]);

                if(masters[i].Keys.Contains("beginning_at") && masters[i]["beginning_at"] != null) vo.beginning_at_str = (string)masters[i]["beginning_at"];
                if(masters[i].Keys.Contains("end_at") && masters[i]["end_at"] != null) vo.end_at_str = (string)masters[i]["end_at"];

                vos.Add (vo);
			}

			return vos;
		}

        /// <summary>
        /// item_codes is optional. When it is present and non-null it becomes an int list;
        /// otherwise item_codes keeps its default.
        /// </summary>
        private List<ShopHelpMasterVO> BuildShopHelpMasterVOs(JsonData masters) {
			var vos = new List<ShopHelpMasterVO> ();
			for (int i = 0; i < masters.Count; i++) {
				var vo = new ShopHelpMasterVO ();
				json2vo (vo, masters [i]);

                if (masters[i].Keys.Contains("item_codes") && masters[i]["item_codes"] != null)
                {
                    var itemCodes = new List<int>();
                    for(int j = 0; j < masters[i]["item_codes"].Count; j++)
                    {
                        itemCodes.Add((int)masters[i]["item_codes"][j]);
                    }
                    vo.item_codes = itemCodes;
                }

                vos.Add (vo);
			}

			return vos;
		}


        // ログインボーナス
        private LoginBonusVO BuildLoginBonusVO(JsonData json) {
			// Runs json2vo on one LoginBonusVO for each array element, so later elements overwrite
			// fields set by earlier ones. An empty array returns the untouched new VO.
			var vo = new LoginBonusVO ();
			for (int i = 0; i < json.Count; i++) {
				json2vo (vo, json[i]);
			}

            return vo;
        }
        // ログインボーナスマスタ
        private List<LoginBonusMasterVO> BuildLoginBonusMasterVOs(JsonData json) {
            var vos = new List<LoginBonusMasterVO> ();
            for (int i = 0; i < json.Count; i++) {
                var vo = new LoginBonusMasterVO ();
                json2vo (vo, json[i]);

                // Times here are taken with ToString rather than a string cast, so the value is
                // turned into text whatever its JSON type.
                if (json[i].Keys.Contains("beginning_at") && json[i]["beginning_at"] != null) vo.beginning_at_str = json[i]["beginning_at"].ToString();
                if (json[i].Keys.Contains("end_at") && json[i]["end_at"] != null) vo.end_at_str = json[i]["end_at"].ToString();

                // The empty list made here is discarded when items is absent, so itemList is
                // assigned only when the key exists.
                var itemList = new List<LoginBonusItemMasterVO>();
                if (json[i].Keys.Contains("items"))
                {
                    itemList = BuildLoginBonusItemMasterVOs(json[i]["items"]);
                    vo.itemList = itemList;
                }

                vos.Add (vo);
            }

            return vos;
        }

        // ランキングカテゴリマスター
        private List<RankingCategoryMasterVO> BuildRankingCategoryMasterVOs(JsonData json)
        {
            // Ranking categories carry only the two time strings beyond json2vo, read the same way
            // as login bonus times.
            var vos = new List<RankingCategoryMasterVO>();
            for (int i = 0; i < json.Count; i++)
            {
                var vo = new RankingCategoryMasterVO();
                json2vo(vo, json[i]);

                if (json[i].Keys.Contains("beginning_at") && json[i]["beginning_at"] != null) vo.beginning_at_str = json[i]["beginning_at"].ToString();
                if (json[i].Keys.Contains("end_at") && json[i]["end_at"] != null) vo.end_at_str = json[i]["end_at"].ToString();

                vos.Add(vo);
            }

            return vos;
        }

		// ログインボーナスアイテムマスタ
		private List<LoginBonusItemMasterVO> BuildLoginBonusItemMasterVOs(JsonData json) {
			// A plain json2vo per element, used for the items of each login bonus master.
			var vos = new List<LoginBonusItemMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new LoginBonusItemMasterVO ();
				json2vo (vo, json[i]);
				vos.Add (vo);
			}

			return vos;
		}

        // レイドマスタ
        private List<RaidMasterVO> BuildRaidMasterVOs(JsonData json) {
			// Raid rows get json2vo plus the two time strings through ToString.
			var vos = new List<RaidMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new RaidMasterVO();
                json2vo(vo, json[i]);

                if(json[i].Keys.Contains("beginning_at") && json[i]["beginning_at"] != null) vo.beginning_at_str = json[i]["beginning_at"].ToString();
                if (json[i].Keys.Contains("end_at") && json[i]["end_at"] != null) vo.end_at_str = json[i]["end_at"].ToString();
                
                vos.Add (vo);
			}

			return vos;
		}

        // ビンゴマスタ
		private List<BingoMasterVO> BuildBingoMasterVOs(JsonData json) {
			// cells is optional and is built with BuildBingoCellMasterVOs when present; otherwise
			// cells is not assigned. Times are read as in the raid builder.
			var vos = new List<BingoMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new BingoMasterVO();
                json2vo(vo, json[i]);

                if (json[i].Keys.Contains("cells"))
                {
                    vo.cells = BuildBingoCellMasterVOs(json[i]["cells"]);
                }

                if(json[i].Keys.Contains("beginning_at") && json[i]["beginning_at"] != null) vo.beginning_at_str = json[i]["beginning_at"].ToString();
                if (json[i].Keys.Contains("end_at") && json[i]["end_at"] != null) vo.end_at_str = json[i]["end_at"].ToString();
                    
                vos.Add (vo);
			}

			return vos;
		}

        // ビンゴセルマスタ
		private List<BingoCellMasterVO> BuildBingoCellMasterVOs(JsonData json) {
			// One json2vo call per cell, in array order.
			var vos = new List<BingoCellMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new BingoCellMasterVO ();
				json2vo (vo, json[i]);

                vos.Add (vo);
			}

			return vos;
		}

		// ハンティングマスタ
		private List<HuntingMasterVO> BuildHuntingMasterVOs(JsonData json) {
			var vos = new List<HuntingMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new HuntingMasterVO();
                json2vo(vo, json[i]);
				if(json[i].Keys.Contains("beginning_at") && json[i]["beginning_at"] != null) vo.beginning_at_str = json[i]["beginning_at"].ToString();
				if(json[i].Keys.Contains("end_at") && json[i]["end_at"] != null) vo.end_at_str = json[i]["end_at"].ToString();

				// Unlike most builders here, area_codes and raid_codes always receive a list,
				// empty when the key is missing or null. So raid_codes given as [] or as null both
				// end up as an empty list.
				vo.area_codes = new List<int> ();
				if (json[i].Keys.Contains ("area_codes") && json[i]["area_codes"] != null) {
					var jsonAreaCodeList = json [i] ["area_codes"];
					for (int j = 0; j < jsonAreaCodeList.Count; j++) {
						vo.area_codes.Add ((int)jsonAreaCodeList [j]);
					}
				}

				vo.raid_codes = new List<int> ();
				if (json[i].Keys.Contains ("raid_codes") && json[i]["raid_codes"] != null) {
					var jsonRailCode = json [i] ["raid_codes"];
					for (int j = 0; j < jsonRailCode.Count; j++) {
						vo.raid_codes.Add ((int)jsonRailCode [j]);
					}
				}

                vos.Add (vo);
			}

			return vos;
		}

		// サブストーリーマスタ
		private List<SubStoryMasterVO> BuildSubStoryMasterVOs(JsonData json) {
			var vos = new List<SubStoryMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new SubStoryMasterVO ();
				json2vo (vo, json[i]);

				// conditions is assigned only when the key is present and non-null. Otherwise
				// vo.conditions is left as it was, and the empty list made here is dropped.
				var conditionVOs = new List<SubStoryConditionMasterVO> ();
				if (json[i].Keys.Contains("conditions") && json[i]["conditions"] != null) {
					var jsonCondition = json [i] ["conditions"];
					for (int j = 0; j < jsonCondition.Count; j++) {
						var conditionVO = new SubStoryConditionMasterVO ();
						json2vo (conditionVO, jsonCondition [j]);

						conditionVOs.Add (conditionVO);
					}
					vo.conditions = conditionVOs;
				}

				vos.Add (vo);
			}

			return vos;
		}

		// 称号マスタ
		private List<TitleMasterVO> BuildTitleMasterVOs(JsonData json) {
			// Same shape as the sub story builder, with TitleConditionMasterVO entries for
			// conditions.
			var vos = new List<TitleMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new TitleMasterVO ();
				json2vo (vo, json[i]);

				var conditionVOs = new List<TitleConditionMasterVO> ();
				if (json[i].Keys.Contains("conditions") && json[i]["conditions"] != null) {
					var jsonCondition = json [i] ["conditions"];
					for (int j = 0; j < jsonCondition.Count; j++) {
						var conditionVO = new TitleConditionMasterVO ();
						json2vo (conditionVO, jsonCondition [j]);

						conditionVOs.Add (conditionVO);
					}
					vo.conditions = conditionVOs;
				}

				vos.Add (vo);
			}

			return vos;
		}

		// エンブレムマスター
		private List<EmblemMasterVO> BuildEmblemMasterVOs(JsonData json) {
			// Emblems need only json2vo, one per element.
			var vos = new List<EmblemMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new EmblemMasterVO ();
				json2vo (vo, json [i]);

                vos.Add (vo);
			}

			return vos;
		}

		// エンブレム強化マスター
		private List<EmblemProductMasterVO> BuildEmblemProductMasterVOs(JsonData json) {
			// required_item_masters is optional and is built with BuildEmblemProductItemMasterVOs
			// only when present and non-null.
			var vos = new List<EmblemProductMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new EmblemProductMasterVO ();
				json2vo (vo, json [i]);

				if (json[i].Keys.Contains("required_item_masters") && json[i]["required_item_masters"] != null) {
					var required_item_masters = BuildEmblemProductItemMasterVOs (json [i] ["required_item_masters"]);
					vo.required_item_masters = required_item_masters;
				}

				vos.Add (vo);
			}

			return vos;
		}

		private List<EmblemProductItemMasterVO> BuildEmblemProductItemMasterVOs(JsonData json) {
			// Does not call json2vo. Only num and item_code are read, both required, and they are
			// wrapped in an ItemVO, so any other field in an element is ignored.
			var vos = new List<EmblemProductItemMasterVO> ();
			for (int i = 0; i < json.Count; i++) {
				var vo = new EmblemProductItemMasterVO ();
                var itemVO = new ItemVO();
                itemVO.num = (int)json[i]["num"];
                itemVO.item_code = (int)json[i]["item_code"];
                vo.itemVO = itemVO;

				vos.Add (vo);
			}
			return vos;
		}
    }
        
}
