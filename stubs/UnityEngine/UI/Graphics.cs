// Stand-in of UnityEngine.UI's graphics (Graphic, MaskableGraphic, Text, Image, RawImage) and
// effects: plain state that a screen can be read back from, no drawing.
using System;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public virtual Material defaultMaterial { get { return null; } }
        public RectTransform rectTransform { get { return (RectTransform)transform; } }
        public virtual void SetAllDirty() { }
    }

    public abstract class MaskableGraphic : Graphic { }

    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }

    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = "";
        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
        public int fontSize { get; set; } = 14;
        public TextAnchor alignment { get; set; }
        /// <summary>
        /// Estimated from length and fontSize here, so 3 characters at 14 give 42; Unity's Text
        /// measures the font.
        /// </summary>
        public float preferredWidth { get { return m_Text.Length * fontSize; } }
        public float preferredHeight { get { return fontSize * m_Text.Split('\n').Length; } }
        public float flexibleHeight { get { return -1; } }

        public TextGenerationSettings GetGenerationSettings(Vector2 extents)
        {
            return new TextGenerationSettings { generationExtents = extents, fontSize = fontSize };
        }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        [SerializeField] Sprite m_Sprite;
        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
        public Type type { get; set; }
        public float fillAmount { get; set; } = 1f;
        /// <summary>
        /// Empty here; Unity's Image sizes its rect to the sprite.
        /// </summary>
        public void SetNativeSize() { }
    }

    public class RawImage : MaskableGraphic
    {
        [SerializeField] Texture m_Texture;
        public Texture texture { get { return m_Texture; } set { m_Texture = value; } }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Mask : UIBehaviour { }

    public class Shadow : UIBehaviour
    {
        public Color effectColor { get; set; } = Color.black;
    }

    public class Outline : Shadow { }
}
