/*
 * Draws one lamp per matching slot: member_count lamps with the filled texture, then empty-texture
 * lamps up to matching_player_max. Lamps from earlier calls are destroyed first.
 */
using Jalriren.Core;
using Jalriren.VO;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class RequirePlayerLamps : MonoBehaviour
    {
        [SerializeField]
        private GameObject _playerLampPrefab;

        public void InstantiatePlayerLamps(MatchingVO matchingVO)
        {
            ClearPlayerLamp();
            int existCount = matchingVO.member_count;
            int emptyCount = 0;
            // Both loops share emptyCount, so the second loop continues from member_count. For
            // example, 2 members and a max of 4 give two filled lamps and then two empty ones. If
            // member_count reaches the max, no empty lamp is added.
            for (; emptyCount < existCount; emptyCount++)
            {
                Transform tran = Instantiate(_playerLampPrefab).transform;
                tran.SetParent(this.transform, false);
                tran.FindDeep("Image", false).GetComponent<RawImage>().texture = SceneLoader.Instance.uiAssets._lampExistIcon;
            }
            for (; emptyCount < matchingVO.matching_player_max; emptyCount++)
            {
                Transform tran = Instantiate(_playerLampPrefab).transform;
                tran.SetParent(this.transform, false);
                tran.FindDeep("Image", false).GetComponent<RawImage>().texture = SceneLoader.Instance.uiAssets._lampEmptyIcon;
            }
        }

        private void ClearPlayerLamp()
        {
            foreach (Transform tr in transform)
            {
                // Destruction is deferred to the end of the frame, so the old lamps linger as
                // children until then.
                Destroy(tr.gameObject);
            }
        }
    }
}
