/*
 * Each click turns the button half a turn about X and inverts every listed object's active state,
 * so a second click restores both.
 */
using UnityEngine;
using System.Collections.Generic;

public class DropDownItem : MonoBehaviour
{
    [SerializeField] private List<GameObject> _dropDownList;
    [SerializeField] private GameObject _button;

    public void OnClickButton()
    {
        _button.transform.Rotate(new Vector3(180f, 0f, 0f));
        foreach (var obj in _dropDownList)
        {
            obj.SetActive((obj.activeSelf) ? false : true);
        }
    }
}
