// Stand-in for the Unity engine's built-in components (Camera, Canvas, renderers, particles, 2D physics, Animator, Input): state only, no rendering or simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	// ---- cameras and canvases ----

	// Orthographic: the screen centre is the camera position, Screen.height pixels span 2 * orthographicSize world units.
	public class Camera : Behaviour
	{
		[SerializeField] float m_OrthographicSize = 5f;

		float PixelsPerUnit { get { return Screen.height / (2f * m_OrthographicSize); } }

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float ppu = PixelsPerUnit;
			return new Vector3(c.x + (position.x - Screen.width / 2f) / ppu, c.y + (position.y - Screen.height / 2f) / ppu, c.z + position.z);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 c = transform.position;
			float ppu = PixelsPerUnit;
			return new Vector3((position.x - c.x) * ppu + Screen.width / 2f, (position.y - c.y) * ppu + Screen.height / 2f, position.z - c.z);
		}

		// the first enabled camera tagged "MainCamera" on an active scene object
		public static Camera main
		{
			get
			{
				foreach (Camera cam in allCameras)
				{
					if (cam.gameObject.tag == "MainCamera")
					{
						return cam;
					}
				}
				return null;
			}
		}

		// enabled cameras on active scene objects, in creation order
		public static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (GameObject go in Engine.SceneObjects)
				{
					if (!go.activeInHierarchy)
					{
						continue;
					}
					foreach (Camera cam in go.GetComponents<Camera>())
					{
						if (cam.enabled)
						{
							list.Add(cam);
						}
					}
				}
				return list.ToArray();
			}
		}
	}

	public class Canvas : Behaviour
	{
		[SerializeField] Camera m_Camera;
		[SerializeField] float m_ScaleFactor = 1f;

		public Camera worldCamera { get { return m_Camera; } set { m_Camera = value; } }
		public float scaleFactor { get { return m_ScaleFactor; } set { m_ScaleFactor = value; } }
		public Rect pixelRect { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }
	}

	public class CanvasGroup : Behaviour
	{
		[SerializeField] float m_Alpha = 1f;

		public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
	}

	// ---- renderers ----

	public class Renderer : Component
	{
		[SerializeField] int m_SortingOrder;
		public int sortingOrder { get { return m_SortingOrder; } set { m_SortingOrder = value; } }
	}

	public class SpriteRenderer : Renderer
	{
		[SerializeField] Sprite m_Sprite;
		[SerializeField] Color m_Color = Color.white;

		public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
		public Color color { get { return m_Color; } set { m_Color = value; } }
	}

	public class ParticleSystemRenderer : Renderer
	{
	}

	// Plays from creation (play on awake); alive while playing and looping, or until duration + startLifetime have passed.
	public class ParticleSystem : Component
	{
		[SerializeField] bool m_Loop = true;
		[SerializeField] float m_Duration = 5f;
		[SerializeField] float m_StartLifetime = 5f;
		[SerializeField] bool m_EnableEmission = true;
		[SerializeField] bool m_PlayOnAwake = true;
		bool playing;
		double playStart;

		public ParticleSystem()
		{
			playing = m_PlayOnAwake;
			playStart = Time.timeAsDouble;
		}

		public bool loop { get { return m_Loop; } set { m_Loop = value; } }
		public bool enableEmission { get { return m_EnableEmission; } set { m_EnableEmission = value; } }

		public bool IsAlive(bool withChildren)
		{
			if (!gameObject.activeInHierarchy)
			{
				return false;
			}
			if (playing && m_Loop)
			{
				return true;
			}
			// a system that does not loop lives for its duration and its particles' lifetime
			return Time.timeAsDouble < playStart + m_Duration + m_StartLifetime;
		}
	}

	// ---- 2D physics (state only; Raycast tests points against BoxCollider2D boxes) ----

	public class Rigidbody2D : Component
	{
		[SerializeField] bool m_IsKinematic;
		[SerializeField] float m_Mass = 1f;
		Vector2 currentVelocity;
		bool sleeping;

		public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

		public void AddForce(Vector2 force)
		{
			if (!m_IsKinematic)
			{
				sleeping = false;
				currentVelocity += force / Mathf.Max(m_Mass, 0.0001f) * Time.fixedDeltaTime;
			}
		}

		public void Sleep()
		{
			sleeping = true;
			currentVelocity = Vector2.zero;
		}

		public void WakeUp()
		{
			sleeping = false;
		}
	}

	public class Collider2D : Behaviour
	{
		[SerializeField] Vector2 m_Offset;

		public Vector2 offset { get { return m_Offset; } set { m_Offset = value; } }
		public Rigidbody2D attachedRigidbody { get { return GetComponentInParent<Rigidbody2D>(); } }

		internal virtual bool OverlapPoint(Vector2 point)
		{
			return false;
		}
	}

	public class BoxCollider2D : Collider2D
	{
		[SerializeField] Vector2 m_Size = new Vector2(1f, 1f);

		// world box: transform position + offset (scaled), size * lossyScale; rotation ignored
		internal override bool OverlapPoint(Vector2 point)
		{
			Vector3 centre = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
			Vector3 scale = transform.lossyScale;
			float halfW = Mathf.Abs(m_Size.x * scale.x) / 2f;
			float halfH = Mathf.Abs(m_Size.y * scale.y) / 2f;
			return point.x >= centre.x - halfW && point.x <= centre.x + halfW && point.y >= centre.y - halfH && point.y <= centre.y + halfH;
		}
	}

	public class Collision2D
	{
		public Collider2D collider;
		public GameObject gameObject { get { return collider == null ? null : collider.gameObject; } }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public struct RaycastHit2D
	{
		Collider2D hitCollider;
		Vector2 hitPoint;

		internal RaycastHit2D(Collider2D collider, Vector2 point)
		{
			hitCollider = collider;
			hitPoint = point;
		}

		public Collider2D collider { get { return hitCollider; } }
		public Rigidbody2D rigidbody { get { return hitCollider == null ? null : hitCollider.attachedRigidbody; } }
	}

	public static class Physics2D
	{
		// point picking: the first active, enabled BoxCollider2D (creation order) on a layer in the mask that contains origin
		public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance, int layerMask)
		{
			foreach (GameObject go in Engine.SceneObjects)
			{
				if (!go.activeInHierarchy || (layerMask & (1 << go.layer)) == 0)
				{
					continue;
				}
				foreach (Collider2D c in go.GetComponents<Collider2D>())
				{
					if (c.enabled && c.OverlapPoint(origin))
					{
						return new RaycastHit2D(c, origin);
					}
				}
			}
			return new RaycastHit2D();
		}
	}

	public struct LayerMask
	{
		// the project's layers: Unity's built-in ones, 8 = the animals (tap targets), 9 = Dialog
		static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI", null, null, "Animals", "Dialog" };

		public static int NameToLayer(string layerName)
		{
			return Array.IndexOf(names, layerName);
		}
	}

	// ---- animation and sound ----

	// Keeps its parameters and the last state played; no animation runs.
	public class Animator : Behaviour
	{
		readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
		readonly Dictionary<string, float> floats = new Dictionary<string, float>();
		readonly HashSet<string> triggers = new HashSet<string>();
		public string currentState { get; private set; }

		public void SetTrigger(string name) { triggers.Add(name); }
		public void ResetTrigger(string name) { triggers.Remove(name); }
		public void SetBool(string name, bool value) { bools[name] = value; }
		public void SetFloat(string name, float value) { floats[name] = value; }

		public void Play(string stateName, int layer, float normalizedTime)
		{
			currentState = stateName;
		}
	}

	public class AudioListener : Behaviour
	{
		public static bool pause { get; set; }
	}

	public class AudioSource : Behaviour
	{
		public void PlayOneShot(AudioClip clip)
		{
			if (clip != null && !AudioListener.pause)
				Debug.Log("[Sound] " + clip.name);
		}
	}

	// ---- assets ----

	public class AudioClip : Object
	{
		public AudioClip()
		{
		}
	}

	public class Texture : Object
	{
		public virtual int width { get; set; }
		public virtual int height { get; set; }
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
		}
	}

	// A blank placeholder: a name, a rect and a pivot.
	public class Sprite : Object
	{
		public Sprite(string name)
		{
			this.name = name;
		}

		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Vector2 pivot { get; private set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			Sprite s = new Sprite(texture == null ? "" : texture.name);
			s.texture = texture;
			s.rect = rect;
			s.pivot = pivot;
			return s;
		}
	}

	// ---- input (set by the host for one frame) ----

	public enum TouchPhase
	{
		Began,
		Moved,
		Stationary,
		Ended,
		Canceled
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
		public int tapCount { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Return = 13,
		Escape = 27,
		Space = 32,
		Menu = 319,
		Mouse0 = 323
	}

	public static class Input
	{
		static Touch[] currentTouches = new Touch[0];
		static Vector3 mouse;
		static bool mouseDown;
		static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		// host: a touch (and a mouse button 0 press) at that screen point for the next frame
		public static void SetTouch(Vector2 screenPosition)
		{
			Touch t = new Touch();
			t.fingerId = 0;
			t.position = screenPosition;
			t.phase = TouchPhase.Began;
			t.tapCount = 1;
			currentTouches = new Touch[] { t };
			mouse = screenPosition;
			mouseDown = true;
		}

		// host: that key goes down for the next frame (KeyCode.Escape = the device back key)
		public static void SetKeyDown(KeyCode key)
		{
			keysDown.Add(key);
		}

		internal static void EndFrame()
		{
			currentTouches = new Touch[0];
			mouseDown = false;
			keysDown.Clear();
		}

		public static Touch[] touches { get { return (Touch[])currentTouches.Clone(); } }
		public static int touchCount { get { return currentTouches.Length; } }
		public static Vector3 mousePosition { get { return mouse; } }

		public static bool GetMouseButtonDown(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButton(int button) { return button == 0 && mouseDown; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }
	}
}
