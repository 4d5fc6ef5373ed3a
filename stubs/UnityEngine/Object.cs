// Stand-in for the Unity engine (UnityEngine.Object): destroyed-object semantics, Instantiate (hierarchy clone with serialized fields), Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Gives Object Unity's rule that a destroyed object equals null and converts to false. A
	/// GameObject or component is cloned by rebuilding its whole hierarchy with new components and
	/// copying their serialized fields, so references inside the clone point at the copies. Destroy
	/// only schedules the object with Engine.
	/// </summary>
	public class Object
	{
		static int nextInstanceId = 1;

		string objectName = "";
		int instanceId = nextInstanceId++;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public override string ToString()
		{
			return name + " (" + GetType().FullName + ")";
		}

		public override bool Equals(object other)
		{
			return this == (other as Object);
		}

		public override int GetHashCode()
		{
			return instanceId;
		}

		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		// ---- Destroy: takes effect at the end of the frame (Engine.Step) ----

		public static void Destroy(Object obj)
		{
			Engine.ScheduleDestroy(obj, 0f);
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return CloneObject(original, null, false, Vector3.zero, Quaternion.identity);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return CloneObject(original, null, true, position, rotation);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Instantiate((Object)original);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Instantiate((Object)original, position, rotation);
		}

		static Object CloneObject(Object original, Transform parent, bool placed, Vector3 position, Quaternion rotation)
		{
			if (IsNull(original))
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				// Any other object gets a shallow MemberwiseClone, so its reference-type fields
				// stay shared with the original, unlike Unity, which copies an asset's serialized
				// data.
				Object copy = (Object)original.MemberwiseClone();
				copy.instanceId = nextInstanceId++;
				copy.destroyed = false;
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject sourceRoot = go != null ? go : comp.gameObject;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			List<GameObject> made = new List<GameObject>();
			GameObject cloneRoot = CloneHierarchy(sourceRoot, null, map, made);
			cloneRoot.name = sourceRoot.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopySerializedFields(pair.Key, pair.Value, map);
				}
			}
			Transform t = cloneRoot.transform;
			if (parent != null)
			{
				t.SetParent(parent, false);
			}
			if (placed)
			{
				t.position = position;
				t.rotation = rotation;
			}
			Engine.Introduce(made);
			if (go != null)
			{
				return cloneRoot;
			}
			return map[comp];
		}

		static GameObject CloneHierarchy(GameObject source, Transform parent, Dictionary<Object, Object> map, List<GameObject> made)
		{
			GameObject clone = new GameObject(source.name, true);
			made.Add(clone);
			clone.SetActiveSilently(source.activeSelf);
			clone.layer = source.layer;
			clone.tag = source.tag;
			map[source] = clone;
			Transform st = source.transform;
			Transform ct = clone.transform;
			map[st] = ct;
			ct.CopyLocalFrom(st);
			if (parent != null)
			{
				ct.AttachTo(parent);
			}
			foreach (Component c in source.ComponentList())
			{
				if (c is Transform)
				{
					continue;
				}
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				clone.Attach(nc);
				map[c] = nc;
			}
			for (int i = 0; i < st.childCount; i++)
			{
				CloneHierarchy(st.GetChild(i).gameObject, ct, map, made);
			}
			return clone;
		}

		// Unity's serialization rule: public fields, or non-public with [SerializeField], not static,
		// not readonly, not [NonSerialized]; of serializable kinds. Behaviour.enabled is copied too.
		static void CopySerializedFields(Object source, Object target, Dictionary<Object, Object> map)
		{
			if (source is Behaviour)
			{
				((Behaviour)target).SetEnabledSilently(((Behaviour)source).enabled);
			}
			foreach (FieldInfo f in SerializedFields(source.GetType()))
			{
				object value = f.GetValue(source);
				object copy;
				if (TryCopyValue(f.FieldType, value, map, out copy))
				{
					f.SetValue(target, copy);
				}
			}
		}

		static Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

		internal static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> list;
			if (fieldCache.TryGetValue(type, out list))
			{
				return list;
			}
			list = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false))
					{
						continue;
					}
					if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
					{
						continue;
					}
					if (!IsSerializableType(f.FieldType))
					{
						continue;
					}
					list.Add(f);
				}
			}
			fieldCache[type] = list;
			return list;
		}

		static bool IsSerializableType(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
			{
				return true;
			}
			if (t.IsArray)
			{
				return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType());
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				return IsSerializableType(t.GetGenericArguments()[0]);
			}
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType)
			{
				return false;
			}
			if (t.IsValueType)
			{
				return t.Namespace == "UnityEngine" || t.Namespace == "UnityEngine.UI" || t.IsDefined(typeof(SerializableAttribute), false);
			}
			return t.IsClass && t.IsDefined(typeof(SerializableAttribute), false) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
		}

		static bool TryCopyValue(Type type, object value, Dictionary<Object, Object> map, out object copy)
		{
			copy = value;
			if (value == null)
			{
				// A null field stays null here, whereas Unity's serializer gives a null array or
				// [Serializable] class field an empty array or a new instance in the clone.
				return true;
			}
			if (value is Object)
			{
				Object mapped;
				if (map.TryGetValue((Object)value, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || type.IsValueType)
			{
				return true;
			}
			if (type.IsArray)
			{
				Array source = (Array)value;
				Type et = type.GetElementType();
				Array target = Array.CreateInstance(et, source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					object item;
					TryCopyValue(et, source.GetValue(i), map, out item);
					target.SetValue(item, i);
				}
				copy = target;
				return true;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				Type et = type.GetGenericArguments()[0];
				IList source = (IList)value;
				IList target = (IList)Activator.CreateInstance(type);
				foreach (object element in source)
				{
					object item;
					TryCopyValue(et, element, map, out item);
					target.Add(item);
				}
				copy = target;
				return true;
			}
			// a [Serializable] class: copied by value, field by field
			object instance = Activator.CreateInstance(value.GetType(), true);
			foreach (FieldInfo f in SerializedFields(value.GetType()))
			{
				object item;
				if (TryCopyValue(f.FieldType, f.GetValue(value), map, out item))
				{
					f.SetValue(instance, item);
				}
			}
			copy = instance;
			return true;
		}
	}

	// ---- attributes used by the scripts ----

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public class HeaderAttribute : Attribute
	{
		public readonly string header;

		public HeaderAttribute(string header)
		{
			this.header = header;
		}
	}

	[AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
	public sealed class ContextMenu : Attribute
	{
		public readonly string menuItem;

		public ContextMenu(string itemName)
		{
			menuItem = itemName;
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}
}
