/*
 * List row for one title. It shows the equipped icon when the title's code matches the player's
 * setting_title_code, covers the row with a modal when the title is not owned, and on a button
 * press passes the title and this row's transform to the caller's callback.
 */
using Jalriren.Core;
using Jalriren.VO;
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

public class TitleListItem : MonoBehaviour
{
    [SerializeField]
    private Text _titleNameText;

    [SerializeField]
    private GameObject _modal;

    [SerializeField]
    private GameObject _equipIcon;

    [SerializeField]
    private Button _selectButton;

    public void Initialize(TitleMasterVO title,bool isHave, Action<TitleMasterVO,Transform> callback)
    {
        _equipIcon.SetActive(title.code == App.core.playerVO.setting_title_code);
        _modal.SetActive(!isHave);
        _titleNameText.text = title.name;
        _selectButton.onClick.AddListener(() =>
            {
                // The callback is invoked without a null check, so callers must always supply one.
                callback(title, transform);
            });
    }
}
