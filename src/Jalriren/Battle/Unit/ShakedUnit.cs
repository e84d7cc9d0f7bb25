/*
 * Jitters the object's local position for a short burst after StartShake; otherwise it sets the
 * local position to zero every frame.
 */
using UnityEngine;

namespace Jalriren.Battle.Unit
{
  public class ShakedUnit : MonoBehaviour
  {
    const float SHAKE_START_TIME  = 0.2f;  // ゆれはじめるまで
    const float SHAKE_INVERVAL    = 0.04f; // 何秒間隔でゆらすか
    const int   SHAKE_START_COUNT = 5;    // 初手からゆらす回数
    const float SHAKE_RANGE      = 0.25f; // 揺れる幅

    float _shakedTime;   // 現在の経過時間
    int   _shakedCount;  // ゆらした回数

    public void StartShake()
    {
      _shakedTime = SHAKE_START_TIME;
      _shakedCount = SHAKE_START_COUNT;
    }

    void Update()
    {
      // 終了
      if(_shakedTime <= 0)
      {
        _shakedTime = 0;
        transform.localPosition = new Vector3(0, 0, 0);
        return;
      }

      // ゆらす
      if(_shakedCount * SHAKE_INVERVAL >= _shakedTime)
      {
        // A jitter fires once count × 0.04 reaches the time left, so the five jitters land near
        // 0.2, 0.16, 0.12, 0.08 and 0.04 s remaining.
        var x = UnityEngine.Random.Range(-SHAKE_RANGE, SHAKE_RANGE); // 揺れる幅
        var y = UnityEngine.Random.Range(-SHAKE_RANGE, SHAKE_RANGE);  // 揺れる幅
        transform.localPosition = new Vector3(x, y, 0);
        _shakedCount--;
      }

      _shakedTime -= Time.deltaTime;
    }
  }
}
