/*
 * Rebuilds the star images under this RectTransform for a rarity value. Existing children are
 * destroyed first. Rarity below 5 then places that many small stars at preset offsets scaled to
 * the panel width. Rarity of 5 or more places one large star from index 5 of the shared texture
 * array.
 */
using Jalriren.Core;
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class RarityStars : MonoBehaviour
    {
        const float BASE_RADIUS = 128;

        /// <summary>
        /// Compares the panel width with the 128-unit layout the offsets were written for, e.g. a
        /// 64-wide panel gives 0.5 and halves each offset.
        /// </summary>
        float radiusRatio { get { return (transform as RectTransform).sizeDelta.x / BASE_RADIUS; } }

        public void InstantiateRarityStars(int rarity)
        {
            // Destroy is deferred to the end of the frame, so the old stars are still children
            // while the new ones are added.
            foreach (Transform t in gameObject.transform)
            {
                Destroy(t.gameObject);
            }

            if (rarity < 5)
            {
                // Stars grow in scale from 0.7 to 1.0 as i rises, and the extra -2 on each y moves
                // all four down two units. Rarity 0 or below creates none.
                for (int i = 0; i < rarity; i++)
                {
                    switch (i)
                    {
                        case 0:
                            InstantiateRarityStar(SceneLoader.Instance.uiAssets.rarityStars[0], 0.7f, new Vector2(-52, -15 - 2) * radiusRatio);
                            break;
                        case 1:
                            InstantiateRarityStar(SceneLoader.Instance.uiAssets.rarityStars[0], 0.8f, new Vector2(-45, -29 - 2) * radiusRatio);
                            break;
                        case 2:
                            InstantiateRarityStar(SceneLoader.Instance.uiAssets.rarityStars[0], 0.9f, new Vector2(-30, -41 - 2) * radiusRatio);
                            break;
                        case 3:
                            InstantiateRarityStar(SceneLoader.Instance.uiAssets.rarityStars[0], 1.0f, new Vector2(-10, -48 - 2) * radiusRatio);
                            break;
                        // Never reached, since rarity below 5 keeps i at 3 or less.
                        default:
                            break;
                    }
                }
            }
            else
            {
                // This offset is not multiplied by radiusRatio, so the large star keeps the same
                // position at any panel size.
                InstantiateRarityStar(SceneLoader.Instance.uiAssets.rarityStars[5], 1.0f, new Vector2(-35, -35));
            }
        }

        private void InstantiateRarityStar(Texture2D texture, float scale, Vector2 anchoredPos)
        {
            GameObject go = new GameObject();
            RectTransform rect = go.AddComponent<RectTransform>();
            rect.SetParent(transform, false);
            // The size comes from the texture's pixel dimensions, and the scale set next then
            // shrinks it or keeps it.
            rect.sizeDelta = new Vector2(texture.width, texture.height);
            rect.localScale = new Vector3(scale, scale);
            rect.anchoredPosition = anchoredPos;
            RawImage image = go.AddComponent<RawImage>();
            image.texture = texture;
        }
    }
}
