/*
 * Keeps the signed-in player's profile (Facebook id, names, email) and three lists of pack ids,
 * and moves them between Parse, Facebook and a local XML file. Load pulls fields from a ParseUser,
 * seeding a new record from Facebook when no facebookId comes back, and merges stored pack lists
 * into the in-memory ones. SaveUserPackDataOnline pushes everything back to Parse. The local load
 * and save use XML in which each value sits in an attribute named like its element. Pack lists are
 * merged rather than replaced on every read, and the Add methods keep each list free of
 * duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using Parse;
using System.Threading.Tasks;

public class CUserData
{
    private string m_FacebookID = string.Empty;
    private string m_FirstName = string.Empty;
    private string m_LastName = string.Empty;
    private string m_Name = string.Empty;
    private string m_Email = string.Empty;
    private List<int> m_GoldPacks = new List<int>();
    private List<int> m_SilverPacks = new List<int>();
    private List<int> m_BronzePacks = new List<int>();
    /// <summary>
    /// Scratch list used by LoadPack; TryGetValue replaces it with whatever Parse returns, so its
    /// contents matter only during a single LoadPack call.
    /// </summary>
    private List<object> m_TempObjects = new List<object>();
    private List<CPerformance> m_Performance = new List<CPerformance>();
    /// <summary>
    /// Set by Load; SaveUserPackDataOnline does nothing while this is null.
    /// </summary>
    private ParseUser m_ParseUser;
    private CFacebook.CFriendData m_FriendData;

    public CUserData()
    {
    }

    public string FacebookID
    {
        get { return m_FacebookID; }
        set { m_FacebookID = value; }
    }

    public string FirstName
    {
        get { return m_FirstName; }
        set { m_FirstName = value; }
    }

    public string LastName
    {
        get { return m_LastName; }
        set { m_LastName = value; }
    }

    /// <summary>
    /// When no name is held locally, this reads "name" from the current Parse user on every call
    /// without storing it; with no current user either, the local empty or null value is returned.
    /// </summary>
    public string Name
    {
        get 
        {
            if (m_Name == null || m_Name == string.Empty)
            {
                if (ParseUser.CurrentUser != null)
                {
                    return ParseUser.CurrentUser.Get<string>("name");
                }
            }
            return m_Name; 
        }
        set { m_Name = value; }
    }

    public string Email
    {
        get { return m_Email; }
        set { m_Email = value; }
    }

    public ParseUser ParseUserPtr
    {
        get { return m_ParseUser; }
        set { m_ParseUser = value; }
    }

    public List<int> GoldPacks
    {
        get { return m_GoldPacks; }
    }

    public CFacebook.CFriendData FriendData
    {
        get { return m_FriendData; }
        set { m_FriendData = value; }
    }

    /// <summary>
    /// Kept in PlayerPrefs as a DateTime string under the key BlockBannersShow. The first read with
    /// no key stored writes today at 23:59:59 through the setter and then parses it back. If
    /// parsing fails, TryParse leaves time at DateTime.MinValue.
    /// </summary>
    public DateTime BlockBannersShow
    {
        get 
        {
            if (!PlayerPrefs.HasKey("BlockBannersShow"))
            {
                BlockBannersShow = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 23, 59, 59);
            }
            DateTime time;
            DateTime.TryParse(PlayerPrefs.GetString("BlockBannersShow"), out time);
            return time;
        }
        set
        {
            PlayerPrefs.SetString("BlockBannersShow", value.ToString());
            PlayerPrefs.Save();
        }
    }

    public List<int> SilverPacks
    {
        get { return m_SilverPacks; }
    }

    public List<int> BronzePacks
    {
        get { return m_BronzePacks; }
    }

    public List<CPerformance> Performance
    {
        get { return m_Performance; }
    }

    /// <summary>
    /// Async method to get all Parse user details.
    /// </summary>
    /// <returns></returns>
    public IEnumerator GetUserData()
    {
        // Runs as a Unity coroutine: it yields one frame at a time until the fetch task completes,
        // then passes the refreshed current user to Load. With no Facebook login it ends without
        // fetching.
        if (FB.IsLoggedIn)
        {
            Task<ParseUser> loginTask = ParseUser.CurrentUser.FetchAsync();
            while (!loginTask.IsCompleted) yield return null;
            Load(ParseUser.CurrentUser);
        }
    }

    /// <summary>
    /// A null user is ignored. A record without a facebookId is treated as new: the profile comes
    /// from Facebook, and the pack lists are reset and saved to Parse. Otherwise names are read
    /// from Parse and the stored packs are merged into the current lists.
    /// </summary>
    public void Load(ParseUser _query)
    {
        if (_query != null)
        {
            m_ParseUser = _query;

            _query.TryGetValue("facebookId", out m_FacebookID);            

            if (m_FacebookID == null)
            {
                m_FacebookID = FB.UserId;
                m_Name = CFacebookMain.Instance.FaceBook.Username;
                // Example: "first middle last" gives first name "first" and last name "last"; a
                // one-word name leaves m_LastName as it was.
                string[] names = m_Name.Split(' ');
                m_FirstName = names[0];
                if (names.Length > 1)
                {
                    // I have to assume here that the last name is the last one in the list.
                    m_LastName = names[names.Length - 1];
                }
                // Fresh lists replace the old ones before saving, so packs already held in memory
                // are dropped for a new record.
                m_GoldPacks = new List<int>();
                m_SilverPacks = new List<int>();
                m_BronzePacks = new List<int>();
                SaveUserPackDataOnline();
            }
            else
            {
                Util.Log(this, "We have user data so grab the data");
                _query.TryGetValue("first_name", out m_FirstName);
                _query.TryGetValue("last_name", out m_LastName);
                _query.TryGetValue("name", out m_Name);

                // LOAD UP THE PACKS
                LoadPack(ref _query, "goldPacks", ref m_GoldPacks);
                LoadPack(ref _query, "silverPacks", ref m_SilverPacks);
                LoadPack(ref _query, "bronzePacks", ref m_BronzePacks);

                //Update the level data in the map
                if (Game.Instance.Main != null && Game.Instance.Main.m_Map != null)
                {
                    Game.Instance.Main.m_Map.ForceMapUpdate();
                    CParse.Instance.DownloadNextPicturePacks();
                }
            }
        }
    }

    /// <summary>
    /// Merges a friend's stored packs into this instance's lists without clearing them first.
    /// </summary>
    public void LoadFriendUserData(ref ParseUser _query)
    {
        // LOAD UP THE PACKS
        LoadPack(ref _query, "goldPacks", ref m_GoldPacks);
        LoadPack(ref _query, "silverPacks", ref m_SilverPacks);
        LoadPack(ref _query, "bronzePacks", ref m_BronzePacks);
    }

    /// <summary>
    /// Merges the Parse array stored under _name into _pack. Each element is converted to text,
    /// parsed as an int, and added only if _pack does not already hold it. Example: _pack [2] and
    /// stored [2,5,5] give [2,5]. A missing key returns with _pack unchanged, and a non-integer
    /// element makes int.Parse throw.
    /// </summary>
    private void LoadPack(ref ParseUser _query, string _name, ref List<int> _pack)
    {
        if (m_TempObjects != null)
        {
            m_TempObjects.Clear();
        }
        else
        {
            m_TempObjects = new List<object>();
        }

        if (!_query.TryGetValue(_name, out m_TempObjects))
        {
            // Keeps the scratch field non-null after a failed lookup, so the next call can Clear
            // it.
            if (m_TempObjects == null)
            {
                m_TempObjects = new List<object>();
            }
            return;
        }

        if (m_TempObjects != null && _pack != null)
        {
            bool Found = false;
            for (int i = 0; i < m_TempObjects.Count; i++)
            {
                Found = false;
                for (int j = 0; j < _pack.Count; j++)
                {
                    if (_pack[j] == int.Parse(m_TempObjects[i].ToString()))
                    {
                        Found = true;
                    }
                }
                if (Found == false)
                {
                    _pack.Add(int.Parse(m_TempObjects[i].ToString()));
                }
            }                     
        }
    }

    public int BronzePackCount()
    {
        return m_BronzePacks.Count;
    }

    public int SilverPackCount()
    {
        return m_SilverPacks.Count;
    }

    public int GoldPackCount()
    {
        return m_GoldPacks.Count;
    }

    public bool DoWeHaveBronzePack(int _packid)
    {
        if (m_BronzePacks.Contains(_packid))
        {
            return true;
        }
        return false;
    }

    public bool DoWeHaveSilverPack(int _packid)
    {
        if (m_SilverPacks.Contains(_packid))
        {
            return true;
        }
        return false;
    }

    public bool DoWeHaveGoldPack(int _packid)
    {
        if (m_GoldPacks.Contains(_packid))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Each Add method returns true only when the id is new; a repeated id leaves the list as it is
    /// and returns false.
    /// </summary>
    public bool AddToBronzePack(int _packid)
    {
        if (!DoWeHaveBronzePack(_packid))
        {
            m_BronzePacks.Add(_packid);
            return true;
        }
        return false;
    }

    public bool AddToSilverPack(int _packid)
    {
        if (!DoWeHaveSilverPack(_packid))
        {
            m_SilverPacks.Add(_packid);
            return true;
        }
        return false;
    }

    public bool AddToGoldPack(int _packid)
    {
        if (!DoWeHaveGoldPack(_packid))
        {
            Util.Log(this, "We don't have it so add it");
            m_GoldPacks.Add(_packid);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Adds and submits the pack arrays to the user.
    /// </summary>
    public void SaveUserPackDataOnline()
    {
        // Writes every profile field and all three full lists, not only the changed ones, and
        // returns without waiting for the save to finish.
        if (m_ParseUser != null)
        {            
            m_ParseUser["first_name"] = m_FirstName;
            m_ParseUser["last_name"] = m_LastName;
            m_ParseUser["name"] = m_Name;
            m_ParseUser["facebookId"] = m_FacebookID;            
            m_ParseUser["bronzePacks"] = m_BronzePacks;
            m_ParseUser["silverPacks"] = m_SilverPacks;
            m_ParseUser["goldPacks"] = m_GoldPacks;            
            var saveTask = m_ParseUser.SaveAsync();
            if (saveTask != null)
            {
                // A failed save is logged; the next save sends the whole lists again
                saveTask.ContinueWith(t =>
                {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        Debug.Log("User pack data save failed!");
                    }
                });
            }
        }
    }

    /// <summary>
    /// Reads persistentDataPath/user.xml when it exists; with no file, nothing changes. Text fields
    /// are overwritten only when their node is present, and the pack lists are merged into the
    /// current ones.
    /// </summary>
    public void LoadUserPackDataLocal()
    {
        XmlDocument doc = new XmlDocument();        
        // A null resolver keeps the document from fetching external entities or DTDs that the file
        // refers to.
        doc.XmlResolver = null;
        if (File.Exists(Application.persistentDataPath + "/user.xml"))
        {
            doc.Load(Application.persistentDataPath + "/user.xml");
            if (doc != null)
            {
                XmlNode root = doc.SelectSingleNode("user");

                if (root != null)
                {
                    ReadXmlDataString(FindNode(root, "username"), "username", ref m_Name);
                    ReadXmlDataString(FindNode(root, "first_name"), "first_name", ref m_FirstName);
                    ReadXmlDataString(FindNode(root, "last_name"), "last_name", ref m_LastName);
                    ReadXmlDataString(FindNode(root, "email"), "email", ref m_Email);
                    ReadXmlDataString(FindNode(root, "facebookId"), "facebookId", ref m_FacebookID);
                    ReadXmlPackString(FindNode(root, "bronzePacks"), "bronzePacks", ref m_BronzePacks);
                    ReadXmlPackString(FindNode(root, "silverPacks"), "silverPacks", ref m_SilverPacks);
                    ReadXmlPackString(FindNode(root, "goldPacks"), "goldPacks", ref m_GoldPacks);
                }
            }
        }
    }

    /// <summary>
    /// Looks only at direct children and returns the first one with the given name, or null, which
    /// the Read helpers treat as nothing to read.
    /// </summary>
    private XmlNode FindNode(XmlNode _root, string _value)
    {
        for (int i = 0; i < _root.ChildNodes.Count; i++)
        {
            if (_root.ChildNodes[i].Name == _value)
            {
                return _root.ChildNodes[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Expects the bracketed form written by SaveUserPackDataLocal. Example: "[3,7]" loses its
    /// first and last characters to become "3,7", splits into "3" and "7", and each id not already
    /// in _pack is added. A non-integer entry makes int.Parse throw.
    /// </summary>
    private void ReadXmlPackString(XmlNode _node, string _value, ref List<int> _pack)
    {
        if (_node != null && _node.Name == _value)
        {
            string data = _node.Attributes[_value].InnerText;
            if (data.Length == 0) return;
            data = data.Remove(0, 1);
            data = data.Remove(data.Length - 1,1);
            string[] split = data.Split(',');
            // Checked after the brackets are removed, so "[]" skips the loop instead of trying to
            // parse the single empty string that Split returns.
            if (data.Length > 0)
            {
                bool Found = false;
                for (int i = 0; i < split.Length; i++)
                {
                    Found = false;
                    for(int j = 0; j < _pack.Count; j++)
                    {
                        if (_pack[j] == int.Parse(split[i]))
                        {
                            Found = true;
                        }
                    }
                    if (Found == false)
                    {
                        _pack.Add(int.Parse(split[i]));
                    }                   
                }
            }
        }
    }

    /// <summary>
    /// Copies the attribute named like the element, e.g. the value of &lt;email email="..."/&gt;,
    /// into _variable; a null node leaves _variable untouched.
    /// </summary>
    private void ReadXmlDataString(XmlNode _node, string _value, ref string _variable)
    {
        if (_node != null && _node.Name == _value)
        {            
            _variable = _node.Attributes[_value].InnerText;            
        }
    }

    /// <summary>
    /// Builds a single user element with one child per field, each holding its value in a
    /// same-named attribute, and saves it to CParse.Instance.LocalUserDataPath, overwriting any
    /// earlier file there.
    /// </summary>
    public void SaveUserPackDataLocal()
    {
        XmlDocument _doc = new XmlDocument();
        XmlNode packs = _doc.CreateNode(XmlNodeType.Element, "user", null);
        _doc.AppendChild(packs);
        AddToXmlUserData(_doc, packs, "username", m_Name);
        AddToXmlUserData(_doc, packs, "first_name", m_FirstName);
        AddToXmlUserData(_doc, packs, "last_name", m_LastName);
        AddToXmlUserData(_doc, packs, "email", m_Email);
        AddToXmlUserData(_doc, packs, "facebookId", m_FacebookID);
        AddToXmlUserData(_doc, packs, "bronzePacks", "[" + BuildPackString(ref m_BronzePacks) + "]");
        AddToXmlUserData(_doc, packs, "silverPacks", "[" + BuildPackString(ref m_SilverPacks) + "]");
        AddToXmlUserData(_doc, packs, "goldPacks", "[" + BuildPackString(ref m_GoldPacks) + "]");
        _doc.Save(CParse.Instance.LocalUserDataPath);
    }

    /// <summary>
    /// Joins the ids with commas and drops the trailing comma: [3,7] gives "3,7", and an empty list
    /// gives "", which the caller wraps as "[]".
    /// </summary>
    private string BuildPackString(ref List<int> _array)
    {
        string data = string.Empty;        
        for (int i = 0; i < _array.Count; i++)
        {
            data = data + _array[i] + ",";
        }
        if (data.Length > 0)
        {
            data = data.Remove(data.Length - 1);
        }
        return data;
    }    

    private void AddToXmlUserData(XmlDocument _document, XmlNode _root, string _name, string _value)
    {
        XmlNode m_PackNode = _document.CreateNode(XmlNodeType.Element, _name, null);
        _root.AppendChild(m_PackNode);
        XmlAttribute m_Attribute = _document.CreateAttribute(_name);
        m_Attribute.Value = _value;
        m_PackNode.Attributes.Append(m_Attribute);
    }

    /// <summary>
    /// Checks every pack in CParse.Instance.m_CompletePackList against every gold id and keeps the
    /// largest CalculatedLevel among the matches, returning 0 when none match. Example: gold ids
    /// [3, 1200] with pack 3 at level 4 return 4, and 1200 is skipped by the id check.
    /// </summary>
    public int GetHighestGoldPack()
    {
        int _level = 0;
        for (int i = 0; i < CParse.Instance.m_CompletePackList.Count; i++)
        {
            for (int j = 0; j < m_GoldPacks.Count; j++)
            {
                if (m_GoldPacks[j] < 1000) // only check packs that were downloaded        
                {
                    if (m_GoldPacks[j] == CParse.Instance.m_CompletePackList[i].m_PackID)
                    {
                        if (CParse.Instance.m_CompletePackList[i].m_PackID < 1000) // not for user created packs
                        {
                            if (CParse.Instance.m_CompletePackList[i].CalculatedLevel > _level)
                            {
                                _level = CParse.Instance.m_CompletePackList[i].CalculatedLevel;
                            }
                        }
                    }
                }
            }
        }
        return _level;
    }
}
