/*
 * Holds the serialized garden object icon slots shown in the Xmas windows and loads a fixed asset
 * into each on request; both the present window and the tree window call InitDefaultIcons during
 * setup before showing their content.
 */
using Scenes.Shared;
using Jalriren.VO;
using UnityEngine;

namespace Scenes.Event.Xmas
{
	public class XmasObjectModule : MonoBehaviour
	{
		[SerializeField] private GardenObjectIcon _04Icon;
		[SerializeField] private GardenObjectIcon _029Icon;
		[SerializeField] private GardenObjectIcon _030Icon;
		[SerializeField] private GardenObjectIcon[] _048Icons;
		[SerializeField] private GardenObjectIcon _050Icon;
		[SerializeField] private GardenObjectIcon _051Icon;
		[SerializeField] private GardenObjectIcon _052Icon;
		[SerializeField] private GardenObjectIcon _053Icon;
		[SerializeField] private GardenObjectIcon _079Icon;
		[SerializeField] private GardenObjectIcon _080Icon;

		/// <summary>
		/// Each asset path is the shared garden object bundle prefix joined with a fixed asset
		/// name; the calls do not depend on each other, so their order does not matter.
		/// </summary>
		public void InitDefaultIcons()
		{
			_04Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods049");
			_029Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods029");
			_030Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods030");
			_050Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods050");
			_051Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods051");
			_052Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods052");
			_053Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods053");
			_079Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods079");
			_080Icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods080");

			// Every icon in the array gets the same asset, so the array length sets how many
			// copies appear; an empty array loads none.
			foreach (var icon in _048Icons) {
				icon.SetGardenObjectIcon(Jalriren.Core.AssetBundle.AssetBundlePaths.garden_object_path + "o_5111111_goods048");
			}
		}
	}
}
