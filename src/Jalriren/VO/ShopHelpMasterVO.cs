/*
 * Help entry for an item with a button action, and a total of have_num over the item masters
 * listed in item_codes.
 */
using Jalriren.Core;
using Jalriren.Core.AssetBundle;
using Jalriren.Util;
using LitJson;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Jalriren.VO
{
    [Serializable]
    public class ShopHelpMasterVO
    {
        public enum FUNCITON
        {
            TO_NORMAL_AREA = 1,
            TO_PAYMENT_SHOP = 2,
            TO_GACHA = 3,
            TO_TOWER = 4,
            TO_PRODUCE = 5,
            TO_TODAY_RAID = 6,
            TO_BOSS_RAID = 7,
            TO_GUILD_HUNT = 8,
            TO_SPEED_RUN = 9
        }

        public int code;
        public int sort;
        public string item_name;
        public string icon_name;
        public string button_name;
        public int button_function;
        public string description;
        public List<int> item_codes;

        public string full_icon_path { get { return AssetBundlePaths.item_icon_path + icon_name; } }
        public int have_num
        {
            get
            {
                // An empty item_codes list gives 0, and a code missing from itemMasters throws;
                // for two codes with have_num 2 and 3 the result is 5.
                return item_codes.Select(code => App.core.itemMasters[code].have_num).Sum();
            }
        }
    }
}
