// Stand-in of the game's API server, the key rings (dolls) and emblems a player owns and what the
// unit menu and the produce menu do with them: equip and unequip, compose, sell, expand the storage,
// favorites, and emblem production (KeyRingProxy, EmblemProxy).
// A player's key rings and emblems are the "key_rings" and "emblems" sections of its data, which the
// login sends with the player. A key ring's exp is its total, and its level follows from
// key_ring_level_masters (required_quantity per level); an emblem's exp is its total too, against
// emblem_rank_masters (required_exp to leave a rank).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace GameServer
{
    partial class Api
    {
        /// <summary>A key ring with this required_shikihime_code is only material, one with the other only sold (KeyRingMasterVO).</summary>
        const int KEY_RING_MATERIAL_ONLY = 999;
        const int KEY_RING_SELL_ONLY = 1000;
        const int KEY_RING_MAX_SLOTS = 6;
        /// <summary>An emblem of this shikihime_code is only composing material (EmblemMasterVO).</summary>
        const int EMBLEM_COMPOSING_ONLY = 999;

        void AddProduceRoutes()
        {
            // KeyRingProxy.EquipKeyRing {unit_id, position}: the ring goes to that slot of the
            // unit, and the ring that was there comes off.
            Post("key_rings/{id}/equip", Need.Player, r => {
                var ring = OwnedKeyRing(r);
                var unit = OwnedUnit(r.Player, Int(r.Body, "unit_id"));
                var position = Int(r.Body, "position");
                if (position < 0 || position >= Math.Min(KEY_RING_MAX_SLOTS, IntOf(unit, "max_key_ring_count"))) throw new ApiException(STATUS_PLAYER_ERROR, "その枠には装備できません。");
                var master = KeyRingMaster(ring);
                var required = IntOf(master, "required_shikihime_code", -1);
                var tribe = IntOf(master, "required_tribe_kind", -1);
                var attribute = IntOf(master, "required_attribute_kind", -1);
                if (required == KEY_RING_MATERIAL_ONLY || required == KEY_RING_SELL_ONLY
                    || (required != -1 && required != IntOf(unit, "shikihime_code"))
                    || (tribe != -1 && tribe != IntOf(unit, "job_kind"))
                    || (attribute != -1 && attribute != IntOf(unit, "attribute_kind")))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "この式姫には装備できません。");
                }
                foreach (var other in Rows(KeyRings(r.Player)).Where(k => IntOf(k, "unit_id") == (int)unit["id"] && IntOf(k, "position") == position))
                {
                    other["unit_id"] = 0;
                    other["position"] = 0;
                }
                ring["unit_id"] = (int)unit["id"];
                ring["position"] = position;
                return ring.DeepClone();
            });

            // KeyRingProxy.UnEquipKeyRing {unit_id}
            Post("key_rings/{id}/unequip", Need.Player, r => {
                var ring = OwnedKeyRing(r);
                if (IntOf(ring, "unit_id") != Int(r.Body, "unit_id")) throw new ApiException(STATUS_PLAYER_ERROR, "装備されていない人形です。");
                ring["unit_id"] = 0;
                ring["position"] = 0;
                return ring.DeepClone();
            });

            // KeyRingProxy.ComposeKeyRing {key_ring_ids}: the materials are used up, the base gains
            // each one's exp plus 1, and every level it gains adds a passive ability picked by
            // key_ring_composing_masters' weights.
            Post("key_rings/{id}/compose", Need.Player, r => {
                var ring = OwnedKeyRing(r);
                var master = KeyRingMaster(ring);
                var required = IntOf(master, "required_shikihime_code", -1);
                if (required == KEY_RING_MATERIAL_ONLY || required == KEY_RING_SELL_ONLY) throw new ApiException(STATUS_PLAYER_ERROR, "この人形は強化出来ません。");
                var materials = Ids(r.Body, "key_ring_ids").Select(id => Rows(KeyRings(r.Player)).FirstOrDefault(k => (int)k["id"] == id)).ToList();
                if (materials.Count == 0 || materials.Any(k => k == null || k == ring)) throw new ApiException(STATUS_PLAYER_ERROR, "合成素材を選択してください。");
                if (IntOf(ring, "level") >= IntOf(master, "max_level")) throw new ApiException(STATUS_PLAYER_ERROR, "これ以上強化出来ません。");

                foreach (var material in materials) KeyRings(r.Player).Remove(material);
                ring["exp"] = IntOf(ring, "exp") + materials.Sum(k => IntOf(k, "exp") + 1);
                var level = KeyRingLevel(master, IntOf(ring, "exp"));
                var abilities = ring["passive_ability_codes"].AsArray();
                var composing = S.MasterList("key_ring_composing_masters").Select(n => n.AsObject())
                    .Where(c => IntOf(c, "key_ring_code") == (int)master["code"]).ToList();
                for (int i = IntOf(ring, "level"); i < level && composing.Count > 0; i++)
                {
                    var picked = PickByWeight(composing);
                    abilities.Add(IntOf(picked, "passive_ability_code"));
                }
                ring["level"] = level;
                return ring.DeepClone();
            });

            // KeyRingProxy.SellKeyRings {ids}: each ring gives its master's selling items.
            Post("key_rings/sell", Need.Player, r => {
                var rings = Ids(r.Body, "ids").Select(id => Rows(KeyRings(r.Player)).FirstOrDefault(k => (int)k["id"] == id)).ToList();
                if (rings.Count == 0 || rings.Any(k => k == null)) throw new ApiException(STATUS_PLAYER_ERROR, "売却人形を選択してください。");
                foreach (var ring in rings)
                {
                    var master = KeyRingMaster(ring);
                    KeyRings(r.Player).Remove(ring);
                    AddItem(r.Player, IntOf(master, "selling_item_code"), IntOf(master, "selling_item_num"));
                }
                return new JsonObject();
            });

            // KeyRingProxy.Expand: power for more room (the game info's two values).
            Post("key_rings/expand", Need.Player, r => {
                var price = IntOf(S.Masters, "point_to_expand_key_ring_count");
                if (r.Player.GetInt("point") < price) throw new ApiException(STATUS_PLAYER_ERROR, "神霊石が不足しています。");
                SpendPoint(r.Player, price);
                r.Player.SetInt("max_key_ring_count", r.Player.GetInt("max_key_ring_count") + IntOf(S.Masters, "key_ring_count_to_be_expanded"));
                return new JsonObject { ["point"] = r.Player.GetInt("point"), ["max_key_ring_count"] = r.Player.GetInt("max_key_ring_count") };
            });

            Post("key_rings/{id}/favorite", Need.Player, r => Favorite(OwnedKeyRing(r), true));
            Post("key_rings/{id}/unfavorite", Need.Player, r => Favorite(OwnedKeyRing(r), false));

            // EmblemProxy.EquipEmblem {unit_id}: a unit wears one emblem, and an emblem one unit.
            Post("emblems/{id}/equip", Need.Player, r => {
                var emblem = OwnedEmblem(r);
                var unit = OwnedUnit(r.Player, Int(r.Body, "unit_id"));
                if (IntOf(EmblemMaster(emblem), "shikihime_code") == EMBLEM_COMPOSING_ONLY) throw new ApiException(STATUS_PLAYER_ERROR, "強化用の記章は装備できません。");
                foreach (var other in Rows(Emblems(r.Player)).Where(e => IntOf(e, "unit_id") == (int)unit["id"])) other["unit_id"] = 0;
                emblem["unit_id"] = (int)unit["id"];
                return emblem.DeepClone();
            });

            // EmblemProxy.UnEquipEmblem {unit_id}
            Post("emblems/{id}/unequip", Need.Player, r => {
                var emblem = OwnedEmblem(r);
                if (IntOf(emblem, "unit_id") != Int(r.Body, "unit_id")) throw new ApiException(STATUS_PLAYER_ERROR, "記章を装備していません。");
                emblem["unit_id"] = 0;
                return emblem.DeepClone();
            });

            // EmblemProxy.ProduceEmblem {emblem_product_code}: the recipe's items are used up. A
            // higher rank of an emblem the player has raises that one in place; otherwise a new
            // emblem is made (composing material as often as wanted, the others once).
            Post("emblems/produce", Need.Player, r => {
                var product = S.MasterRow("emblem_product_masters", Int(r.Body, "emblem_product_code"));
                if (product == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
                var master = S.MasterRow("emblem_masters", IntOf(product, "emblem_code"));
                var composingOnly = IntOf(master, "shikihime_code") == EMBLEM_COMPOSING_ONLY;
                if (!composingOnly && !r.Player.Units.Any(u => IntOf(u, "shikihime_code") == IntOf(master, "shikihime_code")))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "式姫を所持していません。");
                }
                var same = composingOnly ? null : Rows(Emblems(r.Player)).FirstOrDefault(e => IntOf(EmblemMaster(e), "kind") == IntOf(master, "kind"));
                if (same != null && IntOf(same, "rank") >= IntOf(master, "rank")) throw new ApiException(STATUS_PLAYER_ERROR, "すでに所持しています。");
                var recipe = product["required_item_masters"].AsArray().Select(n => n.AsObject()).ToList();
                if (recipe.Any(need => (r.Player.Item(IntOf(need, "item_code")) == null ? 0 : IntOf(r.Player.Item(IntOf(need, "item_code")), "num")) < IntOf(need, "num")))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "素材が足りません。");
                }
                foreach (var need in recipe)
                {
                    var item = r.Player.Item(IntOf(need, "item_code"));
                    item["num"] = IntOf(item, "num") - IntOf(need, "num");
                }
                var emblem = same;
                if (emblem == null)
                {
                    emblem = new JsonObject { ["id"] = NextId("emblems"), ["unit_id"] = 0, ["exp"] = 0, ["favorited"] = false };
                    Emblems(r.Player).Add(emblem);
                }
                SetEmblemMaster(emblem, master);
                return emblem.DeepClone();
            });

            // EmblemProxy.ComposeEmblem {emblem_ids}: composing-only emblems are used up and give
            // their composing_exp; the base ranks up (to its kind's emblem of that rank) each time
            // its exp reaches the rank's required_exp.
            Post("emblems/{id}/compose", Need.Player, r => {
                var emblem = OwnedEmblem(r);
                var materials = Ids(r.Body, "emblem_ids").Select(id => Rows(Emblems(r.Player)).FirstOrDefault(e => (int)e["id"] == id)).ToList();
                if (materials.Count == 0 || materials.Any(e => e == null || e == emblem)) throw new ApiException(STATUS_PLAYER_ERROR, "合成素材を選択してください。");
                var master = EmblemMaster(emblem);
                var kin = S.MasterList("emblem_masters").Select(n => n.AsObject()).Where(m => IntOf(m, "kind") == IntOf(master, "kind")).ToList();
                if (IntOf(master, "shikihime_code") == EMBLEM_COMPOSING_ONLY || IntOf(emblem, "rank") >= kin.Max(m => IntOf(m, "rank")))
                {
                    throw new ApiException(STATUS_PLAYER_ERROR, "これ以上強化出来ません。");
                }
                foreach (var material in materials) Emblems(r.Player).Remove(material);
                emblem["exp"] = IntOf(emblem, "exp") + materials.Sum(e => IntOf(EmblemMaster(e), "composing_exp"));
                while (true)
                {
                    var rank = S.MasterRow("emblem_rank_masters", IntOf(emblem, "rank"), "rank");
                    var next = kin.FirstOrDefault(m => IntOf(m, "rank") == IntOf(emblem, "rank") + 1);
                    if (rank == null || next == null || IntOf(emblem, "exp") < IntOf(rank, "required_exp")) break;
                    SetEmblemMaster(emblem, next);
                }
                return emblem.DeepClone();
            });

            Post("emblems/{id}/favorite", Need.Player, r => Favorite(OwnedEmblem(r), true));
            Post("emblems/{id}/unfavorite", Need.Player, r => Favorite(OwnedEmblem(r), false));
        }

        static JsonArray KeyRings(Player player)
        {
            return Stored(player, "key_rings");
        }

        static JsonArray Emblems(Player player)
        {
            return Stored(player, "emblems");
        }

        static List<JsonObject> Rows(JsonArray list)
        {
            return list.Select(n => n.AsObject()).ToList();
        }

        JsonObject OwnedKeyRing(Request r)
        {
            var ring = Find(KeyRings(r.Player), "id", r.Arg("id"));
            if (ring == null) throw new ApiException(STATUS_PLAYER_ERROR, "人形が見つかりません。");
            return ring;
        }

        JsonObject OwnedEmblem(Request r)
        {
            var emblem = Find(Emblems(r.Player), "id", r.Arg("id"));
            if (emblem == null) throw new ApiException(STATUS_PLAYER_ERROR, "記章が見つかりません。");
            return emblem;
        }

        static JsonObject OwnedUnit(Player player, int unitId)
        {
            var unit = player.Unit(unitId);
            if (unit == null) throw new ApiException(STATUS_PLAYER_ERROR, "式姫が見つかりません。");
            return unit;
        }

        JsonObject KeyRingMaster(JsonObject ring)
        {
            return S.MasterRow("key_ring_masters", IntOf(ring, "key_ring_code"));
        }

        JsonObject EmblemMaster(JsonObject emblem)
        {
            return S.MasterRow("emblem_masters", IntOf(emblem, "emblem_code"));
        }

        /// <summary>The level a ring of this master has with this much exp: each level's required_quantity is spent in turn.</summary>
        int KeyRingLevel(JsonObject master, int exp)
        {
            var level = 1;
            while (level < IntOf(master, "max_level"))
            {
                var row = S.MasterList("key_ring_level_masters").Select(n => n.AsObject()).FirstOrDefault(l => IntOf(l, "level") == level
                    && IntOf(l, "rarity") == IntOf(master, "rarity") && IntOf(l, "exp_type") == IntOf(master, "exp_type"));
                if (row == null || exp < IntOf(row, "required_quantity")) break;
                exp -= IntOf(row, "required_quantity");
                level++;
            }
            return level;
        }

        static void SetEmblemMaster(JsonObject emblem, JsonObject master)
        {
            emblem["emblem_code"] = (int)master["code"];
            emblem["rank"] = IntOf(master, "rank");
            emblem["kind"] = IntOf(master, "kind");
        }

        /// <summary>A new id for a player's key ring or emblem, above every player's.</summary>
        int NextId(string section)
        {
            return S.Players.Values.SelectMany(p => Rows(Stored(p, section))).Select(row => IntOf(row, "id")).DefaultIfEmpty(0).Max() + 1;
        }

        static List<int> Ids(JsonObject body, string key)
        {
            var ids = body[key] as JsonArray;
            if (ids == null) throw new ApiException(STATUS_PLAYER_ERROR, "不正なパラメータです。");
            return ids.Select(n => (int)n).ToList();
        }

        static JsonNode Favorite(JsonObject row, bool favorited)
        {
            row["favorited"] = favorited;
            return row.DeepClone();
        }
    }
}
