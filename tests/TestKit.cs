using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using UnityEngine;
using Xunit;

// The engine's state is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Base of every test: a fresh engine and fresh game statics, as a new process would have, with
/// the save folder in a new temporary directory. Helpers drive touches through the stand-in's host.
/// </summary>
public abstract class GameTest : IDisposable
{
	protected readonly string dataPath;

	protected GameTest()
	{
		EngineHost.Reset();
		EngineHost.LogWriter = null;
		ResetGameStatics();
		dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dataPath);
		EngineHost.SetPersistentDataPath(dataPath);
	}

	public virtual void Dispose()
	{
		EngineHost.Reset();
		if (Directory.Exists(dataPath))
		{
			Directory.Delete(dataPath, true);
		}
	}

	/// <summary>
	/// Clears every static field of the game's non-generic types and runs their static
	/// initializers again, as a new process would. (TypeInitializer.Invoke does not run an
	/// initializer a second time, so each is called from a small dynamic method.)
	/// </summary>
	static void ResetGameStatics()
	{
		foreach (Type type in typeof(Game).Assembly.GetTypes().Where(t => !t.ContainsGenericParameters))
		{
			foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (!field.IsLiteral && !field.IsInitOnly)
				{
					field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
				}
			}
			if (type.TypeInitializer != null)
			{
				var rerun = new DynamicMethod("rerun", null, Type.EmptyTypes, type.Module, true);
				ILGenerator il = rerun.GetILGenerator();
				il.Emit(OpCodes.Call, type.TypeInitializer);
				il.Emit(OpCodes.Ret);
				rerun.Invoke(null, null);
			}
		}
	}

	/// <summary>A live GameObject with one component of T.</summary>
	protected static T Make<T>(string name = null) where T : Component
	{
		return new GameObject(name ?? typeof(T).Name).AddComponent<T>();
	}

	protected static Touch Finger(Vector2 position, TouchPhase phase, int id = 0)
	{
		return new Touch { fingerId = id, position = position, phase = phase };
	}

	/// <summary>Puts a finger down at a point for one frame; it stays down until lifted.</summary>
	protected static void Press(Vector2 at)
	{
		EngineHost.SetTouches(Finger(at, TouchPhase.Began));
		EngineHost.Frame();
	}

	/// <summary>Lifts the finger at a point, then runs a frame with none down.</summary>
	protected static void Lift(Vector2 at)
	{
		EngineHost.SetTouches(Finger(at, TouchPhase.Ended));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
	}

	/// <summary>Presses at from, moves to to over the given frames, and lifts.</summary>
	protected static void Drag(Vector2 from, Vector2 to, int frames = 10)
	{
		Press(from);
		for (int i = 1; i <= frames; i++)
		{
			EngineHost.SetTouches(Finger(Vector2.Lerp(from, to, i / (float)frames), TouchPhase.Moved));
			EngineHost.Frame();
		}
		Lift(to);
	}

	/// <summary>A press and release at one point, one frame each.</summary>
	protected static void Tap(Vector2 position)
	{
		Press(position);
		Lift(position);
	}

	// ---- scene objects and assets ----

	/// <summary>A new inactive root: what it holds wakes when it is activated, as on a scene load.</summary>
	protected internal static GameObject Inactive(string name)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		return go;
	}

	/// <summary>A component of T on a new inactive root.</summary>
	protected internal static T Inactive<T>(string name = null) where T : Component
	{
		return Inactive(name ?? typeof(T).Name).AddComponent<T>();
	}

	/// <summary>Wakes the scene, then a game root that holds the room (it needs the room when it wakes).</summary>
	protected internal static void Wake(GameObject scene, Room room, Camera camera, SceneGUI sceneGui)
	{
		scene.SetActive(true);
		Game game = Inactive<Game>("Game");
		game.currentRoom = room;
		game.mainCamera = camera;
		game.sceneGui = sceneGui;
		game.gameObject.SetActive(true);
	}

	protected internal static GameObject Child(Transform parent, string name, Vector3 localPosition = default)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.localPosition = localPosition;
		return go;
	}

	protected internal static GameObject Child(GameObject parent, string name, Vector3 localPosition = default)
	{
		return Child(parent.transform, name, localPosition);
	}

	/// <summary>A new object under parent, on the parent's layer, at a world position (the parent's when none is given).</summary>
	protected static GameObject ChildAt(Transform parent, string name, Vector3? position = null)
	{
		GameObject go = new GameObject(name);
		go.transform.SetParent(parent, false);
		go.transform.position = position ?? go.transform.position;
		if (parent != null)
		{
			go.layer = parent.gameObject.layer;
		}
		return go;
	}

	/// <summary>A drawn object under parent (see ChildAt): an empty mesh and a plain material.</summary>
	protected static Renderer Drawn(Transform parent, string name)
	{
		GameObject go = ChildAt(parent, name);
		go.AddComponent<MeshFilter>().sharedMesh = new Mesh();
		MeshRenderer renderer = go.AddComponent<MeshRenderer>();
		renderer.sharedMaterial = new Material((Shader)null);
		return renderer;
	}

	/// <summary>A straight curve through two keys, flat outside them.</summary>
	protected static AnimationCurve Line(float t0, float v0, float t1, float v1)
	{
		float slope = (v1 - v0) / (t1 - t0);
		return new AnimationCurve(new Keyframe(t0, v0, slope, slope), new Keyframe(t1, v1, slope, slope));
	}

	/// <summary>A straight curve from from at 0 to to at duration.</summary>
	protected static AnimationCurve Linear(float duration = 1f, float from = 0f, float to = 1f)
	{
		return Line(0f, from, duration, to);
	}

	protected static AnimationCurve Constant(float value)
	{
		return new AnimationCurve(new Keyframe(0f, value), new Keyframe(1f, value));
	}

	/// <summary>A sound asset of the given SABase type with one clip.</summary>
	protected static SABase Sound(Type type, float length = 1f, string name = "")
	{
		SABase sound = (SABase)ScriptableObject.CreateInstance(type);
		sound.Clips = new[] { new AudioClip { name = name, length = length } };
		return sound;
	}

	protected static T Sound<T>(float length = 1f, string name = "") where T : SABase
	{
		return (T)Sound(typeof(T), length, name);
	}

	/// <summary>A clip of the given length, added to the animation under its name.</summary>
	protected internal static AnimationClip Clip(Animation animation, string name, float length = 1)
	{
		AnimationClip clip = new AnimationClip { name = name, length = length };
		animation.AddClip(clip, name);
		return clip;
	}

	protected static LabMix Mix(params LabFluidComponentType[] items)
	{
		LabMix mix = new LabMix();
		foreach (LabFluidComponentType item in items)
		{
			mix.Add(item);
		}
		return mix;
	}

	protected static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.01f)
	{
		Assert.True(Vector3.Distance(expected, actual) < tolerance, "expected " + expected + ", was " + actual);
	}

	// ---- serialized fields: what a scene or asset holds for the fields nobody set ----

	/// <summary>What Fill gives beyond the deserializer's own defaults.</summary>
	protected internal enum Authoring
	{
		/// <summary>Nothing: curves stay empty, materials and assets null.</summary>
		None,
		/// <summary>Linear 0→1 curves over 1 s, plain materials, sounds with one 1 s clip named after the field.</summary>
		Content,
		/// <summary>Content, and arrays hold one element, pivots a drawn part below them, engine objects a new one.</summary>
		Dressed,
	}

	/// <summary>
	/// Gives the game's serialized fields left null (or destroyed) what deserializing a scene would:
	/// empty strings, arrays and lists, gradients, new instances of serializable classes, plus what
	/// authoring adds; nested game data and assets are filled in turn. With an owner, references too:
	/// engine parts on new objects under the owner (see ChildAt; renderers drawn), meshes and other
	/// assets. References to the game's own behaviours are wired by the tests. seen carries the
	/// objects already filled from one call to the next.
	/// </summary>
	protected internal static T Fill<T>(T target, Transform owner = null, Authoring authoring = Authoring.Content, HashSet<object> seen = null)
	{
		FillFields(target, owner, authoring, seen ?? new HashSet<object>(ReferenceEqualityComparer.Instance), 0);
		return target;
	}

	/// <summary>A new asset of T with its serialized fields filled.</summary>
	protected static T Asset<T>(Authoring authoring = Authoring.Content) where T : ScriptableObject
	{
		return Fill(ScriptableObject.CreateInstance<T>(), authoring: authoring);
	}

	static void FillFields(object target, Transform owner, Authoring authoring, HashSet<object> seen, int depth)
	{
		if (target == null || !seen.Add(target) || depth > 6)
		{
			return;
		}
		for (Type t = target.GetType(); t != null && t.Assembly == typeof(Game).Assembly && t != typeof(SubComponent) && t != typeof(MasterBehaviour); t = t.BaseType)
		{
			foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
			{
				if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null))
				{
					continue;
				}
				object value = f.GetValue(target);
				if (value == null || (value is UnityEngine.Object o && o == null))
				{
					value = NewValue(f.FieldType, f.Name, owner, authoring);
				}
				if (value == null)
				{
					continue;
				}
				Type elementType = value.GetType().GetElementType();
				if (IsGameData(value.GetType()) || value is ScriptableObject)
				{
					FillFields(value, owner, authoring, seen, depth + 1);
				}
				else if (value is Array array && (IsGameData(elementType) || typeof(ScriptableObject).IsAssignableFrom(elementType)))
				{
					for (int i = 0; i < array.Length; i++)
					{
						object element = array.GetValue(i) ?? NewValue(elementType, f.Name, owner, authoring);
						FillFields(element, owner, authoring, seen, depth + 1);
						array.SetValue(element, i);
					}
				}
				f.SetValue(target, value);
			}
		}
	}

	static bool IsGameData(Type type)
	{
		return type.Assembly == typeof(Game).Assembly && !typeof(UnityEngine.Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false) && !type.IsEnum && !type.IsArray;
	}

	static object NewValue(Type type, string name, Transform owner, Authoring authoring)
	{
		bool dressed = authoring == Authoring.Dressed;
		if (type == typeof(string))
		{
			return "";
		}
		if (type == typeof(AnimationCurve))
		{
			return authoring == Authoring.None ? new AnimationCurve() : Linear();
		}
		if (type == typeof(Gradient))
		{
			return new Gradient();
		}
		if (type.IsArray)
		{
			// Dressed, one element of each fillable kind; arrays of the game's behaviours are wired by the tests.
			object element = dressed && !type.GetElementType().IsValueType ? NewValue(type.GetElementType(), name, owner, authoring) : null;
			Array array = Array.CreateInstance(type.GetElementType(), element == null ? 0 : 1);
			if (element != null)
			{
				array.SetValue(element, 0);
			}
			return array;
		}
		if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
		{
			return Activator.CreateInstance(type);
		}
		if (owner != null && (type == typeof(GameObject) || type == typeof(Transform)))
		{
			GameObject child = ChildAt(owner, name);
			if (dressed)
			{
				// Scene pivots mostly hold their graphics.
				child.AddComponent<MeshRenderer>();
				ChildAt(child.transform, name + "End").AddComponent<MeshRenderer>().transform.localPosition = Vector3.down;
			}
			return type == typeof(GameObject) ? child : child.transform;
		}
		if (owner != null && type == typeof(Collider))
		{
			return ChildAt(owner, name).AddComponent<BoxCollider>();
		}
		if (owner != null && type.IsAssignableFrom(typeof(MeshRenderer)))
		{
			return Drawn(owner, name);
		}
		if (owner != null && typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Transform).Assembly && !type.IsAbstract)
		{
			return ChildAt(owner, name).AddComponent(type);
		}
		if (authoring != Authoring.None && typeof(SABase).IsAssignableFrom(type) && !type.IsAbstract)
		{
			return Sound(type, 1f, name);
		}
		if (owner != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
		{
			return ScriptableObject.CreateInstance(type);
		}
		if (authoring != Authoring.None && type == typeof(Material))
		{
			return new Material((Shader)null);
		}
		if (owner != null && type == typeof(Mesh))
		{
			return new Mesh();
		}
		if (dressed && type == typeof(AudioClip))
		{
			return new AudioClip { name = name, length = 1 };
		}
		if (dressed && typeof(UnityEngine.Object).IsAssignableFrom(type) && type.Assembly == typeof(Transform).Assembly && type.GetConstructor(Type.EmptyTypes) != null)
		{
			return Activator.CreateInstance(type);
		}
		if (IsGameData(type) && type.IsClass && type.GetConstructor(Type.EmptyTypes) != null)
		{
			return Activator.CreateInstance(type);
		}
		return null;
	}
}
