/*
 * Quest category tab that swaps its sprite, shows or hides its badge object, and enables or
 * disables the Button on its own GameObject.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Jalriren.SceneController
{
    public class QuestCategoryButton : MonoBehaviour
    {
        [SerializeField]
        Image _buttonImage;

        [SerializeField]
        GameObject _badgeObject;

        public void SetInteractive(bool flug)
        {
            // Needs a Button component on this same GameObject.
            GetComponent<Button>().interactable = flug;
        }

        public void SetButtonImage(Sprite sprite)
        {
            _buttonImage.sprite = sprite;
        }

        public void SetBadge(bool isActive)
        {
            _badgeObject.SetActive(isActive);
        }
    }
}
