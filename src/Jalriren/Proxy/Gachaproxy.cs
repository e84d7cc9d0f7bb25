/*
 * Sends gacha requests to the server and folds the responses into the shared player state under
 * App.core. A single draw or a ten-shot posts a gacha code, and BuildGachaResultVO turns the reply
 * into reward VOs while also upserting that gacha's entry in playerVO.gachas. UpdateAppData then
 * overwrites point and money, the rewards go into items, units, key rings and avatars, and only
 * after that does the caller's callback run, followed by the stopper reward. Step masters and
 * event counts are passed to callbacks without touching player state, while UpdateGachaInfos
 * rebuilds the whole gachas dictionary.
 */
using System;
using LitJson;
using UniLinq;
using System.Collections.Generic;
using Jalriren.Core;
using Jalriren.VO;

namespace Jalriren.Proxy
{
    public class GachaProxy : BaseProxy
    {
        public GachaProxy()
        {
        }

        /// <summary>
        /// ガチャ確率を取得
        /// </summary>
        public void LoadGachaStepMasters(int gachaCode, Action<Dictionary<int, GachaStepMasterVO>> callback, AppLoader.ErrorCallback error_callback = null)
        {
            //ガチャステップ取得
            loader.GetJSON("/api/gachas/" + gachaCode + ".json", null, delegate(JsonData json)
            {
                // Steps are keyed by step_count, so a repeated step_count in the response makes
                // Add throw and the callback is never reached.
                Dictionary<int, GachaStepMasterVO> stepMasters = new Dictionary<int, GachaStepMasterVO>();
                // The response is read as an array with one element per step.
                for (int i = 0; i < json.Count; i++)
                {
                    JsonData gachaStep = json[i];
                    GachaStepMasterVO stepVO = new GachaStepMasterVO();
                    // json2vo fills the step's own fields, while its nested item list is built
                    // separately below.
                    json2vo(stepVO, gachaStep);

                    stepVO.gacha_item_masters = new List<GachaItemMasterVO>();
                    // Each entry of gacha_item_masters becomes one GachaItemMasterVO, kept in
                    // server order.
                    for (int j = 0; j < gachaStep["gacha_item_masters"].Count; j++)
                    {
                        GachaItemMasterVO sGachaVO = new GachaItemMasterVO();
                        json2vo(sGachaVO, gachaStep["gacha_item_masters"][j]);

                        stepVO.gacha_item_masters.Add(sGachaVO);
                    }

                    stepMasters.Add(stepVO.step_count, stepVO);
                }

                // The callback is optional, and error_callback is handed straight to the loader.
                if (callback != null)
                {
                    callback(stepMasters);
                }
            },error_callback);
        }

        /// <summary>
        /// ガチャ情報もろもろを更新
        /// </summary>
        public void UpdateGachaInfos(Action callback)
        {
            // No error callback is passed, so a failed request never reaches the caller's
            // callback.
            loader.GetJSON("/api/gachas/update_gacha_infos.json", null, delegate(JsonData json)
            {
                // The dictionary is cleared first, so gachas missing from the response are
                // dropped. A repeated gacha_code makes Add throw, leaving the dictionary partly
                // filled.
                App.core.playerVO.gachas.Clear();
                for (int i = 0; i < json.Count; i++)
                {
                    //ガチャVO
                    GachaVO gachaVO = BuildGachaVO(json[i]);
                    App.core.playerVO.gachas.Add(gachaVO.gacha_code, gachaVO);
                }

                // Unlike the other requests this callback has no null check, so callers must pass
                // one.
                callback();
            }, null, null, true, true, true);
        }

        /// <summary>
        /// ガチャ実行
        /// </summary>
        public void Gacha(int gachaCode, Action<GachaResultVO> callback, AppLoader.ErrorCallback error_callback = null)
        {
            JsonData data = new JsonData();
            // The request body holds only the gacha code.
            data["gacha_code"] = gachaCode;

            loader.PostJSON("/api/gachas.json", data, delegate (JsonData json) {

                // Besides building the result, this replaces or adds the drawn gacha's entry in
                // playerVO.gachas.
                GachaResultVO resultVO = BuildGachaResultVO(json);
                UpdateAppData(resultVO);
                // Rewards are added before the callback, so the callback already sees the updated
                // inventory.
                AddGachaResult(resultVO.rewardList);

                if (callback != null)
                {
                    callback(resultVO);
                }

                //最後の報酬もあればユーザーへ反映
                if (resultVO.gachaStopperReward != null)
                {
                    List<GachaResultRewardVO> stopperVOList = new List<GachaResultRewardVO>();
                    stopperVOList.Add(resultVO.gachaStopperReward);
                    AddGachaResult(stopperVOList);
                }
            }, error_callback);
        }

        /// <summary>
        /// ガチャ10連実行
        /// </summary>
        public void GachaTenShot(int gachaCode, Action<GachaResultVO> callback, AppLoader.ErrorCallback error_callback = null)
        {
            JsonData data = new JsonData();
            data["gacha_code"] = gachaCode;

            // Same flow as the single draw, only against the ten-shot endpoint.
            loader.PostJSON("/api/gachas/ten_shot.json", data, delegate (JsonData json)
            {
                GachaResultVO resultVO = BuildGachaResultVO(json);
                UpdateAppData(resultVO);
                AddGachaResult(resultVO.rewardList);

                if (callback != null)
                {
                    callback(resultVO);
                }

                //最後の報酬もあればユーザーへ反映
                if (resultVO.gachaStopperReward != null)
                {
                    List<GachaResultRewardVO> stopperVOList = new List<GachaResultRewardVO>();
                    stopperVOList.Add(resultVO.gachaStopperReward);
                    AddGachaResult(stopperVOList);
                }
            }, error_callback);
        }

        /// <summary>
        /// When the response carried no power, afterPower already equals the current point, so zero
        /// is reported as spent and the total stays the same.
        /// </summary>
        public void UpdateAppData(GachaResultVO resultVO)
        {
            // The difference between the player's current point total and the server's post-draw
            // total is reported as power spent, so this must run before the assignment below
            // overwrites the point total. Example: 300 before and 250 after reports 50.
            int spentCnt = App.core.playerVO.point - resultVO.afterPower;
            AppsFlyerManager.Instance.trackSpentingPower(AppsFlyerManager.SpentPowerType.Gacha, spentCnt);

            App.core.playerVO.point = resultVO.afterPower;
            // Money is overwritten with the server's value and is not tracked as spending.
            App.core.playerVO.money = resultVO.afterMoney;
        }

        //ガチャ景品を持ち物VOへ追加していく
        private void AddGachaResult(List<GachaResultRewardVO> rewardVOs)
        {
            // A reward can carry several kinds at once, and each kind is checked and applied on
            // its own.
            foreach(var rewardVO in rewardVOs)
            {
                //アイテム景品
                if (rewardVO.itemVO != null)
                {
                    // Owned items are matched by item_code, and the first match receives the drawn
                    // quantity.
                    ItemVO itemVO = App.core.items.Where(item => item.item_code == rewardVO.itemVO.item_code).FirstOrDefault();
                    if (itemVO != null)
                    {
                        //ユーザーのアイテムと同じものが出たので数量加算のみ
                        itemVO.num += rewardVO.itemVO.num;
                    }
                    else
                    {
                        //新規アイテム
                        itemVO = new ItemVO();
                        // The inventory holds a new ItemVO filled from the reward, so later
                        // quantity increases change that instance and not rewardVO.itemVO.
                        itemVO.copyFrom(rewardVO.itemVO);
                        App.core.items.Add(itemVO);
                    }
                }

                //キャラ景品
                if (rewardVO.unitVO != null)
                {
                    // Units and key rings are appended with no duplicate check.
                    App.core.unitVOs.Add(rewardVO.unitVO);
                }

                //キーホルダー景品
                if (rewardVO.keyRingVO != null)
                {
                    App.core.playerVO.keyRings.Add(rewardVO.keyRingVO);
                }

                //アバター景品
                if (rewardVO.avatarCode != 0)
                {
                    if (rewardVO.avatarVO != null)
                    {
                        //アバター景品
                        // No points are given on this path for an avatar already owned.
                        AddAvatarUnlessOwned(rewardVO.avatarVO);
                    }
                    else
                    {
                        //アバターが出なかった場合、設定されたポイント数をアイテムとして付与
                        int point = MasterVO.Instance.AvatarMasterDic[rewardVO.avatarCode].point;

                        //風船アイテムがあれば加算、なければ未所持アイテムとして追加
                        ItemVO itemVO = App.core.items.Where(item => item.master.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL).FirstOrDefault();
                        // This throws if no item master is an avatar soul. It is resolved even when an
                        // owned item is found and the code is not needed.
                        int itemCode = MasterVO.Instance.ItemMasterVOs.Find(master => master.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL).code;

                        if (itemVO != null)
                        {
                            itemVO.num += point;
                        }
                        else
                        {
                            // AddItemVO is called only when the player does not yet own the avatar
                            // soul item.
                            App.proxy.inventoryProxy.AddItemVO(itemCode, point);
                        }


                        //２つ目のアバターも出なかった場合、同じポイント数をもう一度アイテムとして付与
                        if (rewardVO.got_second_avatar && rewardVO.secondAvatarVO == null)
                        {
                            // The item is looked up again because the AddItemVO call above may have
                            // added the avatar soul item.
                            itemVO = App.core.items.Where(item => item.master.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR_SOUL).FirstOrDefault();
                            if (itemVO != null)
                            {
                                itemVO.num += point;
                            }
                            else
                            {
                                App.proxy.inventoryProxy.AddItemVO(itemCode, point);
                            }
                        }
                    }

                    //２つ目のアバター景品
                    if (rewardVO.secondAvatarVO != null)
                    {
                        AddAvatarUnlessOwned(rewardVO.secondAvatarVO);
                    }
                }
            }
        }

        // An avatar whose appearance_code is already owned is not added a second time.
        private void AddAvatarUnlessOwned(AvatarVO avatarVO)
        {
            // The owned avatar's master appearance_code is compared with the new avatar's
            // appearance_code, and only the first match matters.
            var ownedAvatar = App.core.playerVO.avatars.FirstOrDefault(avatar => avatar.master.appearance_code == avatarVO.appearance_code);
            if (ownedAvatar == null)
            {
                App.core.playerVO.avatars.Add(avatarVO);
            }
        }

        //ガチャ結果VOを組み立てる
        public GachaResultVO BuildGachaResultVO(JsonData json)
        {
            GachaResultVO resultVO = new GachaResultVO();

            // Rewards are kept in the order of the response's items array.
            for (int i = 0; i < json["items"].Count; i++)
            {
                GachaResultRewardVO rewardVO = BuildGachaResultRewardVO(json["items"][i]);
                resultVO.rewardList.Add(rewardVO);
            }

            // The key is checked first, so a reply without stopper_item leaves gachaStopperReward
            // unset.
            if (json.Keys.Contains("stopper_item") &&json["stopper_item"] != null)
            {
                resultVO.gachaStopperReward = BuildGachaResultRewardVO(json["stopper_item"]);
            }

            // Falling back to the current money and point lets UpdateAppData leave both unchanged
            // when the server omits them.
            if (json["money"] != null)
            {
                resultVO.afterMoney = (int)json["money"];
            }
            else
            {
                resultVO.afterMoney = App.core.playerVO.money;
            }

            if (json["power"] != null)
            {
                resultVO.afterPower = (int)json["power"];
            }
            else
            {
                resultVO.afterPower = App.core.playerVO.point;
            }

            // This upserts the returned gacha state, so later screens read the post-draw step and
            // counts from playerVO.gachas.
            if (json["gacha"] != null)
            {
                GachaVO gachaVO = BuildGachaVO(json["gacha"]);
                if (App.core.playerVO.gachas.Keys.Contains(gachaVO.gacha_code))
                {
                    App.core.playerVO.gachas[gachaVO.gacha_code] = gachaVO;
                }
                else
                {
                    App.core.playerVO.gachas.Add(gachaVO.gacha_code, gachaVO);
                }
            }
            return resultVO;
        }

        //ガチャの報酬VOを組み立てて結果VOへ入れる
        public GachaResultRewardVO BuildGachaResultRewardVO(JsonData json)
        {
            // Every reward field is optional, and any part the response lacks keeps its default,
            // such as null, zero or false.
            GachaResultRewardVO rewardVO = new GachaResultRewardVO();

            //アイテム報酬
            if (json.Keys.Contains("item") && json["item"] != null)
            {
                ItemVO itemVO = new ItemVO();
                json2vo(itemVO, json["item"]);
                // Quantity is read only when an item is present and becomes the count added to the
                // inventory.
                itemVO.num = (int)json["quantity"];
                rewardVO.itemVO = itemVO;
            }

            //キャラ報酬
            if (json.Keys.Contains("unit") && json["unit"] != null)
            {
                UnitVO unitVO = new UnitVO();
                // The builder's result becomes the reward's unit.
                unitVO = BuildOrUpdateUnitVO(json["unit"]);

                rewardVO.unitVO = unitVO;
            }

            //リングキーホルダー報酬
            if (json.Keys.Contains("key_ring") && json["key_ring"] != null)
            {
                KeyRingVO ringVO = new KeyRingVO();
                // The key ring built from the response is what AddGachaResult later appends to
                // playerVO.keyRings.
                ringVO = BuildKeyRingVO(json["key_ring"]);


                rewardVO.keyRingVO = ringVO;
            }

            //アバター報酬
            if (json.Keys.Contains("avatar") && json["avatar"] != null)
            {
                AvatarVO avatarVO = new AvatarVO();
                // avatarVO is set only when the draw actually produced an avatar, and its absence
                // is what routes AddGachaResult to the point grant.
                avatarVO = BuildAvatarVO(json["avatar"]);
                rewardVO.avatarVO = avatarVO;
            }
            //2つ目のアバター報酬
            if (json.Keys.Contains("second_avatar") && json["second_avatar"] != null)
            {
                AvatarVO avatarVO = new AvatarVO();
                avatarVO = BuildAvatarVO(json["second_avatar"]);
                rewardVO.secondAvatarVO = avatarVO;
            }

            //アバター報酬(レア以下のポイント付与報酬含む)
            if (json.Keys.Contains("avatar_code") && json["avatar_code"] != null)
            {
                // avatar_code can arrive without an avatar, which is the case where points are
                // granted instead.
                rewardVO.avatarCode = (int)json["avatar_code"];
            }

            if (json.Keys.Contains("got_second_avatar") && json["got_second_avatar"] != null)
            {
                // got_second_avatar true together with no second_avatar triggers the second point
                // grant in AddGachaResult.
                rewardVO.got_second_avatar = (bool)json["got_second_avatar"];
            }


            if (json.Keys.Contains("play_movie") &&   json["play_movie"] != null)
            {
                // play_movie is only parsed here and is not read anywhere in this class.
                rewardVO.play_movie = (bool)json["play_movie"];
            }
            return rewardVO;
        }


        /// <summary>
        /// The callback receives the event gacha count and then the total event gacha count. No
        /// error callback is passed, and the callback is called without a null check.
        /// </summary>
        public void GetEventGachaCount(Action<int, int> callback)
        {
            loader.GetJSON("/api/gachas/event_gacha_counts.json", null, delegate (JsonData json)
            {
                callback((int)json["event_gacha_count"], (int)json["total_event_gacha_count"]);

            }
            );
        }

    }
}
