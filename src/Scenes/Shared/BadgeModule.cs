/*
 * Displays one badge. Start caches the CanvasGroup before registering with BadgeManager, because
 * the manager immediately calls SetManagerData, which writes alpha, sprite and text. A RAID_TODAY
 * badge also shows a countdown below its text.
 */
using Jalriren.Core;
using Jalriren.Util;
using Jalriren.VO;
using System;
using System.Linq;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
  public class BadgeModule : MonoBehaviour
  {
    [SerializeField]
    private Image _badgeImage;
    [SerializeField]
    private Text _badgeText;

    private CanvasGroup _canvasGroup;
    public BadgeManager.BadgeType _badgeType;
    private BadgeData _badgeData;

    private void Start()
    {
      _canvasGroup = GetComponent<CanvasGroup>();
      BadgeManager.Instance.SetBadgeModule(this);

      if (_badgeType == BadgeManager.BadgeType.RAID_TODAY)
      {
        // Computes the time left from Utils.GetNextDayMin every frame, and DistinctUntilChanged
        // rewrites the text only when that value changes. Hours include whole days, so 1500
        // minutes shows "25:00" with the text replaced by "6/6".
        this.UpdateAsObservable()
          .Select(_ => TimeSpan.FromMinutes(Utils.GetNextDayMin()))
          .DistinctUntilChanged()
          .Subscribe(t =>
          {
            if (t.Days >= 1)
            {
              _badgeData.text = "6/6";
            }

            _badgeText.text = _badgeData.text + "\n" + Utils.ZeroPadding(t.Days * 24 + t.Hours, 2) + ":" + Utils.ZeroPadding(t.Minutes, 2);
          });
      }
    }

    public void SetManagerData(BadgeData data)
    {
      _badgeData = data;

      _canvasGroup.alpha = data.alpha;
      _badgeImage.sprite = data.icon;

      // A nonzero num takes priority over text, and with neither set the label is cleared.
      if (data.num != 0)
      {
        _badgeText.text = data.num.ToString();
      }
      else if (data.text != null)
      {
        _badgeText.text = data.text;
      }
      else
      {
        _badgeText.text = string.Empty;
      }
    }
  }
}
