/*
 * Reads layered-image layout XML from text resources and turns it into a scene hierarchy of UI
 * quads. Start, or OnValidate when UpdateOnValidate is set, calls LoadPSDData. That parses each
 * configured file: ReadPSDData reads the sheet metadata, and the recursive ReadLayerData fills the
 * shared m_Groups paths and m_Items layer list. Then BuildGroupObjects makes one GameObject per
 * group path, BuildLayers makes one quad per layer from an atlas image or a loaded texture, and
 * ReparentGroups moves named objects. Callers then show or hide layers by group and filename, and
 * OnDestroy releases the quads, group objects and materials in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace fenrolio
{
	public class CPSDViewer : MonoBehaviour
	{
		[System.Serializable]
		public class CPSDDataFile
		{
			public string m_Name = string.Empty;
			/// <summary>
			/// Only this asset's name is used: LoadPSDData appends it to BaseFolder and loads that
			/// path from Resources.
			/// </summary>
			public TextAsset m_AtlasData = new TextAsset();
			/// <summary>
			/// Prefixed to the asset name with no separator added, so a folder must end in a slash,
			/// e.g. "UI/" and "menu" give "UI/menu".
			/// </summary>
			public string m_BaseFolder = string.Empty;
			private int m_TotalLayers = 0;
			private Vector2 m_PSDSize = Vector2.zero;
			/// <summary>
			/// ReadLayerData uses this as a stack of the group names enclosing the node being read.
			/// It pushes on GroupStart and pops after recursing, so it is empty again once a file
			/// is read.
			/// </summary>
			private List<string> m_Groups = new List<string>();

			public string Name
			{
				get { return m_Name; }
				set { m_Name = value; }
			}

			public TextAsset AtlasData
			{
				get { return m_AtlasData; }
				set { m_AtlasData = value; }
			}

			public string BaseFolder
			{
				get { return m_BaseFolder; }
				set { m_BaseFolder = value; }
			}

			public int TotalLayers
			{
				get { return m_TotalLayers; }
				set { m_TotalLayers = value; }
			}

			public Vector2 PSDSize
			{
				get { return m_PSDSize; }
				set { m_PSDSize = value; }
			}

			public List<string> Groups
			{
				get { return m_Groups; }
				set { m_Groups = value; }
			}
		};

		/// <summary>
		/// One entry per kept Layer node, filled by ReadLayerData; BuildLayers sets Quad, which
		/// stays null when no image or texture was found.
		/// </summary>
		public class CLayerItem
		{
			private UIQuadObject m_Quad = null;
			private string m_Group = string.Empty;
			private string m_Filename = string.Empty;
			/// <summary>
			/// Resources path loaded as a texture only when both atlas lookups in BuildLayers fail.
			/// </summary>
			private string m_ActualFilename = string.Empty;
			/// <summary>
			/// When non-empty, this replaces the group/filename path as the atlas key and the
			/// lookup is made reference-only.
			/// </summary>
			private string m_Reference = string.Empty;
			private Vector2 m_Position = Vector2.zero;
			private Vector2 m_Size = Vector2.zero;
			private float m_Opacity = 1.0f;

			public string Group
			{
				get { return m_Group; }
				set { m_Group = value; }
			}

			public string Filename
			{
				get { return m_Filename; }
				set { m_Filename = value; }
			}

			public string ActualFilename
			{
				get { return m_ActualFilename; }
				set { m_ActualFilename = value; }
			}

			public string Reference
			{
				get { return m_Reference; }
				set { m_Reference = value; }
			}

			public Vector2 Position
			{
				get { return m_Position; }
				set { m_Position = value; }
			}

			public Vector2 Size
			{
				get { return m_Size; }
				set { m_Size = value; }
			}

			public float Opacity
			{
				get { return m_Opacity; }
				set { m_Opacity = value; }
			}

			public UIQuadObject Quad
			{
				get { return m_Quad; }
				set { m_Quad = value; }
			}
		};

		/// <summary>
		/// Inspector-set pair of object names applied after the layers are built; a pair is skipped
		/// if either object is not found.
		/// </summary>
		[System.Serializable]
		public class CReparent
		{
			public string m_Child = string.Empty;
			public string m_NewParent = string.Empty;

			public string Child
			{
				get { return m_Child; }
				set { m_Child = value; }
			}

			public string NewParent
			{
				get { return m_NewParent; }
				set { m_NewParent = value; }
			}
		};

		public bool UpdateOnValidate
		{
			get { return m_UpdateOnValidate; }
			set { m_UpdateOnValidate = value; }
		}

		/// <summary>
		/// Read in list order by LoadPSDData; entries without AtlasData are skipped.
		/// </summary>
		public List<CPSDViewer.CPSDDataFile> m_PSDData = new List<CPSDViewer.CPSDDataFile>();
		/// <summary>
		/// Created by BuildGroupObjects and destroyed at the start of the next load; GetGroup walks
		/// down from it.
		/// </summary>
		private GameObject m_PSDRoot = null;
		public bool m_UpdateOnValidate = false;

		/// <summary>
		/// Full slash-joined group paths in document order, parents before children, e.g. "Menu"
		/// then "Menu/Buttons". Rebuilt on every load.
		/// </summary>
		public List<string> m_Groups = new List<string>();
		private List<GameObject> m_GameObjectGroup = new List<GameObject>();

		public List<CPSDViewer.CReparent> m_ReparentGroups = new List<CPSDViewer.CReparent>();

		/// <summary>
		/// Kept in document order; a layer's index here becomes its depth in BuildLayers.
		/// </summary>
		private List<CPSDViewer.CLayerItem> m_Items = new List<CPSDViewer.CLayerItem>();

		private class CMaterial
		{
			private Material m_MaterialPtr = null;
			private string m_Name = string.Empty;

			public string Name
			{
				get { return m_Name; }
				set { m_Name = value; }
			}

			public Material MaterialPtr
			{
				get { return m_MaterialPtr; }
				set { m_MaterialPtr = value; }
			}
		};
		private List<CPSDViewer.CMaterial> m_MaterialList = new List<CMaterial>();

		/// <summary>
		/// Parents are listed before their children, so for "Menu/Buttons" the walk finds "Menu"
		/// and stops at the missing "Buttons". The new object is then created under "Menu". If
		/// every segment already exists, the new object is nested under the existing one of the
		/// same name.
		/// </summary>
		void BuildGroupObjects()
		{
			GameObject group = null;

			// create root PSD group
			GameObject psdRoot = new GameObject();
			psdRoot.name = "PSD";
			// Requires an active object named UIQuadBatcher in the scene; otherwise reading its
			// transform throws.
			psdRoot.transform.parent = GameObject.Find("UIQuadBatcher").transform;

			// store it
			m_PSDRoot = psdRoot;

			// loop through all of the group strings and create them
			foreach (string groupPath in m_Groups)
			{
				// at top
				group = psdRoot;

				// parse the groupPath and find all folders
				string[] groupBreak = groupPath.Split('/');

				// loop through all groups
				for (int groupInx = 0; groupInx < groupBreak.Length; ++groupInx)
				{
					// if a group doesnt exist, break out
					if (group.transform.FindChild(groupBreak[groupInx]) == null)
						break;
					// group exists, get it and step through the next group
					group = group.transform.FindChild(groupBreak[groupInx]).gameObject;
				}

				// add the new group under the deepest group found
				if (group != null)
				{
					GameObject newGroup = new GameObject();
					newGroup.name = groupBreak[groupBreak.Length - 1];
					newGroup.transform.parent = group.transform;

					m_GameObjectGroup.Add(newGroup);
				}
			}
		}

		/// <summary>
		/// Does nothing unless both managers exist. Each layer gets its list index as depth, and
		/// ForceUpdate runs once after every quad is made.
		/// </summary>
		void BuildLayers()
		{
			if (UIQuadManager.Instance == null)
			{
				Debug.Log("Quad Manager Does Not Exist");
				return;
			}

			if (CAtlasManager.Instance == null)
			{
				Debug.Log("Atlas Manager Does Not Exist");
				return;
			}

			Atlas_Image atlasImage = null;

			float depth = 0.0f;
			string searchPath = string.Empty;

			for (int inx = 0; inx < m_Items.Count; inx++)
			{
				// trim back last / if necessary
				if (m_Items[inx].Group.Length >= 2 && m_Items[inx].Group[m_Items[inx].Group.Length - 1] == '/')
				{
					m_Items[inx].Group = m_Items[inx].Group.Remove(m_Items[inx].Group.Length - 1);
				}

				// E.g. group "Menu/Buttons" and "ok.png" give "Menu/Buttons/ok.png"; a top-level
				// layer has an empty group, giving "/ok.png", which the next step trims.
				searchPath = m_Items[inx].Group + "/" + m_Items[inx].Filename;
				if (searchPath[0] == '/')
				{
					searchPath = searchPath.Remove(0, 1);
				}

				bool referenceOnly = false;

				if (m_Items[inx].Reference.Length > 0)
				{
					searchPath = m_Items[inx].Reference;
					referenceOnly = true;
				}

				// look in atlas
				atlasImage = CAtlasManager.Instance.Image(searchPath, referenceOnly);

				// failed, look for layer in atlas
				if (atlasImage == null)
				{
					// Second key, e.g. "Menu", "ok.png" and position (12, 40) give
					// "Menu/ok-12-40.png".
					searchPath = m_Items[inx].Group + "/" + m_Items[inx].Filename;
					// remove extension
					searchPath = searchPath.Replace(".png", string.Empty);
					// append the layer position (some names exist already, this will only load duplicates)
					searchPath = searchPath + "-" + ((int)m_Items[inx].Position.x).ToString() + "-" + ((int)m_Items[inx].Position.y).ToString() + ".png";

					if (searchPath[0] == '/')
					{
						searchPath = searchPath.Remove(0, 1);
					}

					atlasImage = CAtlasManager.Instance.Image(searchPath, false);
				}

				// found in atlas, otherwise load the texture directly
				if (atlasImage != null)
				{
					Material mat = null;
					// One material is shared per atlas sheet, keyed by the sheet texture name.
					// FindMaterial matches the whole name, ignoring case.
					CPSDViewer.CMaterial matManager = FindMaterial(atlasImage.Sheet.TexturePtr.name);

					if (matManager == null)
					{
						CPSDViewer.CMaterial newMat = new CMaterial();
						newMat.Name = atlasImage.Sheet.TexturePtr.name;
						newMat.MaterialPtr = new Material(Shader.Find("Custom/UIShader"));

						// store it
						m_MaterialList.Add(newMat);

						mat = newMat.MaterialPtr;
					}
					else
					{
						mat = matManager.MaterialPtr;
					}

					// build our quad
					m_Items[inx].Quad = Util.BuildQuad(m_Items[inx].Filename, mat, atlasImage, depth, enums._ORIGIN.Center);
					// it will show up as 0, 0, since the matrix is 0, shift it (we always align centered)
					m_Items[inx].Quad.Position = m_Items[inx].Position + (m_Items[inx].Size / 2.0f);
					// The position above is the layer's top-left corner plus half its size. E.g. X
					// 100, Y 50 at 40x20 gives the centre (120, 60), matching this origin.
					m_Items[inx].Quad.Origin = enums._ORIGIN.Center;

					// A trimmed atlas image differing from the layer's size is stretched to the
					// layer's size.
					if (atlasImage.TrimSize != m_Items[inx].Size)
					{
						m_Items[inx].Quad.Size = m_Items[inx].Size;
					}
				}
				else
				{
					// With no ActualFilename the layer gets no quad, and the show/hide calls skip
					// it.
					if (m_Items[inx].ActualFilename.Length > 0)
					{
						// The layer's own material is kept in the list too, so DeleteMaterials
						// releases it.
						CPSDViewer.CMaterial newMat = new CMaterial();
						newMat.Name = m_Items[inx].ActualFilename;
						newMat.MaterialPtr = new Material(Shader.Find("Custom/UIShader"));
						m_MaterialList.Add(newMat);
						Material material = newMat.MaterialPtr;

						m_Items[inx].Quad = Util.BuildQuad(m_Items[inx].Filename, material, (Texture2D)Resources.Load(m_Items[inx].ActualFilename), depth, enums._ORIGIN.Center);
						if (m_Items[inx].Quad != null)
						{
							m_Items[inx].Quad.Position = m_Items[inx].Position + (m_Items[inx].Size / 2.0f);
							m_Items[inx].Quad.Origin = enums._ORIGIN.Center;
							m_Items[inx].Quad.Size = m_Items[inx].Size;
						}
					}
				}


				// update depth
				depth++;
			}

			UIQuadManager.Instance.ForceUpdate();
		}

		void Start()
		{
			LoadPSDData();
		}
		/// <summary>
		/// Runs when inspector values change, so with the flag set every edit rebuilds all groups
		/// and quads.
		/// </summary>
		void OnValidate()
		{
			if (UpdateOnValidate == true)
				LoadPSDData();
		}

		void OnDestroy()
		{
			// Quads are removed from the manager before the group objects they may sit under are
			// destroyed, and the materials they drew with last.
			ClearItemData();
			DeletePSDData();
			DeleteMaterials();
		}

		/// <summary>
		/// Empties the configuration list as well, so a later LoadPSDData would find nothing to
		/// read.
		/// </summary>
		void DeletePSDData()
		{
			// dump all PSD files
			foreach(CPSDViewer.CPSDDataFile psdData in m_PSDData)
			{
				psdData.Groups.Clear();
				psdData.m_AtlasData = null;
			}
			m_PSDData.Clear();

			// dump old gameobject group
			foreach (GameObject go in m_GameObjectGroup)
			{
				DestroyImmediate(go);
			}
			m_GameObjectGroup = null;
		}

		/// <summary>
		/// Quads are released only while the manager exists, but the item list is emptied either
		/// way.
		/// </summary>
		void ClearItemData()
		{
			// clear out the quads
			foreach (CPSDViewer.CLayerItem item in m_Items)
			{
				if (UIQuadManager.Instance != null && item.Quad != null)
				{
					UIQuadManager.Instance.Delete(item.Quad);
					item.Quad = null;
				}
			}

			m_Items.Clear();
		}

		/// <summary>
		/// Each segment must name an existing child of the previous object, starting at the PSD
		/// root; a missing segment makes FindChild return null and the call throws.
		/// </summary>
		public GameObject GetGroup(string _group)
		{
			GameObject obj = m_PSDRoot;

			// parse the groupPath and find all folders
			string[] groupBreak = _group.Split('/');

			// loop through all groups
			for (int groupInx = 0; groupInx < groupBreak.Length; ++groupInx)
			{
				obj = obj.transform.FindChild(groupBreak[groupInx]).gameObject;
			}

			return obj;
		}

		public void EnableGroup(string _group, bool _enable)
		{
			foreach (CPSDViewer.CLayerItem item in m_Items)
			{
				// IndexOf plus equal length amounts to a case-insensitive equality test. So
				// "menu/buttons" matches "Menu/Buttons" but not "Menu", and subgroups are not
				// affected.
				if (item.Group.IndexOf(_group, System.StringComparison.OrdinalIgnoreCase) != -1 && item.Group.Length == _group.Length && item.Quad != null)
				{
					if (_enable == false)
					{
						item.Quad.Alpha = 0.0f;
					}
					else
					{
						item.Quad.Alpha = 1.0f;
					}
				}
			}
		}

		/// <summary>
		/// Top-level layers are reached with an empty group string. The filename includes the
		/// ".png" that ReadLayerData appended.
		/// </summary>
		public void EnableLayer(string _group, string _filename, bool _enable)
		{
			foreach (CPSDViewer.CLayerItem item in m_Items)
			{
				if (item.Group.IndexOf(_group, System.StringComparison.OrdinalIgnoreCase) != -1 && item.Group.Length == _group.Length)
				{
					if (item.Filename.IndexOf(_filename, System.StringComparison.OrdinalIgnoreCase) != -1 && item.Filename.Length == _filename.Length && item.Quad != null)
					{
						if (_enable == false)
						{
							item.Quad.Alpha = 0.0f;
						}
						else
						{
							item.Quad.Alpha = 1.0f;
						}
					}
				}
			}
		}

		/// <summary>
		/// Uses the same case-insensitive equality as EnableLayer and returns the first match in
		/// document order, or null.
		/// </summary>
		public CPSDViewer.CLayerItem GetLayer(string _group, string _filename)
		{
			foreach (CPSDViewer.CLayerItem item in m_Items)
			{
				if (item.Group.IndexOf(_group, System.StringComparison.OrdinalIgnoreCase) != -1 && item.Group.Length == _group.Length)
				{
					if (item.Filename.IndexOf(_filename, System.StringComparison.OrdinalIgnoreCase) != -1 && item.Filename.Length == _filename.Length)
					{
						return item;
					}
				}
			}

			return null;
		}


		void LoadPSDData()
		{
			// Set on every load, so with several viewers this points to whichever loaded last; it
			// stays null until the first load.
			m_Instance = this;

			// Groups and items from a previous load are discarded before rereading, so reloading
			// on validate does not duplicate layers. The old group objects go with their root.
			m_Groups.Clear();

			ClearItemData();

			if (m_PSDRoot != null)
			{
				DestroyImmediate(m_PSDRoot);
			}
			m_GameObjectGroup.Clear();

			foreach(CPSDViewer.CPSDDataFile psdData in m_PSDData)
			{
				// LOAD XML FILE
				if (psdData.AtlasData != null)
				{
					// The resource is loaded from BaseFolder plus the asset's name rather than
					// from the assigned asset itself.
					TextAsset textAsset = (TextAsset)Resources.Load(psdData.BaseFolder + psdData.AtlasData.name, typeof(TextAsset));

					if (textAsset == null)
					{
						Debug.Log("Missing Resource Text File for Atlas Manager: " + psdData.AtlasData.name);
						// Returning here skips the remaining files, group objects, quads and
						// reparenting. The earlier clearing has already run, so the viewer is left
						// empty.
						return;
					}

					MemoryStream memoryStream = new MemoryStream(textAsset.bytes);

					XmlTextReader xmlReader = new XmlTextReader(memoryStream);
					// With no resolver, no external DTDs or entities are fetched while parsing.
					xmlReader.XmlResolver = null;
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(xmlReader);

					// Expects a Root element holding a Data and a LayerData child.
					XmlNode parent = xmlDoc.SelectSingleNode("Root");

					if (parent != null)
					{
						// PSD Data
						XmlNode dataNode = parent.SelectSingleNode("Data");
						ReadPSDData(psdData, dataNode);

						// Psd Layers
						XmlNode layerDataNode = parent.SelectSingleNode("LayerData");
						ReadLayerData(psdData, layerDataNode);
					}

					xmlReader.Close();
					memoryStream.Close();
				}
			}

			// Runs after all files are read, so groups from every file share the one PSD root.
			BuildGroupObjects();

			if (m_Items.Count > 0)
				BuildLayers();

			if (m_ReparentGroups.Count > 0)
			{
				ReparentGroups();
			}
		}

		/// <summary>
		/// Names are resolved by GameObject.Find, which sees only active objects and also accepts
		/// slash-separated hierarchy paths.
		/// </summary>
		void ReparentGroups()
		{
			GameObject child = null;
			GameObject newParent = null;

			foreach (CPSDViewer.CReparent reparent in m_ReparentGroups)
			{
				child = GameObject.Find(reparent.Child);
				newParent = GameObject.Find(reparent.NewParent);

				if (child != null && newParent != null)
				{
					child.transform.parent = newParent.transform;
				}
			}
		}

		/// <summary>
		/// Sheet needs integer Width and Height attributes and Layers needs Count; a missing or
		/// non-integer attribute throws.
		/// </summary>
		void ReadPSDData(CPSDViewer.CPSDDataFile _psdfile, XmlNode _node)
		{
			if (_node == null)
			{
				Debug.Log("Missing Data Node Within: " + _psdfile.AtlasData.name);
				return;
			}

			// PSD ITEMS
			foreach (XmlNode psdItem in _node)
			{
				// SHEET PARAMS
				if (psdItem.Name == "Sheet")
				{
					Vector2 size = Vector2.zero;
					size.x = int.Parse(psdItem.Attributes["Width"].InnerText);
					size.y = int.Parse(psdItem.Attributes["Height"].InnerText);

					// update size
					_psdfile.PSDSize = size;
				}
				// ITEM COUNTS
				else if (psdItem.Name == "Layers")
				{
					// update layer count
					_psdfile.TotalLayers = int.Parse(psdItem.Attributes["Count"].InnerText);
				}
			}
		}

		/// <summary>
		/// GroupStart elements hold their contents as children, hence the recursion. Any group or
		/// layer whose name contains "*_" is dropped, along with everything inside such a group.
		/// E.g. Menu &gt; Buttons &gt; layer "ok" adds the groups "Menu" and "Menu/Buttons" and an
		/// item in group "Menu/Buttons" named "ok.png".
		/// </summary>
		void ReadLayerData(CPSDViewer.CPSDDataFile _psdfile, XmlNode _node)
		{
			// Layer Items
			foreach (XmlNode layerItem in _node)
			{
				// Group Start Enter
				if (layerItem.Name == "GroupStart")
				{
					// dont add hte group at all
					if (layerItem.Attributes["Name"].InnerText.IndexOf("*_", System.StringComparison.OrdinalIgnoreCase) == -1)
					{
						// do normal stuff when encountering a group here
						// used to break out PSD images
						_psdfile.Groups.Add(layerItem.Attributes["Name"].InnerText);

						string gItem = string.Empty;
						foreach (string val in _psdfile.Groups)
						{
							// Joins the whole stack, e.g. ["Menu", "Buttons"] gives
							// "Menu/Buttons/" before the trailing slash is removed.
							gItem = gItem + val + "/";
						}

						// remove ending "/"
						gItem = gItem.Remove(gItem.Length - 1);

						// create a group here
						m_Groups.Add(gItem);

						ReadLayerData(_psdfile, layerItem);
						_psdfile.Groups.RemoveAt(_psdfile.Groups.Count - 1);
					}
				}
				// Layer Item
				else if (layerItem.Name == "Layer")
				{
					// skip layers with *_ in the name (dont show it + dont load it)
					if (layerItem.Attributes["Name"].InnerText.IndexOf("*_", System.StringComparison.OrdinalIgnoreCase) == -1)
					{
						CPSDViewer.CLayerItem newItem = new CLayerItem();

						newItem.Filename = layerItem.Attributes["Name"].InnerText + ".png";
						if (layerItem.Attributes["reference"] != null)
							newItem.Reference = layerItem.Attributes["reference"].InnerText;

						if (layerItem.Attributes["Filename"] != null)
							newItem.ActualFilename = layerItem.Attributes["Filename"].InnerText;

						// X, Y, Width, Height and Opacity must all be present and parse as
						// integers.
						newItem.Opacity = int.Parse(layerItem.Attributes["Opacity"].InnerText);

						Vector2 position = Vector2.zero;
						position.x = int.Parse(layerItem.Attributes["X"].InnerText);
						position.y = int.Parse(layerItem.Attributes["Y"].InnerText);
						newItem.Position = position;

						Vector2 size = Vector2.zero;
						size.x = int.Parse(layerItem.Attributes["Width"].InnerText);
						size.y = int.Parse(layerItem.Attributes["Height"].InnerText);
						newItem.Size = size;

						foreach (string val in _psdfile.Groups)
						{
							newItem.Group = newItem.Group + val + "/";
						}

						// A one-letter group gives "A/", which is length 2 and not trimmed here.
						// BuildLayers trims it, but only if both managers exist.
						if (newItem.Group.Length > 2)
						{
							newItem.Group = newItem.Group.Remove(newItem.Group.Length - 1);
						}

						m_Items.Add(newItem);
					}
				}
			}
		}

		/// <summary>
		/// Searches every stored material, including those made for directly loaded textures, and
		/// returns the first match in insertion order.
		/// </summary>
		CPSDViewer.CMaterial FindMaterial(string _name)
		{
			foreach (CPSDViewer.CMaterial mat in m_MaterialList)
			{
				if (mat.Name.IndexOf(_name, System.StringComparison.OrdinalIgnoreCase) != -1 && mat.Name.Length == _name.Length)
					return mat;
			}

			return null;
		}

		/// <summary>
		/// Destroys every stored material, including those made for directly loaded textures; the
		/// list itself is not emptied.
		/// </summary>
		void DeleteMaterials()
		{
			foreach (CPSDViewer.CMaterial mat in m_MaterialList)
			{
				Destroy(mat.MaterialPtr);
			}
		}

		private static CPSDViewer m_Instance = null;
		public static CPSDViewer Instance
		{
			get { return m_Instance; }
		}
		
	}
}
