/*
 * Sets a KatagamiIcon's image from an avatar, an avatar master, or an item master whose kind is
 * AVATAR.
 */
using UnityEngine;
using Jalriren.VO;
using Jalriren.Core;
using Jalriren.Util;

namespace Scenes.Shared{

	public class AvatarIcon : KatagamiIcon {

		public AvatarIcon() {
		}

		public void Initialize (AvatarVO avatarVO) {
			SetIcon(avatarVO.master.image_name);
		}

		public void Initialize (AvatarMasterVO avatarMasterVO) {
			SetIcon(avatarMasterVO.image_name);
		}

        public void Initialize(ItemMasterVO itemMasterVO) {
            // Item masters of any other kind leave the icon unchanged. An avatar item looks up its
            // avatar master by kind_code and builds the image name from its appearance_code,
            // padded to three digits.
            if(itemMasterVO.kind == (int)ItemMasterVO.ITEM_KIND.AVATAR) {
                var avatarMasterVO = MasterVO.Instance.AvatarMasterDic[itemMasterVO.kind_code];
                var avatarCode = "c_0_" + Utils.ZeroPadding (avatarMasterVO.appearance_code, 3) + "_0001";
                SetIcon(avatarCode);
            }
        }

    }
}
