// Stand-in for the Unity engine: what Object.Instantiate does (copy a hierarchy, remap references into the copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Cloning
	{
		private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		internal static T Instantiate<T>(T original, Transform parent, bool hasParent, bool usePose, Vector3 position, Quaternion rotation) where T : Object
		{
			if (original is null || original._destroyed)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject source = original as GameObject;
			if (source is null && original is Component component)
			{
				source = component._gameObject;
			}
			if (source is null)
			{
				return (T)CloneObject(original);
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject copy = CopyHierarchy(source, map);
			copy.name = source.name + "(Clone)";
			Transform ct = copy._transform;
			if (hasParent && parent is not null && !parent._destroyed)
			{
				ct.SetParentRaw(parent);
			}
			if (usePose)
			{
				ct.position = position;
				ct.rotation = rotation;
			}
			else if (!hasParent)
			{
				ct.localPosition = source._transform.position;
				ct.localRotation = source._transform.rotation;
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Value is Component c && !(c is Transform))
				{
					RemapFields(c, map);
				}
			}
			Lifecycle.RefreshSubtree(copy);
			return (T)map[original];
		}

		private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			Transform st = source._transform;
			GameObject copy = new GameObject(source.name, st.GetType());
			copy._activeSelf = source._activeSelf;
			copy.layer = source.layer;
			copy.hideFlags = source.hideFlags;
			Transform ct = copy._transform;
			ct.CopyLocalFrom(st);
			CopyFields(st, ct);
			map[source] = copy;
			map[st] = ct;
			for (int i = 1; i < source._components.Count; i++)
			{
				Component sc = source._components[i];
				Component cc = (Component)Activator.CreateInstance(sc.GetType(), true);
				copy.Attach(cc);
				cc.OnAttached();
				CopyFields(sc, cc);
				if (sc is Behaviour sb)
				{
					((Behaviour)cc)._enabled = sb._enabled;
				}
				map[sc] = cc;
			}
			foreach (Transform child in st._children)
			{
				GameObject childCopy = CopyHierarchy(child._gameObject, map);
				childCopy._transform.SetParentRaw(ct);
			}
			return copy;
		}

		/// <summary>
		/// Used for originals that are not GameObjects or components: fields are copied as they
		/// are, so arrays, lists and serializable class instances stay shared with the original,
		/// whereas Unity gives the clone its own copies.
		/// </summary>
		private static Object CloneObject(Object original)
		{
			Object copy = (Object)Activator.CreateInstance(original.GetType(), true);
			CopyFields(original, copy);
			copy.name = original.name + "(Clone)";
			return copy;
		}

		// The engine's own bases hold engine state, which a copy must not share.
		private static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
				|| t == typeof(ScriptableObject) || t == typeof(Transform);
		}

		private static void CopyFields(Object source, Object copy)
		{
			for (Type t = source.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					if (IsCopied(f))
					{
						// Copies null as null; Unity's serializer instead gives a null list, array
						// or serializable class field an empty or new instance in the clone.
						f.SetValue(copy, f.GetValue(source));
					}
				}
			}
		}

		// A copy is rebuilt from what the engine serializes: the game's fields that are not
		// serialized keep the new instance's initial values. The engine's own state is all copied.
		private static bool IsCopied(FieldInfo f)
		{
			if (f.DeclaringType.Assembly == typeof(Object).Assembly)
			{
				return true;
			}
			if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), true)))
			{
				return false;
			}
			// Multidimensional arrays pass this check and stay shared with the original, because
			// only one-dimensional arrays are cloned in Remap; Unity does not serialize them, so
			// its clone keeps the field's initial value.
			Type t = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				t = t.GetGenericArguments()[0];
			}
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || t.Assembly == typeof(Object).Assembly || IsSerializableClass(t);
		}

		// Instances of the game's serializable classes are values to the engine: each copy gets its own.
		private static bool IsSerializableClass(Type t)
		{
			return t.IsClass && t.Assembly != typeof(Object).Assembly && t.Assembly != typeof(object).Assembly
				&& !typeof(Object).IsAssignableFrom(t) && t.IsDefined(typeof(SerializableAttribute), false);
		}

		// References into the copied hierarchy point at the copies; arrays and lists get their own instance.
		private static void RemapFields(Object copy, Dictionary<Object, Object> map)
		{
			for (Type t = copy.GetType(); t != null && !IsEngineBase(t); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(AnyInstance))
				{
					object value = f.GetValue(copy);
					if (value == null)
					{
						continue;
					}
					object remapped = Remap(value, map);
					if (!ReferenceEquals(remapped, value))
					{
						f.SetValue(copy, remapped);
					}
				}
			}
		}

		private static object Remap(object value, Dictionary<Object, Object> map)
		{
			if (value is Object o)
			{
				return map.TryGetValue(o, out Object mapped) ? mapped : value;
			}
			if (value is Array array && array.Rank == 1)
			{
				Array newArray = (Array)array.Clone();
				for (int i = 0; i < newArray.Length; i++)
				{
					if (newArray.GetValue(i) is object element)
					{
						newArray.SetValue(Remap(element, map), i);
					}
				}
				return newArray;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList newList = (IList)Activator.CreateInstance(type, value);
				for (int i = 0; i < newList.Count; i++)
				{
					if (newList[i] is object element)
					{
						newList[i] = Remap(element, map);
					}
				}
				return newList;
			}
			if (IsSerializableClass(type))
			{
				object copy = Activator.CreateInstance(type, true);
				for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
				{
					foreach (FieldInfo f in t.GetFields(AnyInstance))
					{
						if (IsCopied(f))
						{
							object fieldValue = f.GetValue(value);
							f.SetValue(copy, fieldValue == null ? null : Remap(fieldValue, map));
						}
					}
				}
				return copy;
			}
			return value;
		}
	}
}
