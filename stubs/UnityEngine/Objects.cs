// Stand-in for the Unity engine (UnityEngine): Object, GameObject, Component, Behaviour, MonoBehaviour, Transform, coroutines and attributes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		internal bool m_Destroyed;
		string m_Name = "";

		public virtual string name { get { return m_Name; } set { m_Name = value; } }

		static bool IsNull(Object o) { return (object)o == null || o.m_Destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object o) { return ReferenceEquals(this, o) || (o == null && m_Destroyed); }
		public override int GetHashCode() { return base.GetHashCode(); }
		public override string ToString() { return m_Name + " (" + GetType().FullName + ")"; }

		// Destruction is immediate: the object leaves the scene and compares equal to null at once.
		public static void Destroy(Object obj) { if (!IsNull(obj)) obj.OnDestroyObject(); }
		/// <summary>
		/// The delay t is ignored and the object is destroyed at once, unlike Unity, which destroys
		/// it only after t seconds.
		/// </summary>
		public static void Destroy(Object obj, float t) { Destroy(obj); }
		public static void DestroyImmediate(Object obj) { Destroy(obj); }
		internal virtual void OnDestroyObject() { m_Destroyed = true; }

		public static Object Instantiate(Object original) { return CloneObject(original); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			Object clone = CloneObject(original);
			Transform t = clone is GameObject ? ((GameObject)clone).transform : clone is Component ? ((Component)clone).transform : null;
			if (t != null) { t.position = position; t.rotation = rotation; }
			return clone;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)CloneObject(original); }

		static Object CloneObject(Object original)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			if (original is GameObject) return ((GameObject)original).Clone(null, true);
			if (original is Component)
			{
				Component c = (Component)original;
				GameObject go = c.gameObject.Clone(null, true);
				return go.m_Components[c.gameObject.m_Components.IndexOf(c)];
			}
			Object copy = original.ShallowCopy();
			copy.name = original.name + "(Clone)";
			return copy;
		}
		internal virtual Object ShallowCopy() { return (Object)MemberwiseClone(); }
	}

	public class GameObject : Object
	{
		internal List<Component> m_Components = new List<Component>();
		internal bool m_ActiveSelf = true;
		internal bool m_InScene;
		Transform m_Transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			m_InScene = inScene;
			if (inScene) Engine.s_Objects.Add(this);
		}

		public Transform transform { get { return m_Transform; } }
		public GameObject gameObject { get { return this; } }
		public bool activeSelf { get { return m_ActiveSelf; } }
		public bool activeInHierarchy { get { return m_ActiveSelf && !m_Destroyed && (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy); } }
		public bool isStatic { get; set; }

		public void SetActive(bool value)
		{
			m_ActiveSelf = value;
			if (value && activeInHierarchy) AwakeAll();
		}

		void AwakeAll()
		{
			foreach (Component c in m_Components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).DoAwake();
			foreach (Transform child in m_Transform.m_Children.ToArray()) if (child.gameObject.m_ActiveSelf) child.gameObject.AwakeAll();
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			Component c = (Component)Activator.CreateInstance(type, true);
			return Attach(c);
		}
		Component Attach(Component c)
		{
			c.m_GameObject = this;
			m_Components.Add(c);
			if (c is MonoBehaviour)
			{
				MonoBehaviour b = (MonoBehaviour)c;
				if (m_InScene) Engine.s_Behaviours.Add(b);
				if (m_InScene && activeInHierarchy) b.DoAwake();
			}
			return c;
		}

		public T GetComponent<T>() where T : class
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && c is T) return c as T;
			return null;
		}
		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public static GameObject Find(string name)
		{
			// Only an exact match of the whole name is found, so a path such as "Parent/Child"
			// gives null in this stub, unlike Unity, whose GameObject.Find walks the hierarchy
			// when the name contains '/'.
			foreach (GameObject go in Engine.s_Objects) if (go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		// OnDestroy messages go out while the objects are still alive, then all are marked destroyed.
		bool m_Destroying;
		internal override void OnDestroyObject()
		{
			if (m_Destroying) return;
			m_Destroying = true;
			foreach (Component c in m_Components.ToArray()) if (c is MonoBehaviour) ((MonoBehaviour)c).SendOnDestroy();
			foreach (Transform child in m_Transform.m_Children.ToArray()) child.gameObject.OnDestroyObject();
			if (m_Transform.m_Parent != null) m_Transform.m_Parent.m_Children.Remove(m_Transform);
			m_Destroyed = true;
			Engine.s_Objects.Remove(this);
			foreach (Component c in m_Components) { c.m_Destroyed = true; if (c is MonoBehaviour) Engine.StopCoroutines((MonoBehaviour)c, null); }
		}

		// Copies this object, its components (fields copied shallowly) and its children into the scene.
		internal GameObject Clone(Transform parent, bool rename)
		{
			GameObject go = new GameObject(rename ? name + "(Clone)" : name, true);
			go.m_ActiveSelf = m_ActiveSelf;
			go.isStatic = isStatic;
			go.m_Transform.m_Parent = parent;
			if (parent != null) parent.m_Children.Add(go.m_Transform);
			go.m_Transform.m_LocalPosition = m_Transform.m_LocalPosition;
			go.m_Transform.m_LocalRotation = m_Transform.m_LocalRotation;
			go.m_Transform.m_LocalScale = m_Transform.m_LocalScale;
			List<Component> copies = new List<Component>();
			for (int i = 1; i < m_Components.Count; i++)
			{
				Component c = (Component)m_Components[i].ShallowCopy();
				if (c is MonoBehaviour) ((MonoBehaviour)c).m_Started = ((MonoBehaviour)c).m_Awoken = false;
				copies.Add(c);
			}
			foreach (Transform child in m_Transform.m_Children) child.gameObject.Clone(go.m_Transform, false);
			foreach (Component c in copies) go.Attach(c);
			return go;
		}
	}

	public class Component : Object
	{
		internal GameObject m_GameObject;
		public GameObject gameObject { get { return m_GameObject; } }
		public Transform transform { get { return m_GameObject.transform; } }
		public override string name { get { return m_GameObject.name; } set { m_GameObject.name = value; } }
		public T GetComponent<T>() where T : class { return m_GameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return m_GameObject.GetComponent(type); }
		// A Transform goes only with its GameObject.
		internal override void OnDestroyObject()
		{
			// Destroying a Transform on its own is silently ignored in this stub, while Unity
			// refuses it and logs an error.
			if (this is Transform) return;
			if (this is MonoBehaviour) ((MonoBehaviour)this).SendOnDestroy();
			m_Destroyed = true;
			m_GameObject.m_Components.Remove(this);
			if (this is MonoBehaviour) Engine.StopCoroutines((MonoBehaviour)this, null);
		}
	}

	public class Behaviour : Component
	{
		public bool enabled { get; set; } = true;
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_Awoken, m_Started;

		internal void DoAwake()
		{
			if (m_Awoken) return;
			m_Awoken = true;
			Engine.Invoke(this, "Awake", null);
		}

		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine((IEnumerator)GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic).Invoke(this, null)); }
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, methodName); }
		public void StopCoroutine(Coroutine routine) { if (routine != null) routine.m_Done = true; }
		public void StopAllCoroutines() { Engine.StopCoroutines(this, null); }

		internal void SendOnDestroy()
		{
			if (m_Awoken && !m_Destroyed) Engine.Invoke(this, "OnDestroy", null);
		}
	}

	public class Transform : Component
	{
		internal Transform m_Parent;
		internal List<Transform> m_Children = new List<Transform>();
		internal Vector3 m_LocalPosition = Vector3.zero;
		internal Quaternion m_LocalRotation = Quaternion.identity;
		internal Vector3 m_LocalScale = Vector3.one;

		public Vector3 localPosition { get { return m_LocalPosition; } set { m_LocalPosition = value; } }
		public Quaternion localRotation { get { return m_LocalRotation; } set { m_LocalRotation = value; } }
		public Vector3 localScale { get { return m_LocalScale; } set { m_LocalScale = value; } }

		public Vector3 position
		{
			get { return m_Parent == null ? m_LocalPosition : m_Parent.TransformPoint(m_LocalPosition); }
			set { m_LocalPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation
		{
			get { return m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation; }
			set { m_LocalRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value; }
		}
		public Vector3 lossyScale { get { return m_Parent == null ? m_LocalScale : Vector3.Scale(m_Parent.lossyScale, m_LocalScale); } }

		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 local = m_LocalPosition + m_LocalRotation * Vector3.Scale(m_LocalScale, p);
			return m_Parent == null ? local : m_Parent.TransformPoint(local);
		}
		public Vector3 InverseTransformPoint(Vector3 p)
		{
			if (m_Parent != null) p = m_Parent.InverseTransformPoint(p);
			Vector3 v = Quaternion.Inverse(m_LocalRotation) * (p - m_LocalPosition);
			return new Vector3(Div(v.x, m_LocalScale.x), Div(v.y, m_LocalScale.y), Div(v.z, m_LocalScale.z));
		}
		static float Div(float a, float b) { return b == 0 ? 0 : a / b; }

		// Setting the parent keeps the world position and rotation, as Unity does.
		public Transform parent
		{
			get { return m_Parent; }
			set { SetParent(value, true); }
		}
		public void SetParent(Transform p, bool worldPositionStays)
		{
			Vector3 pos = position;
			Quaternion rot = rotation;
			if (m_Parent != null) m_Parent.m_Children.Remove(this);
			m_Parent = p;
			if (p != null) p.m_Children.Add(this);
			if (worldPositionStays) { position = pos; rotation = rot; }
		}

		// Finds a child by name, or by a path of names split by '/'.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/'))
			{
				Transform found = null;
				foreach (Transform c in t.m_Children) if (c.gameObject.name == part) { found = c; break; }
				if (found == null) return null;
				t = found;
			}
			return t;
		}
		public Transform FindChild(string name) { return Find(name); }
	}

	public class YieldInstruction { }

	public class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_Owner;
		internal IEnumerator m_Routine;
		internal string m_MethodName;
		internal object m_Wait;
		internal float m_WaitUntil;
		internal int m_YieldFrame;
		internal bool m_Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	[AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public class PropertyAttribute : Attribute { }
	[AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : PropertyAttribute { public HeaderAttribute(string header) { } }
	[AttributeUsage(AttributeTargets.Field)] public sealed class TooltipAttribute : PropertyAttribute { public TooltipAttribute(string tooltip) { } }
	[AttributeUsage(AttributeTargets.Class)] public sealed class AddComponentMenu : Attribute { public AddComponentMenu(string menuName) { } }
}
