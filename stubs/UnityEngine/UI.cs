// Stand-in for Unity UI (UnityEngine.UI, UnityEngine.EventSystems.UIBehaviour) and the empty UnityEngine.SceneManagement namespace: component state only, no layout or drawing.
using System;

namespace UnityEngine.EventSystems
{
	/// <summary>
	/// Imitates the Unity UI components as plain serialized state: properties read and write their
	/// fields, and nothing is laid out or drawn. Only Image.SetNativeSize acts, sizing the
	/// RectTransform from the sprite.
	/// </summary>
	public class UIBehaviour : MonoBehaviour
	{
	}
}

namespace UnityEngine.SceneManagement
{
	// the scripts only import this namespace
	public struct Scene
	{
	}
}

namespace UnityEngine.UI
{
	public class Graphic : UnityEngine.EventSystems.UIBehaviour
	{
		[SerializeField] Color m_Color = Color.white;

		public virtual Color color { get { return m_Color; } set { m_Color = value; } }
		public RectTransform rectTransform { get { return (RectTransform)transform; } }

		public virtual void SetNativeSize()
		{
		}
	}

	public class MaskableGraphic : Graphic
	{
	}

	public class Text : MaskableGraphic
	{
		[SerializeField] string m_Text = "";

		public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
	}

	public class Image : MaskableGraphic
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] float m_FillAmount = 1f;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

		// the sprite's width, or 0 without a sprite (as Unity's layout does)
		public virtual float preferredWidth { get { return m_Sprite == null ? 0f : m_Sprite.rect.width; } }

		public override void SetNativeSize()
		{
			if (m_Sprite != null)
			{
				rectTransform.sizeDelta = new Vector2(m_Sprite.rect.width, m_Sprite.rect.height);
			}
		}
	}

	[Serializable]
	public struct ColorBlock
	{
		[SerializeField] Color m_NormalColor;
		[SerializeField] Color m_HighlightedColor;
		[SerializeField] Color m_PressedColor;
		[SerializeField] Color m_DisabledColor;
		[SerializeField] float m_ColorMultiplier;
		[SerializeField] float m_FadeDuration;

		public Color normalColor { get { return m_NormalColor; } set { m_NormalColor = value; } }
		public Color disabledColor { get { return m_DisabledColor; } set { m_DisabledColor = value; } }

		public static ColorBlock defaultColorBlock
		{
			get
			{
				ColorBlock c = new ColorBlock();
				c.m_NormalColor = new Color32(255, 255, 255, 255);
				c.m_HighlightedColor = new Color32(245, 245, 245, 255);
				c.m_PressedColor = new Color32(200, 200, 200, 255);
				c.m_DisabledColor = new Color32(200, 200, 200, 128);
				c.m_ColorMultiplier = 1f;
				c.m_FadeDuration = 0.1f;
				return c;
			}
		}
	}

	public class Selectable : UnityEngine.EventSystems.UIBehaviour
	{
		[SerializeField] bool m_Interactable = true;
		[SerializeField] ColorBlock m_Colors = ColorBlock.defaultColorBlock;

		public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
		public ColorBlock colors { get { return m_Colors; } set { m_Colors = value; } }
	}

	public class Button : Selectable
	{
	}

	public abstract class BaseMeshEffect : UnityEngine.EventSystems.UIBehaviour
	{
	}

	public class Shadow : BaseMeshEffect
	{
		[SerializeField] Color m_EffectColor = new Color(0f, 0f, 0f, 0.5f);

		public Color effectColor { get { return m_EffectColor; } set { m_EffectColor = value; } }
	}

	public class Outline : Shadow
	{
	}
}
