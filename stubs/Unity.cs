// Stand-in for the Unity engine (UnityEngine, AddressableAssets, Networking, TMPro), without child objects.
using System.Buffers.Binary;
using System.Globalization;
using System.Reflection;
using N = System.Numerics;

namespace UnityEngine
{
	public enum HideFlags { HideAndDontSave = 61 }
	public class ScriptableObject : Object;
	public class MonoBehaviour : Component;
	public class MeshRenderer : Component { public Material material; }
	public class Rigidbody : Component { public Vector3 velocity { get; set; } }
	public class Texture : Object { public int width, height; }
	public record struct Rect(float x, float y, float width, float height);
	public record struct Vector2(float x, float y);
	public record struct Ray(Vector3 origin, Vector3 direction);
	public struct Color;
	public static class Time { public static float fixedDeltaTime = 0.02f; }
	public static class Random { public static float value => System.Random.Shared.NextSingle(); }
	/// <summary>
	/// Every operation here is already finished with progress 1, whereas in Unity it completes over
	/// later frames.
	/// </summary>
	public class AsyncOperation { public bool isDone = true; public float progress = 1; }
	public class AssetBundleCreateRequest : AsyncOperation { public AssetBundle assetBundle; }
	public class AssetBundleRequest : AsyncOperation { public Object asset; }

	public class Object
	{
		public string name;
		public HideFlags hideFlags;
		/// <summary>
		/// Only a null reference counts as false here, while Unity also gives false for an object
		/// that has been destroyed.
		/// </summary>
		public static implicit operator bool(Object o) => o is not null;
		/// <summary>
		/// Empty body: in Unity this keeps the object alive across scene loads.
		/// </summary>
		public static void DontDestroyOnLoad(Object target) { }

		// Clones a GameObject, its components and their lists.
		public static T Instantiate<T>(T original, Transform parent = null) where T : Object
		{
			var clone = (GameObject)original.MemberwiseClone();
			clone.components = clone.components.Select(c => (Component)c.MemberwiseClone()).ToList();
			foreach (var c in clone.components)
			{
				c.gameObject = clone;
				foreach (var f in c.GetType().GetFields().Where(f => f.FieldType.IsGenericType)) f.SetValue(c, Activator.CreateInstance(f.FieldType, f.GetValue(c)));
			}
			(clone.transform = clone.GetComponent<Transform>()).parent = parent;
			clone.name += "(Clone)";
			return (T)(Object)clone;
		}
	}

	public class GameObject : Object
	{
		public List<Component> components = new();
		public Transform transform;
		public bool activeSelf = true;
		public GameObject() => transform = AddComponent<Transform>();
		public GameObject(string name) : this() => this.name = name;
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
		/// <summary>
		/// Only the object itself is searched, while Unity also searches its children.
		/// </summary>
		public T GetComponentInChildren<T>() => GetComponent<T>();
		public void SetActive(bool value) => activeSelf = value;

		public Component AddComponent(Type type)
		{
			components.Add((Component)Activator.CreateInstance(type));
			components[^1].gameObject = this;
			return components[^1];
		}

		public void SendMessage(string methodName)
		{
			foreach (var c in components.ToList())
				c.GetType().GetMethod(methodName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance, Type.EmptyTypes)?.Invoke(c, null);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject;
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Transform parent;
		public Vector3 forward => rotation * Vector3.forward;
	}

	public class Material : Object
	{
		public Texture mainTexture;
		public Material() { }
		public Material(Material source) => (name, mainTexture) = (source.name, source.mainTexture);
	}

	public class Texture2D : Texture
	{
		public Texture2D(int width, int height) => (this.width, this.height) = (width, height);

		public bool LoadImage(byte[] data)
		{
			// Nothing is decoded: this checks for the PNG signature and reads width and height
			// from the header, while Unity decodes PNG or JPG pixel data.
			if (data.Length < 24 || !data.AsSpan(1, 3).SequenceEqual("PNG"u8)) return false;
			(width, height) = (BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20)));
			return true;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture;
		/// <summary>
		/// The rect and pivot are ignored here, while Unity uses them to cut out and place the
		/// sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new() { texture = texture };
	}

	public struct Vector3(N.Vector3 v)
	{
		public N.Vector3 v = v;
		public Vector3(float x, float y, float z) : this(new N.Vector3(x, y, z)) { }
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 forward => new(0, 0, 1);
		public static Vector3 operator *(float d, Vector3 a) => new(d * a.v);
		public override string ToString() => FormattableString.Invariant($"({v.X:F2}, {v.Y:F2}, {v.Z:F2})");
	}

	public struct Quaternion(N.Quaternion q)
	{
		public N.Quaternion q = q;
		public static Quaternion identity => new(N.Quaternion.Identity);
		public static Quaternion AngleAxis(float angle, Vector3 axis) => new(N.Quaternion.CreateFromAxisAngle(N.Vector3.Normalize(axis.v), angle * MathF.PI / 180));
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, new(1, 0, 0)) * AngleAxis(z, Vector3.forward);
		public static Quaternion LookRotation(Vector3 forward) => Euler(-MathF.Asin(N.Vector3.Normalize(forward.v).Y) * 180 / MathF.PI, MathF.Atan2(forward.v.X, forward.v.Z) * 180 / MathF.PI, 0);
		public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
		public static Vector3 operator *(Quaternion a, Vector3 v) => new(N.Vector3.Transform(v.v, a.q));
	}

	public static class Debug
	{
		public static void Log(object message) => Console.WriteLine(message);
		public static void LogError(object message) => Console.WriteLine($"[Error] {message}");
	}

	// Text: "Name: Type" makes an asset, indented "+ Type" adds a component, indented "field: value" sets a field.
	public class AssetBundle : Object
	{
		readonly Dictionary<string, Object> assets = new();
		public AssetBundleRequest LoadAssetAsync<T>(string name) => new() { asset = assets[name] };

		public static AssetBundleCreateRequest LoadFromFileAsync(string path)
		{
			var (bundle, fields) = (new AssetBundle(), new List<(object target, string field, string value)>());
			Object target = null;
			foreach (var line in File.ReadAllLines(path).Where(l => l.Trim() != ""))
			{
				var parts = line.Trim().Split(':', 2);
				if (line.Trim()[0] == '+') target = ((GameObject)bundle.assets.Values.Last()).AddComponent(FindType(line.Trim()[1..].Trim()));
				else if (char.IsWhiteSpace(line[0])) fields.Add((target, parts[0], parts[1].Trim()));
				else (target = bundle.assets[parts[0]] = (Object)Activator.CreateInstance(FindType(parts[1].Trim()))).name = parts[0];
			}
			foreach (var (o, name, value) in fields) o.GetType().GetField(name).SetValue(o, bundle.Parse(value, o.GetType().GetField(name).FieldType));
			return new() { assetBundle = bundle };
		}

		object Parse(string value, Type type)
		{
			if (!type.IsArray) return type.IsSubclassOf(typeof(Object)) ? assets[value] : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			var items = value.Split(',').Select(v => Parse(v.Trim(), type.GetElementType())).ToArray();
			var array = Array.CreateInstance(type.GetElementType(), items.Length);
			items.CopyTo(array, 0);
			return array;
		}

		static Type FindType(string name) => typeof(AssetBundle).Assembly.GetTypes().First(t => t.Name == name);
	}
}

namespace UnityEngine.AddressableAssets
{
	public static class Addressables
	{
		public static Dictionary<string, object> catalog;
		public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key) => new((T)catalog[(string)key]);
	}

	public class AssetReferenceGameObject(string guid)
	{
		public AsyncOperationHandle<GameObject> LoadAssetAsync() => Addressables.LoadAssetAsync<GameObject>(guid);
	}

	public struct AsyncOperationHandle<T>(T result)
	{
		public T Result = result;
		public T WaitForCompletion() => Result;
		public void Release() { }
	}
}

namespace UnityEngine.Networking { public static class NetworkServer { public static bool active = true; } }
namespace TMPro { public class TMP_InputField { public enum LineType { SingleLine } } }
