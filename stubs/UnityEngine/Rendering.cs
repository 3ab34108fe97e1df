// Stand-in for the Unity engine (UnityEngine): rendering, audio, camera, physics and GUI; they hold values and draw or play nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat, Clamp }
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
	public enum EventType { MouseDown = 0, MouseUp = 1, MouseDrag = 3, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

	public class Shader : Object
	{
		/// <summary>
		/// Any name gives a new shader in this stub, unlike Unity, which returns null when no
		/// shader of that name exists.
		/// </summary>
		public static Shader Find(string name) { Shader s = new Shader(); s.name = name; return s; }
	}

	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public virtual int width { get { return m_Width; } set { m_Width = value; } }
		public virtual int height { get { return m_Height; } set { m_Height = value; } }
		public TextureWrapMode wrapMode { get; set; }
	}

	public class Texture2D : Texture
	{
		public TextureFormat format { get; private set; }
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; this.format = format; }

		// Takes the size from the PNG header (IHDR); anything else leaves an 8x8 texture and answers false.
		public bool LoadImage(byte[] data)
		{
			int w, h;
			// JPEG data, which Unity's LoadImage also decodes, fails in this stub and leaves an
			// 8x8 texture as well.
			if (!PngSize(data, out w, out h)) { m_Width = m_Height = 8; return false; }
			m_Width = w;
			m_Height = h;
			return true;
		}
		public void Apply() { }

		internal static bool PngSize(byte[] d, out int w, out int h)
		{
			w = h = 0;
			if (d == null || d.Length < 24 || d[0] != 0x89 || d[1] != 'P' || d[2] != 'N' || d[3] != 'G') return false;
			w = (d[16] << 24) | (d[17] << 16) | (d[18] << 8) | d[19];
			h = (d[20] << 24) | (d[21] << 16) | (d[22] << 8) | d[23];
			return true;
		}
	}

	public class TextAsset : Object
	{
		internal byte[] m_Bytes = new byte[0];
		public byte[] bytes { get { return m_Bytes; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(m_Bytes); } }
		public override string ToString() { return text; }
	}

	public class Material : Object
	{
		Dictionary<string, Texture> m_Textures = new Dictionary<string, Texture>();
		Dictionary<string, Color> m_Colors = new Dictionary<string, Color>();
		public Shader shader { get; set; }
		public Material(Shader shader) { this.shader = shader; name = ""; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			m_Textures = new Dictionary<string, Texture>(source.m_Textures);
			m_Colors = new Dictionary<string, Color>(source.m_Colors);
		}
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public void SetTexture(string name, Texture value) { m_Textures[name] = value; }
		public Texture GetTexture(string name) { Texture t; return m_Textures.TryGetValue(name, out t) ? t : null; }
		public void SetColor(string name, Color value) { m_Colors[name] = value; }
		internal override Object ShallowCopy() { return new Material(this); }
	}

	public class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public int[] triangles { get; set; } = new int[0];
		public Bounds bounds { get; set; }
		public void Clear()
		{
			vertices = new Vector3[0]; uv = new Vector2[0]; colors = new Color[0]; triangles = new int[0];
		}
		public void RecalculateBounds()
		{
			if (vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
			Bounds b = new Bounds(vertices[0], Vector3.zero);
			foreach (Vector3 v in vertices) b.Encapsulate(v);
			bounds = b;
		}

		// The local bounds carried through a transform, as an axis-aligned box in world space.
		internal static Bounds WorldBounds(Bounds local, Transform t)
		{
			Vector3 mn = local.min, mx = local.max;
			Bounds b = new Bounds(t.TransformPoint(mn), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(t.TransformPoint(new Vector3((i & 1) != 0 ? mx.x : mn.x, (i & 2) != 0 ? mx.y : mn.y, (i & 4) != 0 ? mx.z : mn.z)));
			return b;
		}
	}

	public class MeshFilter : Component
	{
		Mesh m_Mesh;
		public Mesh sharedMesh { get { return m_Mesh; } set { m_Mesh = value; } }
		public Mesh mesh { get { if (m_Mesh == null) m_Mesh = new Mesh(); return m_Mesh; } set { m_Mesh = value; } }
	}

	public class Renderer : Component
	{
		Material m_Material;
		bool m_OwnMaterial;
		public bool enabled { get; set; } = true;
		public bool castShadows { get; set; } = true;
		public bool receiveShadows { get; set; } = true;
		public Material sharedMaterial { get { return m_Material; } set { m_Material = value; m_OwnMaterial = false; } }
		// As in Unity, the first read of material makes this renderer its own copy.
		public Material material
		{
			get
			{
				if (m_Material != null && !m_OwnMaterial) { m_Material = new Material(m_Material); m_Material.name += " (Instance)"; m_OwnMaterial = true; }
				return m_Material;
			}
			set { m_Material = value; m_OwnMaterial = true; }
		}
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshRenderer : Renderer
	{
		// The MeshFilter's mesh bounds carried to world space by the transform.
		public override Bounds bounds
		{
			get
			{
				MeshFilter f = GetComponent<MeshFilter>();
				if (f == null || f.sharedMesh == null) return base.bounds;
				return Mesh.WorldBounds(f.sharedMesh.bounds, transform);
			}
		}
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public virtual Bounds bounds { get { return new Bounds(transform.position, Vector3.zero); } }
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public override Bounds bounds { get { return sharedMesh == null ? base.bounds : Mesh.WorldBounds(sharedMesh.bounds, transform); } }
	}

	public class BoxCollider : Collider
	{
		bool m_Sized;
		Vector3 m_Center, m_Size = Vector3.one;
		public Vector3 center { get { Fit(); return m_Center; } set { Fit(); m_Center = value; } }
		public Vector3 size { get { Fit(); return m_Size; } set { Fit(); m_Size = value; } }
		// Like Unity, it fits the mesh on its object the first time it is asked.
		void Fit()
		{
			if (m_Sized) return;
			m_Sized = true;
			MeshFilter f = GetComponent<MeshFilter>();
			if (f != null && f.sharedMesh != null) { m_Center = f.sharedMesh.bounds.center; m_Size = f.sharedMesh.bounds.size; }
		}
		public override Bounds bounds { get { return Mesh.WorldBounds(new Bounds(center, size), transform); } }
	}

	public struct RaycastHit
	{
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public static class Physics
	{
		// Nearest hit of the ray against the world bounds of each enabled collider on an active object.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			hitInfo = new RaycastHit();
			float best = float.PositiveInfinity;
			foreach (GameObject go in Engine.s_Objects)
			{
				if (!go.activeInHierarchy) continue;
				foreach (Component c in go.m_Components)
				{
					Collider col = c as Collider;
					float d;
					if (col == null || !col.enabled || c.m_Destroyed) continue;
					// The test is against the collider's axis-aligned world box, so a MeshCollider
					// or a rotated BoxCollider can report a hit where Unity, which tests the true
					// collider shape, would find none.
					if (col.bounds.IntersectRay(ray, out d) && d <= maxDistance && d < best)
					{
						best = d;
						hitInfo = new RaycastHit { collider = col, distance = d, point = ray.GetPoint(d) };
					}
				}
			}
			return hitInfo.collider != null;
		}
		public static bool Raycast(Ray ray, out RaycastHit hitInfo) { return Raycast(ray, out hitInfo, float.PositiveInfinity); }
	}

	// Orthographic only (the game's cameras are); the view looks along the transform's forward (+z).
	public class Camera : Behaviour
	{
		public bool orthographic { get; set; } = true;
		public float orthographicSize { get; set; } = 5f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
		public float aspect { get { return (float)Screen.width / Screen.height; } }

		// Screen pixels (origin bottom-left) to world: z is the distance in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 p)
		{
			float h = orthographicSize, w = h * aspect;
			Vector3 local = new Vector3((p.x / Screen.width * 2f - 1f) * w, (p.y / Screen.height * 2f - 1f) * h, p.z);
			return transform.position + transform.rotation * local;
		}
		public Ray ScreenPointToRay(Vector3 p)
		{
			return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, nearClipPlane)), transform.rotation * Vector3.forward);
		}
	}

	public static class GeometryUtility
	{
		// The six planes (left, right, bottom, top, near, far) of an orthographic camera, normals inward.
		public static Plane[] CalculateFrustumPlanes(Camera camera)
		{
			Quaternion r = camera.transform.rotation;
			Vector3 p = camera.transform.position, right = r * Vector3.right, up = r * Vector3.up, fwd = r * Vector3.forward;
			float h = camera.orthographicSize, w = h * camera.aspect;
			return new Plane[]
			{
				new Plane(right, p - right * w), new Plane(-right, p + right * w),
				new Plane(up, p - up * h), new Plane(-up, p + up * h),
				new Plane(fwd, p + fwd * camera.nearClipPlane), new Plane(-fwd, p + fwd * camera.farClipPlane)
			};
		}
	}

	public class AudioClip : Object { }

	public class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public bool loop { get; set; }
		// Plays nothing: a looping clip counts as playing until stopped, a single shot ends at once.
		bool m_Playing;
		public bool isPlaying { get { return m_Playing && loop && clip != null; } }
		public void Play() { m_Playing = true; }
		public void Stop() { m_Playing = false; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public TextAnchor alignment { get; set; }
	}

	public static class GUI
	{
		public static void Label(Rect position, string text) { }
		public static void Label(Rect position, string text, GUIStyle style) { }
	}

	public class Event
	{
		public EventType type { get; set; }
		public static Event current { get; internal set; }
	}
}
