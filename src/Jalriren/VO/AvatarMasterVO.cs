/*
 * Master record for an avatar; derives its asset paths from appearance_code and lazily finds the
 * avatar item whose kind_code equals code.
 */
using System;
using Jalriren.Core;
using UniLinq;
using Jalriren.Core.AssetBundle;
using Jalriren.Battle;

namespace Jalriren.VO {
  [Serializable]
  public class AvatarMasterVO  {
    public int code;
    public string name;
    public int shikihime_code;
    public int appearance_code;
    public int level;
    public int active_ability_code;
    public int passive_ability_code;
    public int drop_bonus_code;
    public int point;
    public int bonus_ratio;

    public string face_scene_image_path {
      get {
        return AssetBundlePaths.face_scene_path + image_name;
      }
    }
    public string image_name {
      get {
        // Example: appearance_code 12 gives c_0_12_0001, with no padding; each path property
        // prefixes its own AssetBundlePaths folder to this name.
        return string.Concat("c_0_", appearance_code, "_0001");
      }
    }
    public string face_icon_image_path {
      get {
        return AssetBundlePaths.face_icon_path + image_name;
      }
    }
    public string face_icon_mask_path {
      get {
        return AssetBundlePaths.face_icon_mask_path + image_name;
      }
    }
    public string chip_path {
      get {
        return AssetBundlePaths.char_chip_path + image_name;
      }
    }
    ItemMasterVO _item_master;
    public ItemMasterVO item_master {
      get {
        // A miss leaves the cache null, so the search runs again on the next read.
        if (_item_master == null) {
          _item_master = App.core.itemMasters.FirstOrDefault(a => a.Value.kind_code == code && a.Value.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR).Value;
        }
        return _item_master;
      }
    }
  }
}
