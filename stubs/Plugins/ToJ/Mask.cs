// Stand-in of the Alpha Mask asset's Mask component (namespace ToJ): ApplyMaskToChildren hands
// the mask texture (the main texture of this object's renderer material) to the materials of the
// renderers under it, as "_AlphaTex", the texture their masked shader cuts them with.
using UnityEngine;

namespace ToJ
{
    public class Mask : MonoBehaviour
    {
        public void ApplyMaskToChildren()
        {
            var own = GetComponent<Renderer>();
            var maskTexture = own == null ? null : own.material.mainTexture;
            foreach (var renderer in GetComponentsInChildren<Renderer>(true))
            {
                if (renderer == own) continue;
                renderer.material.SetTexture("_AlphaTex", maskTexture);
            }
        }
    }
}
