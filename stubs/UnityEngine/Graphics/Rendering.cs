// Stand-in for UnityEngine renderers, meshes, materials, shaders, textures and Gizmos: they keep their state (bounds are real) and draw nothing.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
}

namespace UnityEngine
{
	public class Renderer : Component
	{
		public bool enabled = true;
		public bool receiveShadows = true;
		public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;
		Material sharedMat;

		public Material sharedMaterial { get { return sharedMat; } set { sharedMat = value; } }

		public Material material
		{
			get
			{
				if (sharedMat != null && sharedMat.owner != this)
				{
					sharedMat = new Material(sharedMat) { owner = this };
				}
				return sharedMat;
			}
			set { sharedMat = value; }
		}

		/// <summary>
		/// Returns at most one material: the instanced one from material, or an empty array when
		/// there is none. Unity returns an instanced copy for each of the renderer's material
		/// slots.
		/// </summary>
		public Material[] materials { get { Material m = material; return m == null ? new Material[0] : new[] { m }; } }

		public Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				Bounds local = f != null && f.sharedMesh != null ? f.sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
				Vector3 c = local.center, e = local.extents;
				Bounds b = new Bounds(transform.TransformPoint(c), Vector3.zero);
				for (int i = 0; i < 8; i++)
				{
					b.Encapsulate(transform.TransformPoint(c + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z)));
				}
				return b;
			}
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class LineRenderer : Renderer
	{
		public float widthMultiplier = 1f;
		Vector3[] points = new Vector3[0];

		public int positionCount
		{
			get { return points.Length; }
			set { Vector3[] p = new Vector3[Mathf.Max(0, value)]; Array.Copy(points, p, Mathf.Min(p.Length, points.Length)); points = p; }
		}

		public void SetPosition(int index, Vector3 position)
		{
			Vector3[] p = (Vector3[])points.Clone();
			p[index] = position;
			points = p;
		}

		public void SetPositions(Vector3[] positions)
		{
			Vector3[] p = (Vector3[])points.Clone();
			Array.Copy(positions, p, Mathf.Min(p.Length, positions.Length));
			points = p;
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> known = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name gives a shader, made and cached on first request. Unity returns null when no
		/// shader of that name is found.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!known.TryGetValue(name, out s))
			{
				known[name] = s = new Shader { name = name };
			}
			return s;
		}
	}

	public class Material : Object
	{
		internal Renderer owner;
		public Shader shader;
		public int renderQueue = 2000;
		readonly Dictionary<string, object> props = new Dictionary<string, object>();

		public Material(Shader shader) { this.shader = shader; color = Color.white; }

		public Material(Material source)
		{
			shader = source.shader;
			renderQueue = source.renderQueue;
			props = new Dictionary<string, object>(source.props);
			name = source.name.EndsWith(" (Instance)") ? source.name : source.name + " (Instance)";
		}

		T Get<T>(string key, T fallback) { object v; return props.TryGetValue(key, out v) ? (T)v : fallback; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return Get<Texture>("_MainTex", null); } set { props["_MainTex"] = value; } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetColor(string name, Color value) { props[name] = value; }
		public Color GetColor(string name) { return Get(name, Color.white); }
		public void SetInt(string name, int value) { props[name] = (float)value; }
		public int GetInt(string name) { return (int)Get(name, 0f); }
		public void SetTextureOffset(string name, Vector2 value) { props[name + "_ST.offset"] = value; }
		public Vector2 GetTextureOffset(string name) { return Get(name + "_ST.offset", Vector2.zero); }
		public void SetTextureScale(string name, Vector2 value) { props[name + "_ST.scale"] = value; }
		public Vector2 GetTextureScale(string name) { return Get(name + "_ST.scale", Vector2.one); }
	}

	public enum TextureFormat { RGB24, ARGB32 }

	public class Texture : Object
	{
		protected int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture(int width, int height, int depth) { w = width; h = height; }
	}

	public class Texture2D : Texture
	{
		TextureFormat format;
		Color[] pixels;

		/// <summary>
		/// The mipChain argument is ignored and only one level of pixels is kept. Unity allocates
		/// mip levels when it is true.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
		{
			w = width;
			h = height;
			format = textureFormat;
			pixels = new Color[width * height];
		}

		public Color GetPixel(int x, int y) { return pixels[Mathf.Clamp(y, 0, h - 1) * w + Mathf.Clamp(x, 0, w - 1)]; }

		public void SetPixel(int x, int y, Color color)
		{
			if (x >= 0 && y >= 0 && x < w && y < h)
			{
				pixels[y * w + x] = color;
			}
		}

		// Nothing is ever drawn, so the screen or the active render texture reads back as opaque black.
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, Color.black);
				}
			}
		}

		/// <summary>
		/// Does nothing, unlike Unity, where Apply uploads changed pixels to the GPU. Here SetPixel
		/// writes straight into the array that GetPixel and EncodeToPNG read.
		/// </summary>
		public void Apply() { }

		public byte[] EncodeToPNG()
		{
			bool alpha = format != TextureFormat.RGB24;
			int stride = w * (alpha ? 4 : 3) + 1;
			byte[] raw = new byte[stride * h];
			for (int y = 0; y < h; y++)
			{
				int o = stride * y + 1;
				for (int x = 0; x < w; x++)
				{
					Color32 c = pixels[(h - 1 - y) * w + x];
					raw[o++] = c.r;
					raw[o++] = c.g;
					raw[o++] = c.b;
					if (alpha)
					{
						raw[o++] = c.a;
					}
				}
			}
			MemoryStream z = new MemoryStream();
			using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true))
			{
				zs.Write(raw, 0, raw.Length);
			}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			byte[] ihdr = new byte[13];
			Big(ihdr, 0, (uint)w);
			Big(ihdr, 4, (uint)h);
			ihdr[8] = 8;
			ihdr[9] = (byte)(alpha ? 6 : 2);
			Chunk(png, "IHDR", ihdr);
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		static void Big(byte[] b, int at, uint v)
		{
			b[at] = (byte)(v >> 24);
			b[at + 1] = (byte)(v >> 16);
			b[at + 2] = (byte)(v >> 8);
			b[at + 3] = (byte)v;
		}

		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] b = new byte[data.Length + 12];
			Big(b, 0, (uint)data.Length);
			for (int i = 0; i < 4; i++)
			{
				b[4 + i] = (byte)type[i];
			}
			Array.Copy(data, 0, b, 8, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < b.Length - 4; i++)
			{
				crc ^= b[i];
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
				}
			}
			Big(b, b.Length - 4, ~crc);
			s.Write(b, 0, b.Length);
		}
	}

	public static class Gizmos
	{
		public static Color color { get; set; }
		public static void DrawSphere(Vector3 center, float radius) { }
		public static void DrawLine(Vector3 from, Vector3 to) { }
	}
}
