// Stand-in for the Unity engine (UnityEngine.GameObject, Component, Transform, RectTransform): plain object model, no rendering.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		readonly List<Component> components = new List<Component>();
		Transform ownTransform;
		bool selfActive = true;
		internal bool isAsset;

		public int layer;
		/// <summary>
		/// Any string can be assigned to this field in this stub, while Unity throws when a tag is
		/// set that is not defined in its tag list.
		/// </summary>
		public string tag = "Untagged";

		public GameObject(string name) : this(name, false)
		{
			Engine.Register(this);
		}

		// made by Instantiate: registered, no messages until Engine.Introduce
		internal GameObject(string name, bool clone)
		{
			this.name = name;
			ownTransform = new RectTransform();
			Attach(ownTransform);
			if (clone)
			{
				Engine.Register(this);
			}
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return ownTransform; } }

		internal List<Component> ComponentList()
		{
			return components;
		}

		internal void Attach(Component c)
		{
			c.owner = this;
			components.Add(c);
		}

		internal void Detach(Component c)
		{
			components.RemoveAll(x => ReferenceEquals(x, c));
		}

		// ---- activation ----

		public bool activeSelf { get { return selfActive; } }

		public bool activeInHierarchy
		{
			get
			{
				if (!selfActive)
				{
					return false;
				}
				Transform p = ownTransform.parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (selfActive == value)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			selfActive = value;
			bool nowActive = activeInHierarchy;
			if (wasActive != nowActive)
			{
				Engine.ActivationChanged(this, nowActive);
			}
		}

		internal void SetActiveSilently(bool value)
		{
			selfActive = value;
		}

		// ---- components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			if (typeof(Transform).IsAssignableFrom(componentType))
			{
				return ownTransform;
			}
			foreach (object a in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				// Only the first type that RequireComponent names is added in this stub, while
				// Unity adds each of the up to three types the attribute can name.
				Type required = ((RequireComponent)a).m_Type0;
				if (required != null && GetComponent(required) == null)
				{
					AddComponent(required);
				}
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			Engine.ComponentAdded(c);
			return c;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && !c.destroyed)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> list = new List<T>();
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
				{
					list.Add((T)(object)c);
				}
			}
			return list.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			T[] all = GetComponentsInChildren<T>(includeInactive);
			return all.Length > 0 ? all[0] : default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> list = new List<T>();
			CollectInChildren(this, includeInactive, list);
			return list.ToArray();
		}

		static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> list)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			list.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transform.Children())
			{
				CollectInChildren(child.gameObject, includeInactive, list);
			}
		}

		public T GetComponentInParent<T>()
		{
			// This loop also climbs through inactive parents and returns their components, while
			// Unity's parameterless GetComponentInParent skips game objects that are not active in
			// the hierarchy.
			for (Transform t = ownTransform; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null)
				{
					return c;
				}
			}
			return default(T);
		}

		// ---- finding (active scene objects only, as in Unity) ----

		public static GameObject FindGameObjectWithTag(string tag)
		{
			// A tag that is not defined gives null in this stub, unlike Unity, which throws.
			foreach (GameObject go in Engine.SceneObjects)
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject owner;

		public GameObject gameObject { get { return owner; } }
		public Transform transform { get { return owner == null ? null : owner.transform; } }

		public override string name
		{
			get { return owner == null ? base.name : owner.name; }
			set
			{
				if (owner == null)
				{
					base.name = value;
				}
				else
				{
					owner.name = value;
				}
			}
		}

		public T GetComponent<T>() { return owner.GetComponent<T>(); }
		public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
		public T[] GetComponentsInChildren<T>() { return owner.GetComponentsInChildren<T>(); }
		public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }
	}

	// Every GameObject's transform is a RectTransform (see RectTransform below).
	public class Transform : Component, IEnumerable
	{
		Transform parentTransform;
		readonly List<Transform> children = new List<Transform>();
		Vector3 localPos = Vector3.zero;
		Quaternion localRot = Quaternion.identity;
		Vector3 localScl = Vector3.one;

		internal Transform()
		{
		}

		internal List<Transform> Children()
		{
			return new List<Transform>(children);
		}

		internal virtual void CopyLocalFrom(Transform other)
		{
			localPos = other.localPos;
			localRot = other.localRot;
			localScl = other.localScl;
		}

		// sets the parent without keeping the world position and without messages (used while cloning)
		internal void AttachTo(Transform p)
		{
			parentTransform = p;
			p.children.Add(this);
		}

		internal void DetachFromParent()
		{
			if (parentTransform != null)
			{
				parentTransform.children.RemoveAll(x => ReferenceEquals(x, this));
				parentTransform = null;
			}
		}

		// ---- hierarchy ----

		public Transform parent
		{
			get { return parentTransform; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform p)
		{
			SetParent(p, true);
		}

		public void SetParent(Transform p, bool worldPositionStays)
		{
			if (p == parentTransform)
			{
				return;
			}
			for (Transform t = p; t != null; t = t.parentTransform)
			{
				if (t == this)
				{
					Debug.LogError("Can't make a transform a child of itself or of its own child.");
					return;
				}
			}
			Vector3 worldPos = position;
			Quaternion worldRot = rotation;
			Vector3 worldScale = lossyScale;
			bool wasActive = gameObject.activeInHierarchy;
			DetachFromParent();
			if (p != null)
			{
				AttachTo(p);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				rotation = worldRot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScl = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
			}
			bool nowActive = gameObject.activeInHierarchy;
			if (wasActive != nowActive)
			{
				Engine.ActivationChanged(gameObject, nowActive);
			}
		}

		static float Div(float a, float b)
		{
			return b == 0f ? 0f : a / b;
		}

		public int childCount { get { return children.Count; } }

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetSiblingIndex(int index)
		{
			if (parentTransform != null)
			{
				parentTransform.children.RemoveAll(x => ReferenceEquals(x, this));
				parentTransform.children.Insert(Math.Max(0, Math.Min(index, parentTransform.children.Count)), this);
			}
		}

		public void SetAsFirstSibling()
		{
			SetSiblingIndex(0);
		}

		public IEnumerator GetEnumerator()
		{
			return Children().GetEnumerator();
		}

		// ---- local values ----

		public Vector3 localPosition
		{
			get { return localPos; }
			set { localPos = value; }
		}

		public Vector3 localScale
		{
			get { return localScl; }
			set { localScl = value; }
		}

		public Vector3 localEulerAngles
		{
			get { return localRot.eulerAngles; }
			set { localRot = Quaternion.Euler(value); }
		}

		// ---- world values ----

		public Vector3 position
		{
			get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
			set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
			set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
		}

		public Vector3 eulerAngles
		{
			get { return rotation.eulerAngles; }
			set { rotation = Quaternion.Euler(value); }
		}

		// rotation is ignored for the scale, as for Unity's lossyScale of unrotated or uniformly scaled objects
		public Vector3 lossyScale
		{
			get { return parentTransform == null ? localScl : Vector3.Scale(parentTransform.lossyScale, localScl); }
		}

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = localPos + localRot * Vector3.Scale(localScl, p);
			return parentTransform == null ? local : parentTransform.TransformPoint(local);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 inParent = parentTransform == null ? p : parentTransform.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(localRot) * (inParent - localPos);
			return new Vector3(Div(v.x, localScl.x), Div(v.y, localScl.y), Div(v.z, localScl.z));
		}
	}

	// UI transform. anchoredPosition is the local position's x and y (anchors and pivot at the centre).
	public class RectTransform : Transform
	{
		public Vector2 sizeDelta = new Vector2(100f, 100f);
		public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
		public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
		public Vector2 pivot = new Vector2(0.5f, 0.5f);

		internal RectTransform()
		{
		}

		internal override void CopyLocalFrom(Transform other)
		{
			base.CopyLocalFrom(other);
			RectTransform r = other as RectTransform;
			if (r != null)
			{
				sizeDelta = r.sizeDelta;
				anchorMin = r.anchorMin;
				anchorMax = r.anchorMax;
				pivot = r.pivot;
			}
		}

		public Vector2 anchoredPosition
		{
			get { return new Vector2(localPosition.x, localPosition.y); }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Vector3 anchoredPosition3D
		{
			get { return localPosition; }
			set { localPosition = value; }
		}
	}
}
