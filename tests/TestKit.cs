using System;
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

	/// <summary>Presses at from, moves to to over the given frames, and lifts.</summary>
	protected static void Drag(Vector2 from, Vector2 to, int frames = 10)
	{
		EngineHost.SetTouches(Finger(from, TouchPhase.Began));
		EngineHost.Frame();
		for (int i = 1; i <= frames; i++)
		{
			EngineHost.SetTouches(Finger(Vector2.Lerp(from, to, i / (float)frames), TouchPhase.Moved));
			EngineHost.Frame();
		}
		EngineHost.SetTouches(Finger(to, TouchPhase.Ended));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
	}

	/// <summary>A press and release at one point, one frame each.</summary>
	protected static void Tap(Vector2 position)
	{
		EngineHost.SetTouches(Finger(position, TouchPhase.Began));
		EngineHost.Frame();
		EngineHost.SetTouches(Finger(position, TouchPhase.Ended));
		EngineHost.Frame();
		EngineHost.SetTouches();
		EngineHost.Frame();
	}
}
