/*
 * Fills one row of a drop list from a DropItem: the icon with the given material, the drop ratio
 * label, the bonus marker, and an optional button that opens a key ring status window for the
 * item's kind code.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalriren.VO;
using Scenes.Shared;
using Jalriren.SceneController;

namespace Scenes.Matching
{
  public class DropListItem : MonoBehaviour
  {
    
    [SerializeField]
    private GameObject _itemIconGO;
    [SerializeField]
    private Text _itemRatio;
    [SerializeField]
    private GameObject _bonusIconGO;


    [SerializeField]
    private GameObject _keyRingStatusButtonGO;
    [SerializeField]
    private GameObject _keyRingStatusWindowPrefab;

    private int _dropItemCode;

    public void Initialize(DropItem dropItem, Material material, Material textMaterial = null)
    {
      _dropItemCode = dropItem.master.kind_code;

      _itemIconGO.GetComponent<ItemIcon>().Initialize(dropItem.master);
      _itemIconGO.FindDeep ("Icon", false).GetComponent<RawImage> ().material = material;

      // The ratio is divided by 10 before display, so a stored 250 shows as ~25%.
      _itemRatio.text = "~" + (dropItem.drop_ratio / 10).ToString() + "%";      
      // Widens the label to its preferred width plus 5 so the whole string fits.
      _itemRatio.gameObject.GetRectTransform().sizeDelta = new Vector2(_itemRatio.preferredWidth+5, _itemRatio.gameObject.GetRectTransform().sizeDelta.y);


      _bonusIconGO.SetActive (dropItem.drop_type == DropItem.TYPE_BONUS);
      // With no textMaterial passed, null is assigned here.
      _itemRatio.material = textMaterial;

      // The button is only switched on here, never off, and only when both references are set and
      // the item kind is KEYRING.
      if (_keyRingStatusWindowPrefab != null && _keyRingStatusButtonGO != null && dropItem.master.kind == (int)ItemMasterVO.ITEM_KIND.KEYRING) {
        _keyRingStatusButtonGO.SetActive(true);
      }
    }

    public void OnClickKeyRingStatus()
    {
      // Uses the kind code saved by Initialize, so Initialize must run before this handler.
      KeyRingStatusWindow window = Instantiate(_keyRingStatusWindowPrefab).GetComponent<KeyRingStatusWindow>();
      window.Initialize (_dropItemCode);
      WindowManager.OpenWithModal (window);
    }

  }
}
