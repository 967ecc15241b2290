// Stand-in for the Unity engine (UnityEngine.Material, Shader): properties are stored by id and read back; nothing is rendered.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Shader : Object
	{
		private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

		// Ids are handed out in order of first use and stay the same for the process.
		public static int PropertyToID(string name)
		{
			lock (_ids)
			{
				int id;
				if (!_ids.TryGetValue(name, out id))
				{
					id = _ids.Count + 1;
					_ids.Add(name, id);
				}
				return id;
			}
		}
	}

	public class ShaderVariantCollection : Object
	{
		/// <summary>
		/// Does nothing here, while Unity's WarmUp prewarms every shader variant in the collection.
		/// </summary>
		public void WarmUp()
		{
		}
	}

	public class Material : Object
	{
		private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
		private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
		private readonly Dictionary<int, Vector4> _vectors = new Dictionary<int, Vector4>();
		private readonly Dictionary<int, Texture> _textures = new Dictionary<int, Texture>();
		private readonly Dictionary<int, float[]> _floatArrays = new Dictionary<int, float[]>();
		private readonly HashSet<string> _keywords = new HashSet<string>();

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			renderQueue = source.renderQueue;
			_floats = new Dictionary<int, float>(source._floats);
			_colors = new Dictionary<int, Color>(source._colors);
			_vectors = new Dictionary<int, Vector4>(source._vectors);
			_textures = new Dictionary<int, Texture>(source._textures);
			_floatArrays = new Dictionary<int, float[]>(source._floatArrays);
			_keywords = new HashSet<string>(source._keywords);
		}

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		/// <summary>
		/// True only for a property that has been set on this material, whereas Unity answers from
		/// the properties the material's shader declares, set or not.
		/// </summary>
		public bool HasProperty(int nameID)
		{
			return _floats.ContainsKey(nameID) || _colors.ContainsKey(nameID) || _vectors.ContainsKey(nameID) || _textures.ContainsKey(nameID) || _floatArrays.ContainsKey(nameID);
		}

		public void SetFloat(string name, float value)
		{
			SetFloat(Shader.PropertyToID(name), value);
		}

		public void SetFloat(int nameID, float value)
		{
			_floats[nameID] = value;
		}

		public float GetFloat(string name)
		{
			return GetFloat(Shader.PropertyToID(name));
		}

		public float GetFloat(int nameID)
		{
			float value;
			return _floats.TryGetValue(nameID, out value) ? value : 0f;
		}

		public void SetInt(int nameID, int value)
		{
			SetFloat(nameID, value);
		}

		public int GetInt(int nameID)
		{
			return (int)GetFloat(nameID);
		}

		public void SetColor(string name, Color value)
		{
			SetColor(Shader.PropertyToID(name), value);
		}

		public void SetColor(int nameID, Color value)
		{
			_colors[nameID] = value;
		}

		public Color GetColor(string name)
		{
			return GetColor(Shader.PropertyToID(name));
		}

		public Color GetColor(int nameID)
		{
			Color value;
			return _colors.TryGetValue(nameID, out value) ? value : default(Color);
		}

		public void SetVector(string name, Vector4 value)
		{
			SetVector(Shader.PropertyToID(name), value);
		}

		public void SetVector(int nameID, Vector4 value)
		{
			_vectors[nameID] = value;
		}

		public void SetTexture(string name, Texture value)
		{
			SetTexture(Shader.PropertyToID(name), value);
		}

		public void SetTexture(int nameID, Texture value)
		{
			_textures[nameID] = value;
		}

		public Texture GetTexture(int nameID)
		{
			Texture value;
			return _textures.TryGetValue(nameID, out value) ? value : null;
		}

		public void SetFloatArray(string name, float[] values)
		{
			SetFloatArray(Shader.PropertyToID(name), values);
		}

		public void SetFloatArray(int nameID, float[] values)
		{
			_floatArrays[nameID] = (float[])values.Clone();
		}

		public void EnableKeyword(string keyword)
		{
			_keywords.Add(keyword);
		}

		public void DisableKeyword(string keyword)
		{
			_keywords.Remove(keyword);
		}

		/// <summary>
		/// Always reports success and activates nothing, while Unity returns false when the pass
		/// should not be rendered.
		/// </summary>
		public bool SetPass(int pass)
		{
			return true;
		}
	}

	// Renderers never get a property block here, so a block reads back as empty.
	public class MaterialPropertyBlock
	{
		public Color GetColor(string name)
		{
			return default(Color);
		}
	}
}
