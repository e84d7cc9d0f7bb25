/*
 * Spawns an accessory prefab under a serialized parent and gives that parent a random sideways
 * push through its Rigidbody2D. Dispose destroys every child under the same parent.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Scenes.Shared
{
    public class Accessory : MonoBehaviour
    {
        [SerializeField] private Transform _accessoryObjectParent;

        private GameObject _accessoryGO;
        /// <summary>
        /// 外から画像を持ってくる
        /// </summary>
        /// <param name="prefab">アクセサリーのプレハブ</param>
        public void SetAccessoryImage(GameObject prefab)
        {
            _accessoryGO = Instantiate(prefab);

            // Passing false keeps the prefab's local position, rotation and scale relative to the
            // parent instead of its world pose.
            _accessoryGO.transform.SetParent(_accessoryObjectParent, false);

            //Rigidbody2Dに力を加える.
            _accessoryObjectParent.GetComponent<Rigidbody2D>().AddForce(new Vector2(Random.Range(-150f, 150f), 0));
        }

        public void Dispose()
        {
            foreach (Transform tran in _accessoryObjectParent)
            {
                Destroy(tran.gameObject);
            }
        }
    }
}
