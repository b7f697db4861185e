// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that the plug-in
// calls, doing their part plainly so that the plug-in's own code runs unchanged.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61
	}

	public enum PrimitiveType
	{
		Sphere,
		Capsule,
		Cylinder,
		Cube,
		Plane,
		Quad
	}

	public class Object
	{
		private static readonly MethodInfo MemberwiseCloneMethod =
			typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

		public string name;
		public HideFlags hideFlags;
		private bool destroyed;

		/// <summary>
		/// False for null and for destroyed objects, as in the engine.
		/// </summary>
		public static implicit operator bool(Object obj)
		{
			return !ReferenceEquals(obj, null) && !obj.destroyed;
		}

		/// <summary>
		/// Unity destroys the object only after the current frame's update and then detaches it,
		/// while this marks it destroyed at once and leaves it in its parent's child and component
		/// lists.
		/// </summary>
		public static void Destroy(Object obj)
		{
			if (obj is GameObject gameObject)
			{
				foreach (Transform child in gameObject.transform.children.ToArray())
					Destroy(child.gameObject);
				gameObject.components.ForEach(Destroy);
			}

			if (!ReferenceEquals(obj, null))
				obj.destroyed = true;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return Instantiate(original, null);
		}

		/// <summary>
		/// Copies as the engine does: the fields of the object (and, for a GameObject, of its
		/// components and children) are copied; plain values held in them are copied too, while
		/// references to engine objects outside the copy stay shared.
		/// </summary>
		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			List<Object> originals = new List<Object>();
			Collect(original, originals);

			Dictionary<object, object> copies = new Dictionary<object, object>();
			foreach (Object source in originals)
				copies[source] = MemberwiseCloneMethod.Invoke(source, null);
			foreach (Object source in originals)
				CopyFields(copies[source], copies);

			T copy = (T)copies[original];
			copy.name = original.name + "(Clone)";
			if (copy is GameObject gameObject)
				gameObject.transform.parent = parent;

			return copy;
		}

		private static void Collect(Object obj, List<Object> found)
		{
			found.Add(obj);
			if (obj is GameObject gameObject)
			{
				found.AddRange(gameObject.components);
				foreach (Transform child in gameObject.transform.children)
					Collect(child.gameObject, found);
			}
		}

		private static void CopyFields(object copy, Dictionary<object, object> copies)
		{
			for (Type type = copy.GetType(); type != null; type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					field.SetValue(copy, CopyValue(field.GetValue(copy), copies));
			}
		}

		private static object CopyValue(object value, Dictionary<object, object> copies)
		{
			if (value == null || value.GetType().IsValueType || value is string || value is Delegate)
				return value;

			if (copies.TryGetValue(value, out object copy))
				return copy;

			if (value is IList list)
			{
				IList newList = value is Array array ? (IList)array.Clone() : (IList)Activator.CreateInstance(value.GetType(), value);
				copies[value] = newList;
				for (int i = 0; i < newList.Count; i++)
					newList[i] = CopyValue(newList[i], copies);
				return newList;
			}

			// Engine objects outside the copy and library types are shared; plain values are copied.
			if (value is Object || value.GetType().Namespace?.StartsWith("System") == true)
				return value;

			copy = MemberwiseCloneMethod.Invoke(value, null);
			copies[value] = copy;
			CopyFields(copy, copies);
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		private bool active = true;

		public GameObject(string name)
		{
			this.name = name;
			AddComponent<Transform>();
		}

		public Transform transform => (Transform)components[0];

		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive(bool value)
		{
			active = value;
		}

		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject primitive = new GameObject(type.ToString());
			primitive.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
			primitive.AddComponent<MeshRenderer>();
			primitive.AddComponent<Collider>();
			return primitive;
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		/// <summary>
		/// Depth first, this object before its children; inactive objects only when asked.
		/// </summary>
		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			if (!includeInactive && !activeInHierarchy)
				return null;

			Component found = components.FirstOrDefault(type.IsInstanceOfType);
			for (int i = 0; found == null && i < transform.childCount; i++)
				found = transform.GetChild(i).gameObject.GetComponentInChildren(type, includeInactive);

			return found;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		/// <summary>
		/// As in the engine, the new component's Awake runs at once.
		/// </summary>
		public Component AddComponent(Type componentType)
		{
			Component component = (Component)Activator.CreateInstance(componentType);
			component.gameObject = this;
			components.Add(component);
			// Awake is invoked here even on an inactive object, whereas Unity waits until the
			// object becomes active; OnEnable and Start are never called here.
			componentType.GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(component, null);
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }

		public Transform transform => gameObject.transform;
	}

	public class Transform : Component
	{
		private Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Transform parent
		{
			get => parentTransform;
			set
			{
				parentTransform?.children.Remove(this);
				parentTransform = value;
				value?.children.Add(this);
			}
		}

		public int childCount => children.Count;

		public Transform GetChild(int index)
		{
			return children[index];
		}
	}

	public class MonoBehaviour : Component
	{
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject, new()
		{
			return new T();
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine(message);
		}

		public static void LogError(object message)
		{
			Console.Error.WriteLine(message);
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public class Sprite : Object
	{
	}

	public class Mesh : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class MeshRenderer : Component
	{
	}

	public class Collider : Component
	{
	}
}

namespace UnityEngine.Audio
{
	public class AudioMixerGroup : Object
	{
	}
}

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		private readonly GameObject[] rootObjects;

		internal Scene(string name, GameObject[] rootObjects)
		{
			this.name = name;
			this.rootObjects = rootObjects;
		}

		public string name { get; }

		public GameObject[] GetRootGameObjects()
		{
			return rootObjects.ToArray();
		}
	}

	public static class SceneManager
	{
		public static event Action<Scene, LoadSceneMode> sceneLoaded;

		/// <summary>
		/// The engine reads a scene's root objects from the scene file; here the game's part hands
		/// them in.
		/// </summary>
		public static void LoadScene(string sceneName, LoadSceneMode mode, params GameObject[] rootObjects)
		{
			// Handlers run before LoadScene returns, whereas Unity finishes the load in a later
			// frame and raises sceneLoaded then.
			sceneLoaded?.Invoke(new Scene(sceneName, rootObjects), mode);
		}
	}
}
