/*
 * Holds the player's settings and turns them into LitJson request bodies: ToParams covers the
 * volume, effect and garden settings, and ToParamsForChat covers the chat channel filters.
 */
using UnityEngine;

using Jalriren.Util;
using LitJson;

namespace Jalriren.VO
{
    public class ConfigVO
    {
        public int se_volume;
        public int bgm_volume;
        public int main_volume;
        public int battle_effect_type;

        public bool publish_garden = true;
        public bool garden_training_se = true;

        public bool chat_filter_world;
        public bool chat_filter_field;
        public bool chat_filter_legion;
        public bool chat_filter_recruit;
        public bool chat_filter_group0;
        public bool chat_filter_group1;
        public bool chat_filter_group2;

        /// <summary>
        /// Wraps the values under a "config" key, e.g. {"config":{"se":…,"bgm":…}}. The JSON keys
        /// se, bgm and main differ from the field names, and the chat filters are not included.
        /// </summary>
        public JsonData ToParams()
        {
            var config_params = new JsonData();
            config_params["se"] = se_volume;
            config_params["bgm"] = bgm_volume;
            config_params["main"] = main_volume;
            config_params["battle_effect_type"] = battle_effect_type;
            config_params["publish_garden"] = publish_garden;
            config_params["garden_training_se"] = garden_training_se;

            var return_params = new JsonData();
            return_params["config"] = config_params;

            return return_params;
        }

        /// <summary>
        /// Returns a flat object with no wrapper key; each group_chatN key carries
        /// chat_filter_groupN.
        /// </summary>
        public JsonData ToParamsForChat()
        {
            var r = new JsonData();
            r["world"] = chat_filter_world;
            r["field"] = chat_filter_field;
            r["legion"] = chat_filter_legion;
            r["recruit"] = chat_filter_recruit;
            r["group_chat0"] = chat_filter_group0;
            r["group_chat1"] = chat_filter_group1;
            r["group_chat2"] = chat_filter_group2;

            return r;
        }
    } // end of class
} // end of namespace
