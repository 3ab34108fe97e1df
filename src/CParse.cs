/*
 * Keeps the game's picture packs, pack store list, leaderboards, play records and account login in
 * step with a Parse backend, using XML files under Application.persistentDataPath and Unity
 * Resources text assets as the local copies. Start and the first Update calls load the store list
 * from store.xml and the embedded data/store asset into m_CompletePackList; Update then starts the
 * PicturePackUpdates coroutine, which builds a list of pack IDs that have no local file and
 * fetches them one at a time. Each backend query finishes in a ContinueWith callback off the main
 * thread, and these callbacks mostly fill lists and set flags such as m_HaveWeGotNewOnlinePictures
 * or m_ForceStoreReload. Update and the coroutines poll those flags on the main thread and then do
 * the saving, map refreshes and follow-up calls. Start must run first because it sets the static
 * Instance, and m_PackData and m_UserData exist only after the first Update.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Xml;
using System.IO;
using System.Linq;
using Parse;
using System.Collections.Generic;

public class CParse : MonoBehaviour 
{
	#region PACK DOWNLOADING BUSINESS
	
	/// <summary>
	/// Pack IDs kept as strings, rebuilt from scratch by BuildingMissingPicturePackData and
	/// consumed in order by DownloadandUpdatePicturePacks, with m_MissingPackIDCounter as the read
	/// cursor; the strings come from int.ToString, so the int.Parse calls on them succeed.
	/// </summary>
	private List<string> m_MissingPackID = new List<string>();

	public List<string> MissingPackID
	{
		get { return m_MissingPackID; }
	}

	/// <summary>
	/// True from the moment DownloadandUpdatePicturePacks sends a picture query until the saved
	/// result is handled, so polling calls in between do not start a second query for the same
	/// pack.
	/// </summary>
	private bool m_DownloadingNewPicturePacks = false;
	/// <summary>
	/// Index of the next entry of m_MissingPackID to download; it is reset to 0 only when a rebuilt
	/// list has entries, and reaching the list length marks the download round finished.
	/// </summary>
	private int m_MissingPackIDCounter = 0;
	public int MissingPackIDCounter
	{
		get { return m_MissingPackIDCounter; }
	}

	private int m_DownloadingPackID = 0;
	public int DownloadingPackID
	{
		get { return m_DownloadingPackID; }
	}

	/// <summary>
	/// Both list builders halve this value: with 10, BuildNeededPackList looks at up to 5 store
	/// positions past the max level, and BuildingMissingPicturePackData stops after 10 / 2 + 2 + 1
	/// = 8 packs with missing files.
	/// </summary>
	private int m_DefaultDownloadAmount = 10;
	public int DefaultDownloadAmount
	{
		get { return m_DefaultDownloadAmount; }
	}

	private string m_DownloadingPackName = string.Empty;
	public string DownloadingPackName
	{
		get { return m_DownloadingPackName; }
	}

	/// <summary>
	/// Handshake between the picture query callback, which sets it on a worker thread once
	/// m_DataPackToSave is filled, and the main-thread pollers, which save the pack and clear it
	/// again.
	/// </summary>
	private bool m_HaveWeGotNewOnlinePictures = false;
	private bool m_FinishedBuildingMissingIDList = false;
	private bool m_FinishedDownloadingNewOnlinePictures = false;
	public bool FinishedBuildingMissingIDList
	{
		get { return m_FinishedBuildingMissingIDList; }
	}

	public bool FinishedDownloadingNewOnlinePictures
	{
		get { return m_FinishedDownloadingNewOnlinePictures; }
	}
	
	/// <summary>
	/// The pack object that the running online picture query writes into; it may only be cleared or
	/// replaced after m_HaveWeGotNewOnlinePictures shows that the previous query is done, or its
	/// callback would add pictures to the wrong object.
	/// </summary>
	private CPackData m_DataPackToSave = null;
    private bool loadedParseConfig = false;

    /// <summary>
    /// Serves twice in DownloadNextPicturePacks: MaxLevelReached must be at least this value before
    /// anything is queued, and the scan reaches this many store positions past MaxLevelReached.
    /// </summary>
    public int levelJumpCheck = 10;
	
	bool DoesIDExistsInMissingList(string _id)
	{
		for (int x = 0; x < m_MissingPackID.Count; x++)
		{
			if (m_MissingPackID[x] == _id)
			{
				return true;
			}
		}
		
		return false;
	}

    /// <summary>
    /// Returns the IDs of packs near the player's progress that have no local file, as strings. It
    /// looks at store positions MaxLevelReached to MaxLevelReached + m_DefaultDownloadAmount / 2 -
    /// 1; for each normal pack (ID below 1000) it adds the pack ID and, when the store also lists
    /// it, the companion ID + 1000. Example: MaxLevelReached 7 and amount 10 check positions 7 to
    /// 11, so a pack 42 at position 9 adds "42" and, if pack 1042 is in the store, "1042".
    /// </summary>
    public List<string> BuildNeededPackList()
    {
        if (!loadedParseConfig)
        {
            m_ParseQuery = ParseObject.GetQuery("Configuration").WhereEqualTo("configName", "DefaultPackDownloadAmount");
            m_ParseQuery.FindAsync().ContinueWith(t =>
            {
                IEnumerable<ParseObject> objects = t.Result;

                foreach (var obj in objects)
                {
                    ParseObject m_ObjectData = obj;
                    CPerformance _performance = new CPerformance();

                    int _performanceAmount;

                    m_ObjectData.TryGetValue<int>("configValue", out _performanceAmount);
                }
            });
        }

        // Only the size of this list is used by BuildingMissingPicturePackData, so the order of
        // the IDs does not matter there.
        List<string> m_DownloadIDs = new List<string>();
        // Both bounds apply: at most amount / 2 steps, and the loop stops earlier when
        // MaxLevelReached + _cnt runs past the end of the store list, so a player near the last
        // pack checks fewer positions.
        for (int _cnt = 0; _cnt < m_DefaultDownloadAmount / 2 && _cnt + CMetaData.Instance.MaxLevelReached < m_CompletePackList.Count; _cnt++)
        {
            //Normal Pack
            if (m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID < 1000)
            {
                // A pack is queued only if /packs/<id>.xml does not exist yet and its ID is above
                // 0, so pack 0 and packs already on disk are never listed.
                if (!File.Exists(Application.persistentDataPath + "/packs/" + m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID + ".xml") &&
                m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID > 0 &&
                m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID < 2000)
                {
                    m_DownloadIDs.Add(m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID.ToString());
                }

                // The companion pack of pack N is N + 1000, e.g. 42 gives 1042; it has its own
                // file and is checked separately from the normal pack.
                int _offset = m_CompletePackList[_cnt + CMetaData.Instance.MaxLevelReached].m_PackID + 1000;
                if (!File.Exists(Application.persistentDataPath + "/packs/" + _offset + ".xml") &&
                _offset >= 0 &&
                _offset < 2000)
                {
                    bool _AlreadyExist = false;
                    // The whole store list is scanned without breaking, which gives the same
                    // answer as stopping at the first match; the companion is queued only if some
                    // store entry has exactly that ID.
                    for (int _ofsidcnt = 0; _ofsidcnt < m_CompletePackList.Count; _ofsidcnt++)
                    {
                        if (m_CompletePackList[_ofsidcnt].m_PackID == _offset)
                        {
                            _AlreadyExist = true;
                        }
                    }

                    if (_AlreadyExist)
                    {
                        m_DownloadIDs.Add(_offset.ToString());
                    }
                }

            }
        }

        return m_DownloadIDs;
    }

    /// <summary>
    /// Queue of pack IDs for DownloadPicturePacks, read and removed from the front; the Contains
    /// checks in DownloadNextPicturePacks keep an ID from being queued twice across repeated calls.
    /// </summary>
    public List<int> downloadIDs = new List<int>();

    /// <summary>
    /// Queues every normal pack ID and its ID + 1000 companion from store position 5 up to
    /// MaxLevelReached + levelJumpCheck that lies in 1 to 1999, has no local file and is not queued
    /// yet, then starts the download coroutine if it is idle. Unlike BuildNeededPackList, the
    /// companion ID is queued here without checking that the store lists it.
    /// </summary>
    public void DownloadNextPicturePacks()
    {
        //if we're further along the game than we've downloaded, start downloading next and next-next levels
        if (CMetaData.Instance.MaxLevelReached >= levelJumpCheck)
        {
            // Example: MaxLevelReached 12 and levelJumpCheck 10 give maxLevel 22, so store
            // positions 5 to 21 are examined, fewer when the store list is shorter.
            int maxLevel = CMetaData.Instance.MaxLevelReached + levelJumpCheck;
            //0 - 4 are base packs that come with the app
            for (int _cnt = 5; _cnt < maxLevel; _cnt++)
            {
                // Guards the index, since maxLevel can be larger than the number of packs in the
                // store list.
                if (_cnt < m_CompletePackList.Count)
                {
                    int normalPackIndex = m_CompletePackList[_cnt].m_PackID;
                    int offsetPackIndex = m_CompletePackList[_cnt].m_PackID + 1000;

                    //Normal pack
                    if (normalPackIndex > 0 && normalPackIndex < 2000 &&
                        !File.Exists(Application.persistentDataPath + "/packs/" + normalPackIndex + ".xml") && !downloadIDs.Contains(normalPackIndex))
                    {
                        downloadIDs.Add(normalPackIndex);
                        Debug.LogWarning("Donload Pack added ID: " + normalPackIndex);
                    }

                    //Offset pack
                    if (offsetPackIndex > 0 && offsetPackIndex < 2000 &&
                        !File.Exists(Application.persistentDataPath + "/packs/" + offsetPackIndex + ".xml") && !downloadIDs.Contains(offsetPackIndex))
                    {
                        downloadIDs.Add(offsetPackIndex);
                        Debug.LogWarning("Donload Pack added ID: " + offsetPackIndex);
                    }
                }
            }

            // Only one download coroutine runs at a time; the handle is set back to null when the
            // coroutine ends, so a later call can start a new one for newly queued IDs.
            if (downloadIDs.Count > 0 && downloadPackRoutine == null)
            {
                downloadPackRoutine = StartCoroutine(DownloadPicturePacks());
            }
        }
    }

    /// <summary>
    /// Null whenever no DownloadPicturePacks coroutine is running; the coroutine clears it itself
    /// right before it ends.
    /// </summary>
    Coroutine downloadPackRoutine;

    /// <summary>
    /// Works through downloadIDs as a two-state loop once per physics step: when idle it prepares
    /// m_DataPackToSave for the front ID and starts the online picture query; while busy it waits
    /// for m_HaveWeGotNewOnlinePictures, then saves the pack, refreshes the map icons and removes
    /// the front ID. It ends when the queue is empty.
    /// </summary>
    IEnumerator DownloadPicturePacks()
    {
        // False means the next pass should start a query for downloadIDs[0]; true means a query is
        // out and the loop is waiting for its callback.
        bool downloadingPack = false;

        while (true)
        {
            if (downloadIDs.Count > 0)
            {
                if (!downloadingPack)
                {
                    //find the pack in the store
                    var data = FindPack(downloadIDs[0]);

                    // Frees the previous pack's pictures before a new object is made; the earlier
                    // query is finished by now because the loop only gets here after its flag was
                    // handled.
                    if (m_DataPackToSave != null)
                    {
                        m_DataPackToSave.Clear();
                        m_DataPackToSave = null;
                    }

                    Debug.LogWarning("Download Picture Pack: " + downloadIDs[0]);
                    // FindPack returns null when the store list has no entry with this ID; the
                    // download still goes ahead with only the ID set, and the title field shows a
                    // placeholder text.
                    if (data != null)
                    {
                        m_DataPackToSave = new CPackData();
                        m_DataPackToSave.m_PackID = data.m_PackID;
                        m_DataPackToSave.PackTitle = data.PackTitle;
                        m_DownloadingPackName = data.GetCorrectTitleFromLanguage();
                        m_DownloadingPackID = data.m_PackID;
                        LoadOnlinePicturesUsingPackID(m_DataPackToSave.m_PackID);
                    }
                    else
                    {
                        Debug.LogError("Cannot Find Picture Pack: " + downloadIDs[0]);
                        m_DataPackToSave = new CPackData();
                        m_DataPackToSave.m_PackID = downloadIDs[0];
                        m_DownloadingPackName = "Cannot Get Name for Pack: " + downloadIDs[0];
                        LoadOnlinePicturesUsingPackID(m_DataPackToSave.m_PackID);
                    }

                    // Blocks the start branch until the callback of this query sets
                    // m_HaveWeGotNewOnlinePictures.
                    downloadingPack = true;
                }
                else if (m_HaveWeGotNewOnlinePictures)
                {
                    // A failed or empty query also sets the flag, and SavePicturePack writes no
                    // file for a pack without pictures, so that pack still counts as missing the
                    // next time the lists are built.
                    SavePicturePack(ref m_DataPackToSave);
                    m_HaveWeGotNewOnlinePictures = false;
                    Game.Instance.Main.m_Map.UpdatePicturePackIcons();
                    Debug.LogError("Finished downloading new pack: " + m_DataPackToSave.m_PackID);

                    // The front ID is removed only after the save, so the queue is processed in
                    // the order the IDs were added.
                    downloadIDs.RemoveAt(0);
                    // The handle is cleared before breaking so that DownloadNextPicturePacks can
                    // start a fresh coroutine later.
                    if (downloadIDs.Count == 0)
                    {
                        downloadPackRoutine = null;
                        break;
                    }
                    downloadingPack = false;
                }

                // Waits one physics step between passes, so the loop polls the flag instead of
                // blocking.
                yield return new WaitForFixedUpdate();
            }
            else
            {
                downloadPackRoutine = null;
                break;
            }
        }
    }

	//to be called once
	public void BuildingMissingPicturePackData()
	{
		// Rebuilds m_MissingPackID from scratch for the packs at the start of the store list that
		// have no local file, then resets the download cursor and flags when there is work;
		// PicturePackUpdates calls it at the start of each download round.
		m_MissingPackID.Clear();
		
		bool _hasMissingFilesToDownload = false;

		//Check missing packs in local storage
		int _downloadCount = 0;
        // The result is used only for its Count, which sets how many store positions the loop
        // below checks.
        var downloadList = BuildNeededPackList();
        // Positions m_SkipPacksToCheck up to downloadList.Count + 1 are checked. Example: skip 0
        // and three needed IDs check positions 0 to 4; with no needed IDs, positions 0 and 1 are
        // still checked.
        for (int _packCnt = m_SkipPacksToCheck; _packCnt < downloadList.Count + 2; _packCnt++)
		{
			if (_packCnt < m_CompletePackList.Count)
			{
                // Reset for every pack so that only this pack's own missing files count toward
                // _downloadCount.
                _hasMissingFilesToDownload = false;

                // A missing main file counts toward the download limit even when the ID is outside
                // 1 to 1999 and so is not queued, e.g. a pack with ID 0 and no file.
                if (!File.Exists(Application.persistentDataPath + "/packs/" + m_CompletePackList[_packCnt].m_PackID + ".xml"))
                {
                    if (m_CompletePackList[_packCnt].m_PackID > 0 && m_CompletePackList[_packCnt].m_PackID < 2000)
						m_MissingPackID.Add (m_CompletePackList[_packCnt].m_PackID.ToString ());


					// Set whether or not the ID was queued.
					_hasMissingFilesToDownload = true;
				}
		
				// The companion ID + 1000 is queued only when it lies in 0 to 1999, has no file,
				// and the store list contains a pack with that exact ID.
				int _offset = m_CompletePackList[_packCnt].m_PackID + 1000;
                
                if (!File.Exists(Application.persistentDataPath + "/packs/" + _offset + ".xml") &&
					_offset >= 0 &&
				    _offset < 2000)
				{
					bool _AlreadyExist = false;
					for(int _stepCount = 0; _stepCount < m_CompletePackList.Count; _stepCount++)
					{
						if (m_CompletePackList[_stepCount].m_PackID == _offset)
						{
							_AlreadyExist = true;
						}
					}
					
					if (_AlreadyExist)
					{
						m_MissingPackID.Add(_offset.ToString());
						
						_hasMissingFilesToDownload = true;
					}
				}
		
				// Only packs with at least one missing file count toward the limit; packs already
				// on disk do not use it up.
				if (_hasMissingFilesToDownload)
				{
					_downloadCount++;

					// With the default amount of 10 the limit is 7, so the loop stops after the
					// eighth pack with missing files; that pack's IDs are already queued by then.
					if (_downloadCount > m_DefaultDownloadAmount / 2 + 2)
						break;
				}
			}
		}
		Util.Log (this,"[ MISSING PICTURE PACKS: " + m_MissingPackID.Count + " ]");
		
		// Download state is reset only when there is something to fetch; with an empty list the
		// old flags stay, and PicturePackUpdates goes to its finish branch on the next pass.
		if (m_MissingPackID.Count > 0)
		{
			m_DownloadingNewPicturePacks = false;
			m_HaveWeGotNewOnlinePictures = false;
			m_MissingPackIDCounter = 0;	
		}
		else
		{	
			Util.Log (this,"No Missing Picture Packs");
		}

		// Read through the FinishedBuildingMissingIDList property; PicturePackUpdates sets it back
		// to false when a round ends.
		m_FinishedBuildingMissingIDList = true;
	}
	
	/// <summary>
	/// Called on every PicturePackUpdates pass while missing IDs remain. The first half starts a
	/// picture query for m_MissingPackID[m_MissingPackIDCounter] when no query is running; the
	/// second half, once the callback has set m_HaveWeGotNewOnlinePictures, saves the pack and
	/// moves the cursor on. The cursor must be below the list count on entry, which the caller
	/// ensures by checking m_FinishedDownloadingNewOnlinePictures.
	/// </summary>
	void DownloadandUpdatePicturePacks()
	{
		if (!m_DownloadingNewPicturePacks &&
			!m_FinishedDownloadingNewOnlinePictures)
		{
			m_DownloadingNewPicturePacks = true;
	
			// The stored strings come from int.ToString, so int.Parse gets back the original ID.
			CPackData _data = FindPack(int.Parse (m_MissingPackID[m_MissingPackIDCounter]));

			if (m_DataPackToSave != null)
				m_DataPackToSave.Clear();

			if (_data != null)
			{
				Util.Log (this,"Download Picture Pack: " + _data.m_PackID);
				m_DataPackToSave = null;
				m_DataPackToSave = new CPackData();
				m_DataPackToSave.m_PackID = _data.m_PackID;
				m_DataPackToSave.PackTitle = _data.PackTitle;
				m_DownloadingPackName = _data.GetCorrectTitleFromLanguage();
				m_DownloadingPackID = _data.m_PackID;
				LoadOnlinePicturesUsingPackID(m_DataPackToSave.m_PackID);
			}
			else
			{
				Util.Log (this,"Cannot Find Picture Pack: " + m_MissingPackID[m_MissingPackIDCounter]);
				m_DataPackToSave = new CPackData();
				m_DataPackToSave.m_PackID = int.Parse (m_MissingPackID[m_MissingPackIDCounter]);
				m_DownloadingPackName = "Cannot Get Name for Pack: " + m_MissingPackID[m_MissingPackIDCounter];
				LoadOnlinePicturesUsingPackID(m_DataPackToSave.m_PackID);
			}
		}
		
		// Checked in every call, including the one that started a query; normally the flag is
		// still false then, and the save happens on a later pass.
		if (m_HaveWeGotNewOnlinePictures)
		{	
			// Writes /packs/<id>.xml when the pack has pictures, which takes the ID off the
			// missing lists built later.
			SavePicturePack(ref m_DataPackToSave);
			
			m_DownloadingNewPicturePacks = false;
			m_HaveWeGotNewOnlinePictures = false;
			// Moves to the next missing ID; the next call starts its query because
			// m_DownloadingNewPicturePacks was just cleared.
			m_MissingPackIDCounter++;
			
			// Once every listed ID has been handled, the round is marked finished and
			// m_StartedActualPicturePacksDownload is cleared, so PicturePackUpdates builds a new
			// list on a later pass.
			if (m_MissingPackIDCounter >= m_MissingPackID.Count)
			{
				m_FinishedDownloadingNewOnlinePictures = true;
				m_StartedActualPicturePacksDownload = false;
				Game.Instance.Main.m_Map.UpdatePicturePackIcons();
				Util.Log(this,"Finished downloading new packs");
			}
		}
	}
	#endregion
	#region FASTEST TIMES
	/// <summary>
	/// Set by the query callback in LoadFastestTimesForPack when friend times arrive; screens poll
	/// it before reading FastestFriends.
	/// </summary>
	private bool m_FriendsBestTimesLoaded = false;
	public bool FriendsBestTimesLoaded
	{
		get { return m_FriendsBestTimesLoaded; }
	}
	
	/// <summary>
	/// Same as the friends flag, but for the player's own times in UserPerformance.
	/// </summary>
	private bool m_UserBestTimesLoaded = false;
	public bool UserBestTimesLoaded
	{
		get { return m_UserBestTimesLoaded; }
	}
	
	private List<CPerformance> m_UserPerformance = new List<CPerformance>();
	public List<CPerformance> UserPerformance
	{
		get { return m_UserPerformance; }
	}
	
	private List<CPerformance> m_FastestFriends = new List<CPerformance>();
	public List<CPerformance> FastestFriends
	{
		get { return m_FastestFriends; }
	}
	
	/// <summary>
	/// Use this to load the fastest times for a pack
	/// </summary>
	/// <param name="_user">Used to separate the user fastest times from the faceboook friends (True = user)</param>
	/// <param name="_packid">The pack ID to load</param>
	public void LoadFastestTimesForPack(bool _user, int _packid, int _maxcount = 100, bool _adduser = true)
	{
		// The user list is cleared only for a user request, while the friends list and its flag
		// are cleared on every call, including user requests.
		if (_user)
		{
			m_UserBestTimesLoaded = false;
			m_UserPerformance.Clear();
		}

		m_FriendsBestTimesLoaded = false;
		m_FastestFriends.Clear();
		
		List<string> _facebookid = new List<string>();
		if (!_user)
		{
			// Returns before any query when the player has no friends, so FriendsBestTimesLoaded
			// stays false for this call.
			if (CFacebookMain.Instance.FaceBook.FriendData.Count == 0)
				return;
			
			for(int _cnt = 0; _cnt < CFacebookMain.Instance.FaceBook.FriendData.Count; _cnt++)
			{
				_facebookid.Add(CFacebookMain.Instance.FaceBook.FriendData[_cnt].UserID);	
			}
			
			// With _adduser the player's own Facebook ID joins the friend IDs, so the friends
			// board also ranks the player.
			if (_adduser)
				_facebookid.Add(FB.UserId);
		}
		else
		{
			_facebookid.Add(FB.UserId);
		}
	
		// Asks for rows of this pack with exactly 12 lines whose facebookId is in the list,
		// ordered by time from fastest, and at most _maxcount rows (100 by default).
		m_ParseQuery = ParseObject.GetQuery("Performance")
		                         .WhereEqualTo("packId", _packid)
		                         .WhereEqualTo("lines", 12)
		                         .OrderBy ("time")
		                         .WhereContainedIn("facebookId",_facebookid)
		                         .Limit(_maxcount);
		// The callback fills the shared lists and only then sets the loaded flag, so a poller that
		// sees the flag finds complete lists.
		m_ParseQuery.FindAsync().ContinueWith(t =>
		                                      {
			// A failed query (no network) loads no times; the loaded flag below is still set for the screen waiting on it
			var objects = (t.IsFaulted || t.IsCanceled) ? new List<ParseObject>() : t.Result;
			
			string _name = string.Empty;
			string _firstname = string.Empty;
			string _facebookId = string.Empty;
			double _time = 0;
			int _lines = 0;
			
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;	
				
				CPerformance _performance = new CPerformance();
				m_ObjectData.TryGetValue<string>("name", out _name);
				m_ObjectData.TryGetValue<string>("first_name", out _firstname);
				m_ObjectData.TryGetValue<double>("time", out _time);
				m_ObjectData.TryGetValue<string>("facebookId", out _facebookId);
				m_ObjectData.TryGetValue<int>("lines", out _lines);
				
				Util.Log (this,"Fastest Times: " + _name + " : " + _time);
				
				_performance.Name = _name;
				_performance.FirstName = _firstname;
				_performance.Time = _time;
				_performance.FaceBookID = _facebookId;
				_performance.Lines = _lines;
				
				// The user list keeps every row, so one player can appear many times; the friends
				// list keeps only the first row per name, which is the fastest because the rows
				// arrive ordered by time, and it skips names shorter than 2 characters.
				if (_user)
				{
					m_UserPerformance.Add(_performance);
				}
				else
				{
					if (!DoesNameExistInArray(ref m_FastestFriends, _name) && _name.Length > 1)
						m_FastestFriends.Add(_performance);
				}
			}
			
			
			// The flag is set even when no rows came back, so a waiting screen can show an empty
			// board.
			if (_user)
			{
				m_UserBestTimesLoaded = true;
			}
			else
			{
				m_FriendsBestTimesLoaded = true;
			}
			
		});
	}
	#endregion
	#region PICTURE PACK DATA COUNT
	/// <summary>
	/// One entry per pack, added by CheckCompletePicturePackList and written out by
	/// SavePictureDataCount.
	/// </summary>
	public List<CPicturePackCountData> m_PicturePackCountData = new List<CPicturePackCountData>();
	
	/// <summary>
	/// Holds the picture count of one pack, with the pack ID kept as a string so it can go straight
	/// into the XML attribute.
	/// </summary>
	public class CPicturePackCountData
	{
		public int m_PictureCount = 0;
		public string m_PackID = string.Empty;
		public string m_PackTitle = string.Empty;
		
		public CPicturePackCountData()
		{
		}
	}
	
	/// <summary>
	/// The pack list that CheckCompletePicturePackList walks by m_PicturePackCounter; Start and
	/// ReadLocalStoreData clear it.
	/// </summary>
	public List<CPackData> m_TotalCompletePackList = new List<CPackData>();

	private int m_PicturePackCount;
	/// <summary>
	/// Set by the CountAsync callback in PicturePackCount and cleared once
	/// CheckCompletePicturePackList has stored the count.
	/// </summary>
	private bool m_WeHavePicturePackCount = false;
	
	/// <summary>
	/// True while a count query is out, so repeated polling does not send another one for the same
	/// pack.
	/// </summary>
	private bool m_HaveWeAskedForCount = false;
	/// <summary>
	/// Index into m_TotalCompletePackList of the pack being counted; it moves on by one after each
	/// stored count.
	/// </summary>
	private int m_PicturePackCounter;
	private bool m_StopGrabbingPictureDataCount = false;
	public bool StopGrabbingPictureDataCount
	{
		get { return m_StopGrabbingPictureDataCount; }
	}
	
	/// <summary>
	/// Meant to be polled repeatedly: the first call sends a count query for the pack at
	/// m_PicturePackCounter, and a later call, after the callback has set m_WeHavePicturePackCount,
	/// stores that count and moves on. The counter must stay below m_TotalCompletePackList.Count,
	/// because the index is used without a check.
	/// </summary>
	public void CheckCompletePicturePackList()
	{
		// Only one count query is out at a time, because both flags are cleared together after the
		// result is stored.
		if (!m_HaveWeAskedForCount)
		{
			PicturePackCount(m_TotalCompletePackList[m_PicturePackCounter].m_PackID);
			m_HaveWeAskedForCount = true;
		}
		
		// Example: a pack at index 3 with 40 pictures adds an entry with its ID, its title and
		// count 40, and the next call asks about index 4.
		if (m_WeHavePicturePackCount)
		{		
			CPicturePackCountData _data = new CPicturePackCountData();
			_data.m_PackID = m_TotalCompletePackList[m_PicturePackCounter].m_PackID.ToString();
			_data.m_PackTitle = m_TotalCompletePackList[m_PicturePackCounter].PackTitle;
			_data.m_PictureCount = m_PicturePackCount;
			m_PicturePackCountData.Add (_data);
			
			Util.Log (this," ** [ PACK: " + m_PicturePackCounter.ToString() + " / " + m_TotalCompletePackList.Count.ToString() + " / " + m_PicturePackCount.ToString() + " Pictures ] **");
			
			m_WeHavePicturePackCount = false;
			m_HaveWeAskedForCount = false;
			m_PicturePackCounter++;
		}
	}
	/// <summary>
	/// Counts the Pictures rows with this packId and passes the number to the polling side through
	/// m_PicturePackCount and m_WeHavePicturePackCount.
	/// </summary>
	public void PicturePackCount(int _packId)
	{
		m_PictureQuery = ParseObject.GetQuery("Pictures")
			.WhereEqualTo("packId", _packId);
		
		m_PictureQuery.CountAsync().ContinueWith(t =>
	    {
			m_PicturePackCount = t.Result;
			m_WeHavePicturePackCount = true;
	    });
	}
	
	/// <summary>
	/// Writes a picturepack root with a packCount attribute and one picture element per collected
	/// entry, holding packId, packTitle and pictureCount.
	/// </summary>
	public void SavePictureDataCount()
	{
		string _path = "e:/temp/picturepackdatacount.xml";
		
		XmlDocument _document = new XmlDocument();
		XmlNode _root = _document.CreateNode(XmlNodeType.Element, "picturepack", null);
		_document.AppendChild(_root);
		XmlAttribute _attrCount = _document.CreateAttribute("packCount");
		_attrCount.Value = m_PicturePackCountData.Count.ToString();
		_root.Attributes.Append (_attrCount);
		for (int _cnt = 0; _cnt < m_PicturePackCountData.Count; _cnt++)
		{	
			XmlNode _child = _document.CreateNode(XmlNodeType.Element, "picture", null);
			_root.AppendChild(_child);
			
			XmlAttribute _packId = _document.CreateAttribute("packId");
			_packId.Value = m_PicturePackCountData[_cnt].m_PackID;
			
			_child.Attributes.Append (_packId);
			
			XmlAttribute _packTitle = _document.CreateAttribute("packTitle");
			_packTitle.Value = m_PicturePackCountData[_cnt].m_PackTitle;
			
			_child.Attributes.Append (_packTitle);
			
			XmlAttribute _count = _document.CreateAttribute("pictureCount");
			_count.Value = m_PicturePackCountData[_cnt].m_PictureCount.ToString();
			
			_child.Attributes.Append (_count);
		}

		_document.Save(_path);
	}
	#endregion
	#region CPARSE SCRIPT STUFF
	
    /// <summary>
    /// Use this to reset the PackData class
    /// </summary>
    public void ResetPackData()
    {
		// Clear out any old data
		m_PackData.Clear();
		
		// With a map selection, the working pack takes the selected pack's title, ID and offset;
		// without one, only the clear above happens.
		if (Game.Instance.Main.m_Map.SelectedPack != null)
		{
			m_PackData.PackTitle = Game.Instance.Main.m_Map.SelectedPack.PackTitle;
			m_PackData.m_PackID = Game.Instance.Main.m_Map.SelectedPack.m_PackID;
			m_PackData.m_PackIDOffset = Game.Instance.Main.m_Map.SelectedPack.m_PackIDOffset;
			Debug.LogWarning(m_PackData.m_PackID);
		}
	}
    
	/// <summary>
	/// Use this ot load an pictures for the selected pack
	/// </summary>
	public void LoadPictureData()
	{
		// Clears the working pack first, so pictures from the last pack do not mix with the new
		// one.
		ResetPackData();
		
		// Both loaders set the flag back to true once they finish; an embedded pack that yields no
		// allowed pictures falls back to the downloaded file in the persistent /packs folder.
		m_HasDataLoaded = false;
		Util.Log (this,"Start Scanning for Picture Data");

		// Try and load picture pack from resource
		if (!LoadEmbeddedPicturePacks(m_PackData.m_PackID) || m_PackData.PictureData.Count == 0)
		{
			// We now need to try and load a picture pack from the apps documents folder
			if (!LoadOfflinePicturesFromDevice(m_PackData.m_PackID))
			{
				Util.Log (this,"Missing Picture Pack");
			}
		}
    }
		
    // Use this to determin if there are any pictures for a given pack id
    public bool AnyPicturesForPack(int _packid)
    {
		bool _doWeHaveData = false;
        bool _doWeHaveData2 = false;
        
        // Check resources
        TextAsset _textAsset = (TextAsset)Resources.Load("data/" + _packid.ToString(), typeof(TextAsset));
		if (_textAsset != null)
		{
			_doWeHaveData = true;
		}

        // The file is read only for its root count attribute, which SavePicturePack writes; the
        // picture elements themselves are not counted.
        if (File.Exists(Application.persistentDataPath + "/packs/" + _packid + ".xml"))
        {
            XmlDocument _document = new XmlDocument();
            _document.Load(Application.persistentDataPath + "/packs/" + _packid + ".xml");
            if (_document != null)
            {
                XmlNode _root = _document.SelectSingleNode("picturepack");
                if (_root != null)
                {
                    // int.Parse throws when the count attribute is missing or not a number, and a
                    // missing attribute throws before that.
                    int _count = int.Parse(_root.Attributes["count"].InnerText);
                    if (_count >= 30)
                    {
                        _doWeHaveData2 = true;
                    }
                }
            }
        }

        if (_doWeHaveData2 || _doWeHaveData)
        {
            return true;
        }

        return false;
    }
	
	/// <summary>
	/// Decides only from whether /packs/&lt;id&gt;.xml exists: with a file, Error is cleared and
	/// DoWeHavePictureData set; without one, Error is set and DoWeHavePictureData is left as it
	/// was.
	/// </summary>
	private void ReadAndCheckLocalPictureDataForPictureCount (CPackData _pack)
	{
        if (File.Exists(Application.persistentDataPath + "/packs/" + _pack.m_PackID + ".xml"))
        {
            _pack.Error = false;
            _pack.DoWeHavePictureData = true;
        }
        else
            _pack.Error = true;
	}

	/// <summary>
	/// Returns one picture from a downloaded pack file with only its image bytes filled in: the
	/// child at index 50 when the pack has more than 50 pictures, else the first child. Returns
	/// null when the file or its picturepack root is missing.
	/// </summary>
	public CPictureData LoadPictureFromPack(int _packId)
	{
        if (File.Exists(Application.persistentDataPath + "/packs/" + _packId + ".xml"))
        {
            XmlDocument _document = new XmlDocument();
            _document.Load(Application.persistentDataPath + "/packs/" + _packId + ".xml");

			if (_document != null)
            {
                XmlNode _root = _document.SelectSingleNode("picturepack");
                
				if (_root != null)
                {
					// Example: 120 pictures return the 51st child; exactly 50 pictures return the
					// first one, since index 50 would be out of range.
					int _randomId = 50;
					int _count = _root.ChildNodes.Count;
					
					if (_count <= 50)
						_randomId = 0;
					
					CPictureData _data = new CPictureData();
					// The file stores each image as base64 text in pictureData, which
					// SavePicturePack writes with Convert.ToBase64String.
					_data.PictureData = Convert.FromBase64String(_root.ChildNodes[_randomId].Attributes["pictureData"].InnerText);
					
					return _data;
                }
            }
        }

		return null;	
	}
    
    /// <summary>
	/// Loads the offline pictures from an umpacked pack
	/// </summary>
	/// <returns><c>true</c>, if offline pictures from device was loaded, <c>false</c> otherwise.</returns>
	public bool LoadOfflinePicturesFromDevice(int _packid)
	{
		// Reads /packs/<id>.xml and appends each picture that passes IsPictureAllowed to
		// m_PackData together with its translations. It returns true whenever the file exists,
		// even if no picture passed; every attribute listed below must be present, because a
		// missing one throws.
		Util.Log (this,string.Empty);	
		
        // Check the divice for anything
        if (File.Exists(Application.persistentDataPath + "/packs/" + _packid + ".xml"))
        {
            XmlDocument _document = new XmlDocument();
            _document.Load(Application.persistentDataPath + "/packs/" + _packid + ".xml");

            if (_document != null)
            {
                XmlNode _root = _document.SelectSingleNode("picturepack");
                if (_root != null)
                {
                    int _level = 0;
                    string _en_gb = string.Empty;
                    string _en_us = string.Empty;
                    string _fr = string.Empty;
                    string _it = string.Empty;
                    string _es = string.Empty;
                    string _de = string.Empty;
                    string _nb = string.Empty;
                    string _sv = string.Empty;

                    // The child order of the file becomes the order of pictures in m_PackData.
                    for (int _cnt = 0; _cnt < _root.ChildNodes.Count; _cnt++)
                    {
                        _level = int.Parse(_root.ChildNodes[_cnt].Attributes["level"].InnerText);
                        _en_gb = _root.ChildNodes[_cnt].Attributes["en_gb"].InnerText;
                        _en_us = _root.ChildNodes[_cnt].Attributes["en_us"].InnerText;
                        _fr = _root.ChildNodes[_cnt].Attributes["fr"].InnerText;
                        _it = _root.ChildNodes[_cnt].Attributes["it"].InnerText;
                        _es = _root.ChildNodes[_cnt].Attributes["es"].InnerText;
                        _de = _root.ChildNodes[_cnt].Attributes["de"].InnerText;
                        _nb = _root.ChildNodes[_cnt].Attributes["nb"].InnerText;
                        _sv = _root.ChildNodes[_cnt].Attributes["sv"].InnerText;

                        // The filter sees the names in every language; AddPicture gets only the
                        // level and the en_gb name, and the other languages are set on the new
                        // entry afterwards.
                        if (m_PackData.IsPictureAllowed(_en_gb, _fr, _it, _es, _de, _nb, _sv, _en_us))
                        {
                            CPictureData _data = m_PackData.AddPicture(_level, _en_gb);
                            _data.PictureData = Convert.FromBase64String(_root.ChildNodes[_cnt].Attributes["pictureData"].InnerText);
                            // The translations go onto the most recently added entry, which is the
                            // picture just read.
                            if (m_PackData.PictureData.Count > 0)
                            {
                                CPictureData _pictureLanguageData = m_PackData.PictureData[m_PackData.PictureData.Count - 1];
                                _pictureLanguageData.FR = _fr;
                                _pictureLanguageData.IT = _it;
                                _pictureLanguageData.ES = _es;
                                _pictureLanguageData.DE = _de;
                                _pictureLanguageData.SV = _sv;
                                _pictureLanguageData.NB = _nb;
                                _pictureLanguageData.ENUS = _en_us;
                            }
                        }
                    }
                }
            }

            // Marks data as loaded even when the file had no picturepack root and so added
            // nothing.
            m_HasDataLoaded = true;
			return true;
        }

		// No data file and no data in script packages - This is an error
		Util.Log (this,"Missing Offline Picture Pack from Device: " + _packid);
		return false;
	}
	/// <summary>
	/// Loads the embedded picture packs.
	/// </summary>
	/// <returns>The embedded picture packs.</returns>
	public bool LoadEmbeddedPicturePacks(int _packid)
	{
		// Loads the pack from the Resources text asset data/<id> into m_PackData in the same way
		// as the file loader. A missing asset still sets m_HasDataLoaded but returns false, so
		// LoadPictureData falls back to the downloaded file.
		Util.Log (this,string.Empty);
		TextAsset _textAsset = (TextAsset)Resources.Load("data/" + _packid.ToString(), typeof(TextAsset));

        // Returning false here is what makes LoadPictureData try the device copy.
        if (_textAsset == null)
		{
			m_HasDataLoaded = true;
			Util.Log (this,"Missing Embedded Picture Pack: " + _packid);
			return false;
		}
		
		MemoryStream _memory  = new MemoryStream(_textAsset.bytes);
		XmlTextReader _reader = new XmlTextReader(_memory);
		XmlDocument   _doc    = new XmlDocument();
		_doc.Load(_reader);

        // Reader the embedded root node
        XmlNode _node = _doc.SelectSingleNode("picturepack");
        if (_node != null)
        {
            int _level = 0;
            string _en_gb = string.Empty;
            string _fr = string.Empty;
            string _it = string.Empty;
            string _es = string.Empty;
            string _de = string.Empty;
            string _sv = string.Empty;
            string _nb = string.Empty;
            string _en_us = string.Empty;   
            
            for (int _cnt = 0; _cnt < _node.ChildNodes.Count; _cnt++)
            {
                _level = int.Parse(_node.ChildNodes[_cnt].Attributes["level"].InnerText);
                _en_gb = _node.ChildNodes[_cnt].Attributes["en_gb"].InnerText;
                _fr = _node.ChildNodes[_cnt].Attributes["fr"].InnerText;
                _it = _node.ChildNodes[_cnt].Attributes["it"].InnerText;
                _es = _node.ChildNodes[_cnt].Attributes["es"].InnerText;
                _de = _node.ChildNodes[_cnt].Attributes["de"].InnerText;

                // Unlike the file loader, the embedded data may leave out sv, nb and en_us, so
                // these are read only when present.
                if (_node.ChildNodes[_cnt].Attributes["sv"] != null)
                    _sv = _node.ChildNodes[_cnt].Attributes["sv"].InnerText;

                if (_node.ChildNodes[_cnt].Attributes["nb"] != null)
                    _nb = _node.ChildNodes[_cnt].Attributes["nb"].InnerText;

                if (_node.ChildNodes[_cnt].Attributes["en_us"] != null)
                    _en_us = _node.ChildNodes[_cnt].Attributes["en_us"].InnerText;
                
                // The same language filter as the file and online loaders, so all three sources
                // keep the same pictures.
                if (m_PackData.IsPictureAllowed(_en_gb, _fr, _it, _es, _de, _nb, _sv, _en_us))
                {
                    CPictureData _data = m_PackData.AddPicture(_level, _en_gb);
                    _data.PictureData = Convert.FromBase64String(_node.ChildNodes[_cnt].Attributes["pictureData"].InnerText);
                    if (m_PackData.PictureData.Count > 0)
                    {
                        CPictureData _pictureLanguageData = m_PackData.PictureData[m_PackData.PictureData.Count - 1];
                        _pictureLanguageData.FR = _fr;
                        _pictureLanguageData.IT = _it;
                        _pictureLanguageData.ES = _es;
                        _pictureLanguageData.DE = _de;
                        _pictureLanguageData.SV = _sv;
                        _pictureLanguageData.NB = _nb;
                        _pictureLanguageData.ENUS = _en_us;
                    }
                }
            }
        }

		_memory.Close();
		_reader.Close();
		
		// Returns true even when the root is missing; LoadPictureData also checks the picture
		// count to decide whether to fall back.
		m_HasDataLoaded = true;
		return true;
	}
	
	/// <summary>
	/// Starts an async query for every Pictures row of the pack and fills m_DataPackToSave, not
	/// m_PackData, with the allowed pictures; when it is done it sets m_HaveWeGotNewOnlinePictures
	/// for the polling download code. The caller must create m_DataPackToSave first, because the
	/// callback writes into it.
	/// </summary>
	public void LoadOnlinePicturesUsingPackID(int _packid)
	{
		// The query object is kept in a shared field that each new query overwrites; the callback
		// itself does not read it.
		m_PictureQuery = ParseObject.GetQuery("Pictures")
			.WhereEqualTo("packId", _packid);
		// Runs when the backend replies; the filter still uses m_PackData's IsPictureAllowed even
		// though the pictures go into the download pack.
		m_PictureQuery.FindAsync().ContinueWith(temp =>
        {
			if (temp.IsFaulted || temp.IsCanceled)
			{
				// Nothing is saved for the pack, so a later check asks for it again
				Debug.LogError("Picture query failed for pack: " + _packid);
				m_HaveWeGotNewOnlinePictures = true;
				return;
			}

			IEnumerable<ParseObject> obj = temp.Result;
			
            // With no rows the flag is set here and again after the empty loop; the poller then
            // saves an empty pack, which writes no file.
            if (obj.Count() == 0)
            {
				Debug.LogError("Found NO RESULTS!");
				m_HaveWeGotNewOnlinePictures = true;
            }
			
			string _en_gb = string.Empty;
			int _level = 0;
			string _fr = string.Empty;
			string _it = string.Empty;
			string _es = string.Empty;
			string _de = string.Empty;
			string _sv = string.Empty;
			string _nb = string.Empty;
			string _en_us = string.Empty;
			
            foreach (var data in obj)
            {
				ParseObject m_ObjectData = data;
				
				// Get, unlike TryGetValue, needs the en_gb and level fields to exist; the
				// translations are optional.
				_en_gb = m_ObjectData.Get<string>("en_gb");
			 	_level = m_ObjectData.Get<int>("level");
			 	m_ObjectData.TryGetValue("fr",out _fr);
                m_ObjectData.TryGetValue("it", out _it);
                m_ObjectData.TryGetValue("es", out _es);
                m_ObjectData.TryGetValue("de", out _de);
                m_ObjectData.TryGetValue("sv", out _sv);
                m_ObjectData.TryGetValue("nb", out _nb);
                m_ObjectData.TryGetValue("en_us", out _en_us);
                
                // Example: a row rejected by the filter is logged and left out, so the saved file
                // and its count attribute cover only the allowed pictures.
                if (m_PackData.IsPictureAllowed(_en_gb, _fr, _it, _es, _de, _nb, _sv, _en_us))
                {
					CPictureData _data = m_DataPackToSave.AddPicture(_level, _en_gb);
					_data.PictureData = m_ObjectData.Get<byte[]>("pictureData");
					
					CPictureData _pictureLanguageData = m_DataPackToSave.PictureData[m_DataPackToSave.PictureData.Count - 1];
					_pictureLanguageData.FR = _fr;
					_pictureLanguageData.IT = _it;
					_pictureLanguageData.ES = _es;
					_pictureLanguageData.DE = _de;
					_pictureLanguageData.SV = _sv;
					_pictureLanguageData.NB = _nb;
					_pictureLanguageData.ENUS = _en_us;
                }
                else
                {
                    Debug.LogError("Picture not allowed");
                }
            }
			
			// Set only after every row is added, so the poller never saves a half-filled pack.
			m_HaveWeGotNewOnlinePictures = true;	
        });
	}
	#endregion
	#region WORLDBEST
	private bool m_WorldBestScoresLoaded = false;
	public bool WorldBestScoresLoaded
	{
		get { return m_WorldBestScoresLoaded; }
	}
	
	private List<CPerformance> m_WorldsBest = new List<CPerformance>();
	public List<CPerformance> WorldsBest
	{
		get { return m_WorldsBest; }	
	}
	
	private List<CPerformance> m_WorldsMonthlyBest = new List<CPerformance>();
	public List<CPerformance> WorldsMonthlyBest
	{
		get { return m_WorldsMonthlyBest; }	
	}
	
	/// <summary>
	/// Rebuilds WorldsMonthlyBest from WorldsBest, keeping the entries whose creation date falls in
	/// the same month and year as the device clock; entries with an empty date are skipped.
	/// </summary>
	public void UpdateMonthlyBest()
	{
		m_WorldsMonthlyBest.Clear();
		
		DateTime _today = DateTime.Now;
		int _month = _today.Month;
		int _year = _today.Year;
	
		for (int _cnt = 0; _cnt < m_WorldsBest.Count; _cnt++)
		{
			// DateCreated is the text of the backend creation time, so DateTime.Parse reads it
			// back with the same device culture that wrote it.
			if (m_WorldsBest[_cnt].DateCreated.Length > 0)
			{
				DateTime _performanceDate = DateTime.Parse(m_WorldsBest[_cnt].DateCreated);	
				
				if (_performanceDate.Month == _month &&	_performanceDate.Year == _year)
				{
					m_WorldsMonthlyBest.Add (m_WorldsBest[_cnt]);
				}
			}
		}
	}
	
	/// <summary>
	/// Loads the top times for a pack from all players into WorldsBest, one entry per name, then
	/// fills WorldsMonthlyBest from it inline and sets WorldBestScoresLoaded last.
	/// </summary>
	public void LoadWorldBestForPack(int _packid, int _maxcount = 100)
	{
		m_WorldBestScoresLoaded = false;
		Util.Log (this,"Start Loading World Best");
		m_WorldsBest.Clear();
		
		// Rows with an empty name are excluded by the server; the others must have exactly 12
		// lines and come back fastest first, at most _maxcount of them.
		m_ParseQuery = ParseObject.GetQuery("Performance")
		                           .WhereEqualTo("packId", _packid)
		                           .WhereNotEqualTo("name", string.Empty)
								   .OrderBy ("time")
		                           .Limit(_maxcount)
		                           .WhereEqualTo ("lines", 12);
			
		m_ParseQuery.FindAsync().ContinueWith(t =>
		                                      {
			// A failed query (no network) loads no times; the loaded flag below is still set for the screen waiting on it
			var objects = (t.IsFaulted || t.IsCanceled) ? new List<ParseObject>() : t.Result;
			
			string _name = string.Empty;
			string _firstname = string.Empty;
			double _time = 0;
			int _lines = 0;
			
			string _facebookId = string.Empty;
			
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;	
				
				CPerformance _performance = new CPerformance();
				
				m_ObjectData.TryGetValue<string>("name", out _name);
				m_ObjectData.TryGetValue<string>("first_name", out _firstname);
				m_ObjectData.TryGetValue<double>("time", out _time);
				m_ObjectData.TryGetValue<int>("lines", out _lines);
				m_ObjectData.TryGetValue<string>("facebookId", out _facebookId);
				
				_performance.Name = _name;
				_performance.FirstName = _firstname;
				_performance.Time = _time;
				_performance.Lines = _lines;
				// Stored as text so that UpdateMonthlyBest and the loop below can parse it back
				// into a date.
				_performance.DateCreated = m_ObjectData.CreatedAt.ToString();
				_performance.FaceBookID = _facebookId;
				
				// Since rows arrive fastest first, the first row per name is that player's best;
				// names shorter than 2 characters are dropped.
				if (!DoesNameExistInArray(ref m_WorldsBest, _name) && _name.Length > 1)
					m_WorldsBest.Add(_performance);
			}

			// Same filter as UpdateMonthlyBest, without the empty-date check, because every entry
			// here got its date from CreatedAt.
			m_WorldsMonthlyBest.Clear();
		
			DateTime _today = DateTime.Now;
			int _month = _today.Month;
			int _year = _today.Year;
		
			for (int _cnt = 0; _cnt < m_WorldsBest.Count; _cnt++)
			{
				DateTime _performanceDate = DateTime.Parse(m_WorldsBest[_cnt].DateCreated);	
		
				if (_performanceDate.Month == _month &&	_performanceDate.Year == _year)
				{	
					m_WorldsMonthlyBest.Add (m_WorldsBest[_cnt]);
				}
			}
			
			m_WorldBestScoresLoaded = true;
		});
	}
	#endregion
	#region CPARSE SCRIPT STUFF
	/// <summary>
	/// Set true by the store query callback once the online store list has been fetched.
	/// </summary>
	private bool m_AllowPicturePackDownloads = false;
	public bool AllowPicturePackDownloads
	{
		get { return m_AllowPicturePackDownloads; }
	}
	
	/// <summary>
	/// Starts true, so the first Update reads the store at once; the store query callback sets it
	/// again so that the next Update rereads the freshly saved store.xml.
	/// </summary>
	private bool m_ForceStoreReload = true;	
	private bool m_HaveWeReadEmbeddedStore = false;
	private bool m_HaveWeReadLocalStore = false;
	/// <summary>
	/// Cleared by the store query callback once its reply has been handled.
	/// </summary>
	private bool m_AreWeDownloadingStoreUpdate = false;
	/// <summary>
	/// Seconds between store refreshes in DownloadStoreData.
	/// </summary>
	private float storeDownloadCheckTime = 60f;

	/// <summary>
	/// Waits one frame, then for each pack in the store list marks picture data as present when an
	/// embedded resource data/&lt;id&gt; exists, and otherwise checks the downloaded file. Last,
	/// CalculatedLevel is set to list position + 1, replacing the values ReadFromRootNode worked
	/// out; e.g. the third entry gets 3.
	/// </summary>
	private System.Collections.IEnumerator ProcessPackForErrorsCallback()
    {
		Util.Log (this,string.Empty);	
		yield return null;
		
		TextAsset _textAsset = (TextAsset)Resources.Load ("data/store", typeof(TextAsset));
		
		// Without an embedded store asset the whole check is skipped, and the packs keep the Error
		// state ReadFromRootNode gave them.
		if (_textAsset == null)
			yield break;

		for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
		{
			_textAsset = (TextAsset)Resources.Load ("data/" + m_CompletePackList[_cnt].m_PackID.ToString(), typeof(TextAsset));
			
			// Check embedded first as we want a copy in resources to say its the latest version
			if (_textAsset != null)
			{
                m_CompletePackList[_cnt].DoWeHavePictureData = true;
				m_CompletePackList[_cnt].Error = false;
			}
			else
			{
				// Packs not built into the app count as present only if a download saved
				// /packs/<id>.xml.
				ReadAndCheckLocalPictureDataForPictureCount(m_CompletePackList[_cnt]);
			}
		}
		
		// Runs after the list order is final, so positions match what the map shows, including a
		// pack moved to the front by ForcePackIDToStart.
		for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
		{
			m_CompletePackList[_cnt].CalculatedLevel = _cnt + 1;
		}
		
		Util.Log (this,"Finished Processing Pack For Errors");
	}

    /// <summary>
    /// Turns each child element of a store root into a CPackData and appends it to
    /// m_CompletePackList without clearing, so callers clear first when they want a fresh list.
    /// Every listed attribute is required, because int.Parse and InnerText throw on missing ones.
    /// Packs are added only when CLocalization exists and the pack lists the current language, and
    /// the list is then sorted by Level.
    /// </summary>
    void ReadFromRootNode(XmlNode _node)
    {
        if (_node != null)
        {
            // Counts only normal packs (ID 0 to 999), including ones left out for language.
            // Example: normal packs 3, 7 and 9 where 7 is filtered out give pack 3 level 1 and
            // pack 9 level 3.
            int _calculatedLevel = 1;
            for (int _cnt = 0; _cnt < _node.ChildNodes.Count; _cnt++)
            {
                CPackData _pack = new CPackData();
                // Starts in the error state; ProcessPackForErrorsCallback clears it once picture
                // data is found.
                _pack.Error = true;
                _pack.Embedded = true;
                _pack.Level = int.Parse(_node.ChildNodes[_cnt].Attributes["level"].InnerText);
                _pack.Order = int.Parse(_node.ChildNodes[_cnt].Attributes["order"].InnerText);
                _pack.Booster = int.Parse(_node.ChildNodes[_cnt].Attributes["booster"].InnerText);
                _pack.m_PackID = int.Parse(_node.ChildNodes[_cnt].Attributes["packId"].InnerText);
                _pack.InitialTime = int.Parse(_node.ChildNodes[_cnt].Attributes["timeGiven"].InnerText);
                _pack.m_frTitle = _node.ChildNodes[_cnt].Attributes["fr_title"].InnerText;
                _pack.m_deTitle = _node.ChildNodes[_cnt].Attributes["de_title"].InnerText;
                _pack.m_enTitle = _node.ChildNodes[_cnt].Attributes["en_title"].InnerText;
                _pack.m_enusTitle = _node.ChildNodes[_cnt].Attributes["enus_title"].InnerText;
                _pack.m_esTitle = _node.ChildNodes[_cnt].Attributes["es_title"].InnerText;
                _pack.m_itTitle = _node.ChildNodes[_cnt].Attributes["it_title"].InnerText;
                _pack.m_nbTitle = _node.ChildNodes[_cnt].Attributes["nb_title"].InnerText;
                _pack.m_svTitle = _node.ChildNodes[_cnt].Attributes["sv_title"].InnerText;
                _pack.m_LanguagesAvailable = _node.ChildNodes[_cnt].Attributes["languageAvailable"].InnerText;
                _pack.PackTitle = _node.ChildNodes[_cnt].Attributes["title"].InnerText;

                // Without a localization instance, no pack from this root is added to the list.
                if (CLocalization.Instance != null)
                {
                    // Level 0 becomes 10000, so such packs sort after every numbered level.
                    if (_pack.Level == 0)
                    {
                        _pack.Level = 10000;
                    }

                    // Companion packs (ID 1000 to 1999) get level 9999, which sorts them after the
                    // normal levels but before the level 0 packs.
                    if (_pack.m_PackID >= 1000 && _pack.m_PackID < 2000)
                    {
                        _pack.Level = 9999;
                    }

                    // Only packs whose languageAvailable text includes the current language reach
                    // the list and the timer table.
                    if (CLocalization.Instance.IsCurrentLanguageWithinList(_pack.m_LanguagesAvailable))
                    {
                        _pack.CalculatedLevel = _calculatedLevel;
                        m_CompletePackList.Add(_pack);

                        // A pack without an entry in the level timer table gets one with the
                        // store's timeGiven; an existing entry has its time replaced by that
                        // value.
                        CLevelTime _levelTime = GetLevelTime(_pack.m_PackID);

                        // Check if the level times have been overridden - if it can be found we know the time has been overridden so cannot be changed!
                        if (_levelTime == null)
                        {
                            CLevelTime _newLevelTime = new CLevelTime();
                            _newLevelTime.m_PackID = _pack.m_PackID;
                            _newLevelTime.m_Time = _pack.InitialTime;

                            CMetaData.Instance.m_LevelTimerOverride.m_IGNORE_TimesFromFile.Add(_newLevelTime);
                        }
                        else
                        {
                            _levelTime.m_Time = _pack.InitialTime;
                        }
                    }

                    // Packs outside 0 to 999 take their adjusted Level as CalculatedLevel, which
                    // replaces the counter value set above for packs that were added.
                    if (_pack.m_PackID >= 0 && _pack.m_PackID < 1000)
                    {
                        _calculatedLevel++;
                    }
                    else
                    {
                        _pack.CalculatedLevel = _pack.Level;
                    }
                }
			}
		}
        
		// List.Sort is not stable, so packs with equal Level, such as all the 9999 companions, may
		// not keep their file order.
		m_CompletePackList.Sort(delegate(CPackData emp1, CPackData emp2){ return emp1.Level.CompareTo(emp2.Level); });     
    }

    /// <summary>
    /// Returns the first timer entry with this pack ID, or null, from the shared table in
    /// CMetaData.
    /// </summary>
    CLevelTime GetLevelTime(int _packID)
    {
        for (int _cnt = 0; _cnt < CMetaData.Instance.m_LevelTimerOverride.m_IGNORE_TimesFromFile.Count; _cnt++)
        {
            if (CMetaData.Instance.m_LevelTimerOverride.m_IGNORE_TimesFromFile[_cnt].m_PackID == _packID)
            {
                return CMetaData.Instance.m_LevelTimerOverride.m_IGNORE_TimesFromFile[_cnt];
            }
        }

        return null;
    }

    bool DoesTitleAlreadyExist (string _title)
    {
        for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
        {
            if (m_CompletePackList[_cnt].PackTitle.IndexOf (_title, StringComparison.OrdinalIgnoreCase) != -1 &&
                m_CompletePackList[_cnt].PackTitle.Length == _title.Length)
            {
                return true;
            }
        }

        return false;
    }

	/// <summary>
	/// Reads the embedded store data
	/// </summary>
	public void ReadEmbeddedStoreData()
	{
		// Appends the embedded store list to whatever is already in m_CompletePackList; if the
		// asset is missing, nothing changes and the read-done flag stays false.
		Util.Log (this,string.Empty);
		
		TextAsset _textAsset = (TextAsset)Resources.Load ("data/store", typeof(TextAsset));
		
		if (_textAsset == null)
			return;
				
		MemoryStream _memory  = new MemoryStream(_textAsset.bytes);
		XmlTextReader _reader = new XmlTextReader(_memory);
		XmlDocument   _doc    = new XmlDocument();
		_doc.Load(_reader);

        // We now need to loop through the pack and only show what is relevant to the current language for the pack menu, also store the title correctly!
        XmlNode _root = _doc.SelectSingleNode("store");
        if (_root != null)
        {
            ReadFromRootNode(_root);
        }

		_reader.Close();
		_memory.Close();
		
		// The pack count read here serves as the store size until the online count arrives.
		m_MaxStoreDataCount = m_CompletePackList.Count;
		
		m_HaveWeReadEmbeddedStore = true;
	}

	/// <summary>
	/// Reads the local store data
	/// </summary>
	public void ReadLocalStoreData()
	{
        // If store.xml exists, both pack lists are cleared and rebuilt from it, replacing any
        // embedded entries; without the file the list stays as it is. In both cases the read-done
        // flag is set and the start pack is moved to the front.
        Util.Log(this, string.Empty);


		XmlDocument _document = new XmlDocument();
	 	if (File.Exists(Application.persistentDataPath + "/store.xml"))
        {
            _document.Load(Application.persistentDataPath + "/store.xml");
            if (_document != null)
            {
                // Clearing happens only once the file has been loaded, so a missing file keeps the
                // embedded list in place.
                m_CompletePackList.Clear();
                m_TotalCompletePackList.Clear();

                XmlNode _root = _document.SelectSingleNode("store");
                if (_root != null)
                {
                    ReadFromRootNode(_root);
                }
                else
                {
                    Util.Log(this, "Root is NULL");
                }
            }
        }

        m_MaxStoreDataCount = m_CompletePackList.Count;
        m_HaveWeReadLocalStore = true;

        // Moving the start pack to index 0 changes what IsFirstPack, GetPreviousPack and the
        // positions in ProcessPackForErrorsCallback see.
        ForcePackIDToStart(CMetaData.Instance.PackIDAtStart);
	}

    /// <summary>
    /// Moves the first pack with this ID to index 0 and keeps the others in order; e.g. IDs [5, 9,
    /// 12] with 12 become [12, 5, 9]. An unknown ID leaves the list unchanged.
    /// </summary>
    void ForcePackIDToStart(int _packId)
    {
        for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
        {
            if (m_CompletePackList[_cnt].m_PackID == _packId)
            {
                CPackData _packToMove = m_CompletePackList[_cnt];
                m_CompletePackList.RemoveAt (_cnt);
                m_CompletePackList.Insert(0, _packToMove);
                return;
            }
        }
    }

	/// <summary>
	/// The coroutine runs up to its first yield now and checks the packs on the next frame.
	/// </summary>
	public void ProcessPackForErrors()
	{
		StartCoroutine (ProcessPackForErrorsCallback());
	}
	
	/// <summary>
	/// Save the pack data to local storage
	/// </summary>
	public void SaveLocalStoreData(List<CPackData> _packdata)
	{
		// Writes store.xml with one pack element per entry, using attribute names that
		// ReadFromRootNode reads back. m_LocalStoreDataPath is set in the first Update, so this
		// must not run before then.
		Util.Log (this,m_LocalStoreDataPath);	
		XmlDocument _document = new XmlDocument();
		XmlNode _root = _document.CreateNode(XmlNodeType.Element, "store", null);
		_document.AppendChild(_root);
		
		for (int _cnt = 0; _cnt < _packdata.Count; _cnt++)
		{
			XmlNode _child = _document.CreateNode(XmlNodeType.Element, "pack", null);
			_root.AppendChild(_child);
			
			XmlAttribute _id = _document.CreateAttribute("id");
			// The id attribute is the 1-based position in the given list; readers use packId, not
			// this value.
			_id.Value = (_cnt + 1).ToString();
			_child.Attributes.Append (_id);
			
			XmlAttribute _title = _document.CreateAttribute("title");
            _title.Value = _packdata[_cnt].PackTitle;
			_child.Attributes.Append (_title);
			
			XmlAttribute _packId = _document.CreateAttribute("packId");
			_packId.Value = _packdata[_cnt].m_PackID.ToString();
			_child.Attributes.Append (_packId);
			
			XmlAttribute _order = _document.CreateAttribute("order");
			_order.Value = _packdata[_cnt].Order.ToString();
			_child.Attributes.Append (_order);
			
			XmlAttribute _booster = _document.CreateAttribute("booster");
			_booster.Value = _packdata[_cnt].Booster.ToString();
			_child.Attributes.Append (_booster);
			
			XmlAttribute _level = _document.CreateAttribute("level");
			_level.Value = _packdata[_cnt].Level.ToString();
			_child.Attributes.Append (_level);

			XmlAttribute _version = _document.CreateAttribute("version");
			_version.Value = _packdata[_cnt].Version.ToString();
			_child.Attributes.Append (_version);
			
			XmlAttribute _timeGiven = _document.CreateAttribute("timeGiven");
			_timeGiven.Value = _packdata[_cnt].InitialTime.ToString();
			_child.Attributes.Append (_timeGiven);
			
			XmlAttribute _updatedAt = _document.CreateAttribute("updatedAt");
			_updatedAt.Value = _packdata[_cnt].UpdatedAt;
			_child.Attributes.Append (_updatedAt);
			
			XmlAttribute _de_title = _document.CreateAttribute("de_title");
			_de_title.Value = _packdata[_cnt].m_deTitle;
			_child.Attributes.Append (_de_title);
			
			XmlAttribute _en_title = _document.CreateAttribute("en_title");
			_en_title.Value = _packdata[_cnt].m_enTitle;
			_child.Attributes.Append (_en_title);
			
			XmlAttribute _enus_title = _document.CreateAttribute("enus_title");
			_enus_title.Value = _packdata[_cnt].m_enusTitle;
			_child.Attributes.Append (_enus_title);
			
			XmlAttribute _es_title = _document.CreateAttribute("es_title");
			_es_title.Value = _packdata[_cnt].m_esTitle;
			_child.Attributes.Append (_es_title);
			
			XmlAttribute _fr_title = _document.CreateAttribute("fr_title");
			_fr_title.Value = _packdata[_cnt].m_frTitle;
			_child.Attributes.Append (_fr_title);
			
			XmlAttribute _it_title = _document.CreateAttribute("it_title");
			_it_title.Value = _packdata[_cnt].m_itTitle;
			_child.Attributes.Append (_it_title);
			
			XmlAttribute _nb_title = _document.CreateAttribute("nb_title");
			_nb_title.Value = _packdata[_cnt].m_nbTitle;
			_child.Attributes.Append (_nb_title);
			
			XmlAttribute _sv_title = _document.CreateAttribute("sv_title");
			_sv_title.Value = _packdata[_cnt].m_svTitle;
			_child.Attributes.Append (_sv_title);
			
			XmlAttribute _de_description = _document.CreateAttribute("de_description");
			_de_description.Value = _packdata[_cnt].m_deDescription;
			_child.Attributes.Append (_de_description);
			
			XmlAttribute _en_description = _document.CreateAttribute("en_description");
			_en_description.Value = _packdata[_cnt].m_enDescription;
			_child.Attributes.Append (_en_description);
			
			XmlAttribute _enus_description = _document.CreateAttribute("enus_description");
			_enus_description.Value = _packdata[_cnt].m_enusDescription;
			_child.Attributes.Append (_enus_description);
			
			XmlAttribute _es_description = _document.CreateAttribute("es_description");
			_es_description.Value = _packdata[_cnt].m_esDescription;
			_child.Attributes.Append (_es_description);
			
			XmlAttribute _fr_description = _document.CreateAttribute("fr_description");
			_fr_description.Value = _packdata[_cnt].m_frDescription;
			_child.Attributes.Append (_fr_description);
			
			XmlAttribute _it_description = _document.CreateAttribute("it_description");
			_it_description.Value = _packdata[_cnt].m_itDescription;
			_child.Attributes.Append (_it_description);
			
			XmlAttribute _nb_description = _document.CreateAttribute("nb_description");
			_nb_description.Value = _packdata[_cnt].m_nbDescription;
			_child.Attributes.Append (_nb_description);
			
			XmlAttribute _sv_description = _document.CreateAttribute("sv_description");
			_sv_description.Value = _packdata[_cnt].m_svDescription;
			_child.Attributes.Append (_sv_description);
			
			XmlAttribute _languageAvailable = _document.CreateAttribute("languageAvailable");
			_languageAvailable.Value = _packdata[_cnt].m_LanguagesAvailable;
			_child.Attributes.Append (_languageAvailable);
		}
		
		// Overwrites the whole file; the next Update with m_ForceStoreReload set reads it back.
		_document.Save(m_LocalStoreDataPath);

		Util.Log (this,"Finished Saving Local Store");
	}
	#endregion
	
	#region PACK OFFLINE DOWNLOADING
	/// <summary>
	/// Starts the periodic store refresh only once; later calls see the stored handle and do
	/// nothing.
	/// </summary>
	public void StartDownloadCheck()
	{
        if (storeDownloadRoutine == null)
        {
            storeDownloadRoutine = StartCoroutine(DownloadStoreData());
        }
	}
    /// <summary>
    /// Non-null once the store refresh coroutine has started; nothing shown clears it.
    /// </summary>
    Coroutine storeDownloadRoutine;

	/// <summary>
	/// Asks the backend for the store straight away and then again every storeDownloadCheckTime
	/// seconds for as long as the component runs.
	/// </summary>
	IEnumerator DownloadStoreData()
    {
        while (true)
        {
            CheckAndDownloadStore();

            // The wait is read on each pass, so a change to storeDownloadCheckTime applies from
            // the next wait.
            yield return new WaitForSeconds(storeDownloadCheckTime);
        }
	}

	/// <summary>
	/// Asks for up to 500 store rows and saves them to store.xml.
	/// </summary>
	private void CheckAndDownloadStore()
	{
		Util.Log (this,"Downloading Store Data");
		// Goes through the static Instance, which Start sets before it calls StartDownloadCheck.
		CParse.Instance.CheckAndUpdateLocalStoreData(500,0,true);
	}

	/// <summary>
	/// Queries up to _amount Store rows ordered by Level and turns each into a CPackData; with
	/// _save the list is written to store.xml. The callback then sets m_ForceStoreReload, so the
	/// main thread reloads the store from that file on its next Update.
	/// </summary>
	public void CheckAndUpdateLocalStoreData(int _amount, int _offset, bool _save)
	{
		m_ParseQuery = ParseObject.GetQuery("Store")
			.Limit (_amount).OrderBy("Level");
	
		m_ParseQuery.FindAsync().ContinueWith(t =>
		                                      {
			var objects = t.Result;
			List<CPackData> _newPackList = new List<CPackData>();
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;		// Store object locally so its easier and quicker to manage
	
				CPackData _pack = new CPackData();
				_pack.Error = true;
				
				// The backend field is Level with a capital L, while the local XML uses level;
				// each row is read straight into the pack's fields.
				m_ObjectData.TryGetValue<int>("Level", out _pack.m_Level);
				m_ObjectData.TryGetValue<int>("order", out _pack.m_Order);
				m_ObjectData.TryGetValue<int>("booster", out _pack.m_Booster);
				m_ObjectData.TryGetValue<int>("packId", out _pack.m_PackID);
				m_ObjectData.TryGetValue<string>("title", out _pack.m_PackTitle);
				m_ObjectData.TryGetValue<int>("timeGiven", out _pack.m_InitialTime);
				
				// Kept as text and written to store.xml as updatedAt.
				_pack.UpdatedAt = m_ObjectData.UpdatedAt.ToString();
				
				m_ObjectData.TryGetValue<string>("de_title", out _pack.m_deTitle);
				m_ObjectData.TryGetValue<string>("en_title", out _pack.m_enTitle);
				m_ObjectData.TryGetValue<string>("enus_title", out _pack.m_enusTitle);
				m_ObjectData.TryGetValue<string>("es_title", out _pack.m_esTitle);
				m_ObjectData.TryGetValue<string>("fr_title", out _pack.m_frTitle);
				m_ObjectData.TryGetValue<string>("it_title", out _pack.m_itTitle);
				m_ObjectData.TryGetValue<string>("nb_title", out _pack.m_nbTitle);
				m_ObjectData.TryGetValue<string>("sv_title", out _pack.m_svTitle);
				
				m_ObjectData.TryGetValue<string>("de_description", out _pack.m_deDescription);
				m_ObjectData.TryGetValue<string>("en_description", out _pack.m_enDescription);
				m_ObjectData.TryGetValue<string>("enus_description", out _pack.m_enusDescription);
				m_ObjectData.TryGetValue<string>("es_description", out _pack.m_esDescription);
				m_ObjectData.TryGetValue<string>("fr_description", out _pack.m_frDescription);
				m_ObjectData.TryGetValue<string>("it_description", out _pack.m_itDescription);
				m_ObjectData.TryGetValue<string>("nb_description", out _pack.m_nbDescription);
				m_ObjectData.TryGetValue<string>("sv_description", out _pack.m_svDescription);
				
				m_ObjectData.TryGetValue<string>("languageAvailable", out _pack.m_LanguagesAvailable);
				
				_newPackList.Add(_pack);		
			}
		
			// Without _save the fetched list is discarded, but the flags below are still set.
			if (_save)
				SaveLocalStoreData(_newPackList);
	
			Util.Log (this,"Finished Saving LocalStore Data Out");
			// Read by Update on the main thread, which then calls ReadLocalStoreData and
			// ProcessPackForErrors.
			m_ForceStoreReload = true;	
			m_AllowPicturePackDownloads = true;
			m_AreWeDownloadingStoreUpdate = false;
		});
	}

	public void LoadMissingThumbnails(int _amount, int _packid)
	{
		m_ParseQuery = ParseObject.GetQuery("StoreImage")
			.WhereEqualTo("packId",_packid)
			.Limit(1);
		
		m_ParseQuery.FindAsync().ContinueWith(t =>
		                                      {
			var objects = t.Result;
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;		// Store object locally so its easier and quicker to manage
				
				CPackData _pack = FindPack (_packid);
				
				if (_pack != null)
				{
				}
			}
	 	});
	}
	
	private void CheckDownloadOfOnlineStore(bool _force)
	{
		if (m_MaxStoreDataCount <= m_CompletePackList.Count || m_AreWeDownloadingStoreUpdate)
		{
			// Its not a forced initial startup load so we need to check
			if (!_force)
				return;
		}
		
		m_AreWeDownloadingStoreUpdate = true;
						
		int _bar = CMetaData.Instance.MaxLevelReached - 1;
		int _count = 10;
		int _skip = 20;
		int _offset = 100;
		int _step = 4;
		while (_step < 512)
		{
			if (_bar >= _step && _bar < _step + 10)
			{
				CheckAndUpdateLocalStoreData(10, _offset, true);
			}
			
			_skip+=10;
			_step+=_count;
		}
	}
	#endregion
	
	#region IAPUSAGE
	
	/// <summary>
	/// One line of the local purchase count file: pack ID, title and how often the pack was bought.
	/// </summary>
	private class CIAPCountData
	{
		public int m_PackID;
		public string m_PackTitle = string.Empty;
		public int m_IAPCount;
	}
	
	/// <summary>
	/// Rebuilt from the file on each UpdateIAPCount call.
	/// </summary>
	private List<CIAPCountData> m_IAPCountData = new List<CIAPCountData>();
	
	/// <summary>
	/// Adds one to the local purchase count of a pack. It loads iapcount.xml into m_IAPCountData,
	/// or creates an entry with count 0 for every pack in the store list when the file is missing,
	/// then increments the entries whose ID and title both match and rewrites the whole file. A
	/// pack missing from an existing file gets no entry, so its purchase is not counted.
	/// </summary>
	public void UpdateIAPCount(CPackData _pack)
	{
		if (_pack == null)
			return;
		
		m_IAPCountData.Clear();
		
		XmlDocument _document = null;
		XmlNode _root = null;
		// The existing file must have a data root whose children all carry packId, iapCount and
		// title, or the loop throws.
		if (File.Exists(Application.persistentDataPath + "/iapcount.xml"))
		{
			_document = new XmlDocument();
		    _document.Load(Application.persistentDataPath + "/iapcount.xml");
			
			string _packId = string.Empty;
			string _packTitle = string.Empty;
			string _iapCount = string.Empty;
			_root = _document.SelectSingleNode("data");
		    for (int _cnt = 0; _cnt < _root.ChildNodes.Count; _cnt++)
		    {
				_packId = _root.ChildNodes[_cnt].Attributes["packId"].InnerText;
				_iapCount = _root.ChildNodes[_cnt].Attributes["iapCount"].InnerText;
				_packTitle = _root.ChildNodes[_cnt].Attributes["title"].InnerText;
				
				CIAPCountData _countData = new CIAPCountData();
				_countData.m_PackID = int.Parse(_packId);
				_countData.m_PackTitle = _packTitle;
				_countData.m_IAPCount = int.Parse(_iapCount);
				m_IAPCountData.Add(_countData);
			}
		}
		else
		{
			// We need to create a new document!
			_document = new XmlDocument();
			// This document exists only to fill the list; it is replaced by the one built below
			// before saving.
			_root = _document.CreateNode(XmlNodeType.Element, "data", null);
			_document.AppendChild(_root);

			for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
			{
				XmlNode _child = _document.CreateNode(XmlNodeType.Element, "pack", null);
				_root.AppendChild(_child);

				XmlAttribute _packId = _document.CreateAttribute("packId");
				_packId.Value = m_CompletePackList[_cnt].m_PackID.ToString();
				_child.Attributes.Append (_packId);
						
				XmlAttribute _iapCount = _document.CreateAttribute("iapCount");
				_iapCount.Value = "0";
				_child.Attributes.Append (_iapCount);
						
				XmlAttribute _packTitle = _document.CreateAttribute("title");
				_packTitle.Value = m_CompletePackList[_cnt].PackTitle;
				_child.Attributes.Append (_packTitle);

				CIAPCountData _countData = new CIAPCountData();
				_countData.m_PackID = int.Parse(_packId.Value);
				_countData.m_PackTitle = _packTitle.Value;
				_countData.m_IAPCount = int.Parse(_iapCount.Value);
				m_IAPCountData.Add(_countData);
			}
		}

		// Example: an entry for pack 12 with the same title and count 2 becomes 3; a title that
		// changed since the file was written does not match.
		for (int _cnt = 0; _cnt < m_IAPCountData.Count; _cnt++)
		{
			if (m_IAPCountData[_cnt].m_PackID == _pack.m_PackID &&
			    m_IAPCountData[_cnt].m_PackTitle.Length == _pack.PackTitle.Length &&
			    m_IAPCountData[_cnt].m_PackTitle == _pack.PackTitle)
			{
				Util.Log (this,"FOUND PACK " + m_IAPCountData[_cnt].m_PackTitle + ", IAPCOUNT = " + m_IAPCountData[_cnt].m_IAPCount);
				
				m_IAPCountData[_cnt].m_IAPCount ++;
			}
		}
		
		// A fresh document is built from the list, so the file always mirrors m_IAPCountData
		// exactly.
		_document = new XmlDocument();
		_root = _document.CreateNode(XmlNodeType.Element, "data", null);
		_document.AppendChild(_root);

		for (int _cnt = 0; _cnt < m_IAPCountData.Count; _cnt++)
		{
			XmlNode _child = _document.CreateNode(XmlNodeType.Element, "pack", null);
			_root.AppendChild(_child);

			XmlAttribute _packId = _document.CreateAttribute("packId");
			_packId.Value = m_IAPCountData[_cnt].m_PackID.ToString();
			_child.Attributes.Append (_packId);
					
			XmlAttribute _iapCount = _document.CreateAttribute("iapCount");
			_iapCount.Value = m_IAPCountData[_cnt].m_IAPCount.ToString();
			_child.Attributes.Append (_iapCount);
					
			XmlAttribute _packTitle = _document.CreateAttribute("title");
			_packTitle.Value = m_IAPCountData[_cnt].m_PackTitle;
			_child.Attributes.Append (_packTitle);
		}
		
		_document.Save(Application.persistentDataPath + "/iapcount.xml");
	}
	
	#endregion
	#region CPARSE SCRIPT STUFF

	/// <summary>
	/// Set in Start; other classes reach this component through Instance, which stays null until
	/// then.
	/// </summary>
	private static CParse m_Instance = null;
	
	private bool m_IsInitialised = false;	
	public bool IsInitialised
	{
		get { return m_IsInitialised; }
	}
	public static CParse Instance
	{
		get	{ return m_Instance; }
	}
	
	// Queries
	private ParseQuery<ParseObject> m_ParseQuery = null;
	
	/// <summary>
	/// Shared by the picture loading and counting queries; each call replaces it with a new query.
	/// </summary>
	private ParseQuery<ParseObject> m_PictureQuery = null;
	
	// The query callbacks run on worker threads, several at once, so each keeps its own local of this name
	private ParseObject m_ObjectData = null;

	// Data
	private bool m_HasDataLoaded = false;
	public  bool hasDataLoaded
	{
		get { return m_HasDataLoaded; }
	}
	
	private bool m_HasLoadedLevelData = false;
	public  bool HasLoadedLevelData
	{
		get { return m_HasLoadedLevelData; }
	}

	private bool m_HasLoadedPerformanceData = false;
	public  bool hasLoadedPerformanceData
	{
		get { return m_HasLoadedPerformanceData; }
	}

	/// <summary>
	/// The store list in display order: sorted by Level in ReadFromRootNode, with the start pack
	/// moved to the front afterwards.
	/// </summary>
	public List<CPackData> m_CompletePackList = new List<CPackData>();
	/// <summary>
	/// Created in the first Update; it holds the pictures of the pack being played.
	/// </summary>
	private CPackData m_PackData;
	public  CPackData PackData
	{
		get { return m_PackData; }
	}
	
	private CUserData m_UserData;
	public  CUserData UserData
	{
		get { return m_UserData; }
	}
	
	private bool m_FacebookInitialised = false;
	private bool m_ParseLogin = false;
	private bool m_SuccessfullLogin = false;
	public  bool SuccessfullLogin
	{
		get { return m_SuccessfullLogin; }
	}
	 
	private bool m_DoWeHaveUserData = false;
	private bool m_RebuiltFriendsData = false;
	private bool m_AddedAllFriends = false;
	
	// Editor Stuff
	public bool m_AllowPictureDataExport = true;
	public bool m_AllowStoreDataExport = true;
	public bool m_AllowPicturePackRefresh = true;
	
	/// <summary>
	/// Setting this back to false makes the next Update reset the local paths and reload user pack
	/// data, store image data and the embedded store.
	/// </summary>
	private bool m_HaveWeLoadedStorageData = false;
	public  bool HaveWeLoadedStorageData
	{
		get { return m_HaveWeLoadedStorageData; }	
		set { m_HaveWeLoadedStorageData = value; }
	}
	
	private bool m_FinishedInitialising = false;
	public  bool FinishedInitialising
	{
		get { return m_FinishedInitialising; }	
	}
	
	private string m_LocalStoreDataPath = string.Empty;
	public  string LocalStoreDataPath
	{
		get { return m_LocalStoreDataPath; }	
	}
	
	private string m_LocalUserDataPath = string.Empty;
	public  string LocalUserDataPath
	{
		get { return m_LocalUserDataPath; }	
	}

	private string m_LocalStoreImageDataPath = string.Empty;
	public  string LocalStoreImageDataPath
	{
		get { return m_LocalStoreImageDataPath; }	
	}

	
	private string m_LocalPerformanceDataPath = string.Empty;
	public  string LocalPerformanceDataPath
	{
		get { return m_LocalPerformanceDataPath; }	
	}
	
	/// <summary>
	/// Expected store size, set from the local store reads and replaced by the online count from
	/// CheckOnlineStoreDataCount.
	/// </summary>
	private int m_MaxStoreDataCount = 100;
	
	private bool m_HaveWeInitialised = false;
	private bool m_CoRoutineStarted = false;
	/// <summary>
	/// In PicturePackUpdates, false means the next pass builds the missing list, and true means the
	/// round is in its download phase.
	/// </summary>
	private bool m_StartedActualPicturePacksDownload = false;
	public  bool StartedActualPicturePacksDownload
	{
		get { return m_StartedActualPicturePacksDownload; }	
		set { m_StartedActualPicturePacksDownload = value; }
	}
	
	/// <summary>
	/// Wait between PicturePackUpdates passes; it drops to 0.5 while packs are downloading and goes
	/// back to 60 when a round ends.
	/// </summary>
	public float m_CheckPicturePacksEverySeconds = 60.0f;
	/// <summary>
	/// First store position checked by BuildingMissingPicturePackData.
	/// </summary>
	public int m_SkipPacksToCheck = 0;

    public bool m_AutoSendDeviceMessageAfterFacebookLogin = false;
    private bool m_HaveWeSentLoginMessage = false;
	
	/// <summary>
	/// Login name, display name and password of the automatic account, filled by GetAdID before
	/// SignUp.
	/// </summary>
	private string m_AutoSignLogin = string.Empty;
	private string m_AutoSignName = string.Empty;
	private string m_AutoSignPassword = string.Empty;

    private bool m_AutoSign = false;
    /// <summary>
    /// Set by the sign-up callback off the main thread; Update then calls UserLogin on the main
    /// thread.
    /// </summary>
    private bool m_NeedLogin = false;

	/// <summary>
	/// Without a current ParseUser, reads the device IDs and signs up a new account; the login that
	/// follows runs later through m_NeedLogin. With a user and a Facebook login, it waits for the
	/// Facebook-linked Parse login, loads the user data and may register the device and notify
	/// friends. With a user but no Facebook login, it does nothing.
	/// </summary>
	IEnumerator ParseLogin() 
	{   		
		// Check that we don't currently have a registered ParseUser
		if (ParseUser.CurrentUser == null || ParseUser.CurrentUser.Username == null)
		{
			Debug.Log ("Parse not logged in");

            // Nothing shown reads this flag.
            m_AutoSign = true;

            // Fills m_AutoSignLogin, m_AutoSignName and m_AutoSignPassword, which SignUp needs.
            GetAdID();

			// Register new user automatically using the advertising ID
			SignUp (m_AutoSignLogin,m_AutoSignPassword,m_AutoSignName);
		}
		else if (FB.IsLoggedIn)
        {
			Util.Log (this, "Facebook Data: " + FB.UserId);
	        // Logs in with the Facebook user ID, token and expiry, so the Parse account is tied to
	        // that Facebook account.
	        var loginTask = ParseFacebookUtils.LogInAsync(FB.UserId, FB.AccessToken, FB.AccessTokenExpiresAt);
	        // Checks the task once per frame instead of blocking the main thread.
	        while (!loginTask.IsCompleted)
	            yield return null;
	
	        if (loginTask.IsFaulted || loginTask.IsCanceled) {
	            // Handle errors and cancellations here.
	            foreach (var e in loginTask.Exception.InnerExceptions) {
	                ParseException error = (ParseException)e;
	                Debug.Log("ParseLogin: error message " + error.Message);
	                Debug.Log("ParseLogin: error code: " + error.Code);
	            }
	        }else {
				// Runs only after a successful login, so CurrentUser is set here.
				m_UserData.Load(ParseUser.CurrentUser);
				Util.Log (this, "Successfully Logged in to Parse via Facebook");
				m_SuccessfullLogin = true;

	            // With this option on, the device is registered for messages and new players send
	            // a message to their friends.
	            if (m_AutoSendDeviceMessageAfterFacebookLogin)
	            {
	                Instance.SaveUserDeviceMessageData();
                
					if(CFacebookMain.Instance != null)
					{ 
		                // Copies the friend IDs into an array for the cloud function.
		                int friendsCount = CFacebookMain.Instance.m_FaceBook.FriendCount;
		                string[] friendsList = new string[friendsCount];
		                for (int _cnt = 0; _cnt < friendsCount; _cnt++)
		                {
		                    friendsList[_cnt] = CFacebookMain.Instance.m_FaceBook.FriendData[_cnt].UserID;
		                }

                    // Sends at most one message per session, even if this login runs again.
                    if (!m_HaveWeSentLoginMessage)
                    {
                        m_HaveWeSentLoginMessage = true;
                        string _createdAt = m_UserData.ParseUserPtr.CreatedAt.ToString();
                        string _updatedAt = m_UserData.ParseUserPtr.UpdatedAt.ToString();

                        // Equal created and updated times as text mean the account was never
                        // changed after it was made, which is taken as a new account.
                        if (_createdAt == _updatedAt)
                        {
                            Util.Log (this, "[ MUST BE NEW ACCOUNT ]");
                            Instance.SendLoginMessage(CFacebookMain.Instance.m_FaceBook.Username,friendsList);
                        }
                        else
                        {
                            Util.Log(this,"[ EXISTING ACCOUNT SO WE DON'T NEED LOGIN CALLBACK ]");
                        }
                    }
					}
	            }
			}
		}
	}

	/// <summary>
	/// Runs the picture pack download rounds. endLoop stays false and count stays 0, so the loop
	/// repeats until the coroutine is stopped. Each pass waits m_CheckPicturePacksEverySeconds and
	/// then either builds the missing list, downloads the next missing pack, or ends the round by
	/// resetting flags, recomputing the level and refreshing the map.
	/// </summary>
	IEnumerator PicturePackUpdates()
	{
		bool endLoop = false;
		int count = 0;
		// The loop condition is checked after each pass, so the first wait always happens before
		// any work.
		do 
		{
			// The interval is read on each pass, so switching between 60 and 0.5 seconds applies
			// from the next wait.
			yield return new WaitForSeconds(m_CheckPicturePacksEverySeconds);
			
			// Start of a round: the flags are reset and the list is rebuilt, and the next pass
			// decides whether there is work.
			if (!m_StartedActualPicturePacksDownload)
			{
				m_StartedActualPicturePacksDownload = true;
				m_FinishedDownloadingNewOnlinePictures = false;
				m_FinishedSavingPackData = false;
				BuildingMissingPicturePackData();
			}
			else
			{
				// While IDs remain, each pass advances the download by at most one step, every 0.5
				// seconds.
				if (m_MissingPackID.Count > 0 && !m_FinishedDownloadingNewOnlinePictures) 
				{
                    m_CheckPicturePacksEverySeconds = 0.5f;
					m_StartedActualPicturePacksDownload = true;
					DownloadandUpdatePicturePacks();
				}
				else
				{
					m_FinishedDownloadingNewOnlinePictures = true; // this forces the pack to update and allows menu system to progress!
					m_FinishedBuildingMissingIDList = false;
					m_DownloadingNewPicturePacks = false;						
					m_StartedActualPicturePacksDownload = false;
					
					// New packs may change the progress map, so the level is recomputed before the
					// map is refreshed.
					Instance.WhatLevelHaveWeReached();
					
					// Instead of forcing a menu refresh we load the latest data and game just continues!
					if (Game.Instance.Main != null && Game.Instance.Main.m_Map != null)
						Game.Instance.Main.m_Map.ForceMapUpdate();

                    // Back to the slow interval once the round is over or there was nothing to
                    // fetch.
                    m_CheckPicturePacksEverySeconds = 60;
					m_AllowPicturePackRefresh = true;
				}
			}
		} while (!endLoop && count < 1);
	}
	
	/// <summary>
	/// Callback for CParse
	/// </summary>
	public void Start()
	{
		// Unity runs Start before the first Update, so Instance is set before anything in Update
		// can use it.
		m_Instance = this;
		m_TotalCompletePackList.Clear();

		// At this point the list holds only store.xml, if the file exists; the embedded store is
		// added in the first Update.
		ReadLocalStoreData();
		
		// The online count replaces m_MaxStoreDataCount whenever its callback runs.
		CheckOnlineStoreDataCount();
		
		// Subscribe to the push notification stuff here
		NotificationStart();

        // Starts the store refresh, whose first request goes out at once.
        StartDownloadCheck();
	}

	/// <summary>
	/// The maximum level is the player's silver pack count plus one; e.g. 4 silver packs give level
	/// 5.
	/// </summary>
	public void WhatLevelHaveWeReached()
	{
        // This should be the maximum level reached
        CMetaData.Instance.MaxLevelReached = m_UserData.SilverPackCount();       
        // The increment makes the next, unplayed pack the maximum level.
        CMetaData.Instance.MaxLevelReached ++;
		Util.Log (this,"New Level: " + CMetaData.Instance.MaxLevelReached);
    }

    /// <summary>
    /// Logs in again and recomputes the level; it does nothing before the first Update has created
    /// m_UserData.
    /// </summary>
    public void ForceLoadUserData()
    {
        if (m_UserData != null)
        {
            Util.Log (this,string.Empty);
            StartCoroutine(ParseLogin());
            WhatLevelHaveWeReached();
        }
    }

	/// <summary>
	/// StopCoroutine with a name stops only coroutines started with that name, which is how Update
	/// starts PicturePackUpdates.
	/// </summary>
	public void ForceRestartOfCoroutine(float _timer)
	{
		// Stopping first keeps two copies of the loop from running.
		StopCoroutine("PicturePackUpdates");

		m_CheckPicturePacksEverySeconds = _timer;
		StartCoroutine("PicturePackUpdates");
	}
	
	/// <summary>
	/// Runs its steps in order each frame: one-time creation of the working objects, a one-time
	/// load of local storage, a store reload when m_ForceStoreReload is set, login triggers, the
	/// start of PicturePackUpdates once both stores are read, and any pending login.
	/// </summary>
	public void Update()
	{
		// m_PackData and m_UserData are created before the storage step below, which uses
		// m_UserData.
		if (!m_HaveWeInitialised)
		{
			m_HasLoadedLevelData = false;
			m_HaveWeInitialised = true;
			
			ClearPackList ();
			m_PackData = new CPackData();
			m_UserData = new CUserData();

		}
	
		// Paths are set here, so the save methods that use them must not run before the first
		// Update.
		if (!m_HaveWeLoadedStorageData)
		{
			m_LocalStoreImageDataPath = Application.persistentDataPath + "/storeimage.xml";
			m_LocalStoreDataPath = Application.persistentDataPath + "/store.xml";
			m_LocalUserDataPath = Application.persistentDataPath + "/user.xml";
			m_LocalPerformanceDataPath = Application.persistentDataPath + "/performance.xml";
            m_UserData.LoadUserPackDataLocal();
			LoadLocalStoreImageData();
			// Appends the embedded store to the list read in Start; the reload below clears it
			// again if store.xml exists.
			ReadEmbeddedStoreData();
			
			m_HaveWeLoadedStorageData = true;
			m_PicturePackCount = 0;
			m_PicturePackCountData.Clear();
		}

		// True on the first frame, so the store is reread at once, and again after each online
		// store fetch.
		if (m_ForceStoreReload)
		{
			ReadLocalStoreData();
			// The coroutine checks the packs on the next frame, so its marks land on the list
			// built by the second read below.
			ProcessPackForErrors();
			WhatLevelHaveWeReached();
			
			m_ForceStoreReload = false;

			// The second read rebuilds the list after the level update; the checks started above
			// then run on these objects.
			ReadLocalStoreData();
		}
		
		#region OLD STUFF
		// Check the facebook login
		if (!m_FacebookInitialised && CFacebookMain.Instance != null && CFacebookMain.Instance.isLoggedIn)
		{
				// Runs once when Facebook reports a login, even if the plain login below already
				// ran, so the Facebook branch of ParseLogin gets its turn.
				StartCoroutine(ParseLogin());
				m_ParseLogin = true; //  stop this being looped
				m_FacebookInitialised = true;
		}
		
		// Check parse login
		if (!m_ParseLogin)
		{
			// On the first frame this runs ParseLogin whether or not Facebook is ready.
			StartCoroutine(ParseLogin());
			m_ParseLogin = true;		
		}
		
		// This check shouldn't be necessary but just in case we do actually fire in some kind of edge case!
		if (!m_DoWeHaveUserData && m_SuccessfullLogin)
		{
			// Loads the user once after a successful login, then updates the level and the map
			// that depend on it.
			m_UserData.Load(ParseUser.CurrentUser);
			m_DoWeHaveUserData = true;
			
			WhatLevelHaveWeReached();
			
			Game.Instance.Main.m_Map.ButtonLoaderScroll.SetScrollPosition();
			Game.Instance.Main.m_Map.ForceStalksUpdate();
		}

		if (m_AddedAllFriends && !m_RebuiltFriendsData)
		{
			m_RebuiltFriendsData = true;
			m_FinishedInitialising = true;
		}

		// Pack downloads wait until both the embedded and the local store were read, since the
		// missing lists are built from the store list.
		if (m_HaveWeReadEmbeddedStore && m_HaveWeReadLocalStore &&
			!m_CoRoutineStarted)
		{
			m_CoRoutineStarted = true;
			StartCoroutine("PicturePackUpdates");
		}

        // The login runs on the main thread here because the flag is set from the sign-up
        // callback.
        if (m_NeedLogin)
        {
            m_NeedLogin = false;
            UserLogin();
        }
		#endregion
	}

    /// <summary>
    /// Reads the Android advertising ID for the login name and a device alias from a Java helper
    /// class for the display name; either one falls back to a generated value when empty. The
    /// password is kept in PlayerPrefs across runs.
    /// </summary>
    private void GetAdID()    
    {  
        AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
        AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
		AndroidJavaClass _adIdClient = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");  
        AndroidJavaObject idInfo = _adIdClient.CallStatic<AndroidJavaObject>("getAdvertisingIdInfo", currentActivity);
        
        // The advertising ID comes through Unity's Android bridge from the current activity.
        m_AutoSignLogin = idInfo.Call<string>("getId").ToString();

        // Loads the alias helper class by name and calls its getUsername with the current
        // activity.
        AndroidJavaObject j = new AndroidJavaObject("com.zalleza.ispy.GetEmailAlias");
        m_AutoSignName = j.Call<string>("getUsername", currentActivity);

		// A null or empty advertising ID is replaced by a new GUID.
		if (m_AutoSignLogin == null || m_AutoSignLogin == string.Empty) 
		{
			m_AutoSignLogin = System.Guid.NewGuid().ToString();
		}
		
		Debug.Log ("ADID retrieved");
		
		// A missing alias is replaced by a random string of 8 to 12 characters.
		if (m_AutoSignName == null || m_AutoSignName == string.Empty) 
		{
			m_AutoSignName = RandomPassword.Generate (8,12);

		}
		
		Debug.Log ("Device Alias: " + m_AutoSignName);
		
		// The password is random, made once and kept on the device: the advertising id that names the user is public
		m_AutoSignPassword = PlayerPrefs.GetString("AutoSignPassword");
		// PlayerPrefs.GetString returns an empty string for a missing key, so the first run
		// creates and saves the password and later runs reuse it.
		if (m_AutoSignPassword == string.Empty)
		{
			m_AutoSignPassword = RandomPassword.Generate (8,12);
			PlayerPrefs.SetString("AutoSignPassword", m_AutoSignPassword);
			PlayerPrefs.Save();
		}
	} 

	/// <summary>
	/// Creates the account with a name field; both success and a taken username set m_NeedLogin, so
	/// the next Update logs in with the same credentials.
	/// </summary>
	void SignUp (string username, string password, string name)
	{
		Debug.Log ("Start creating user");

		var user = new ParseUser();
		user.Username = username;
		user.Add ("name",name);
		user.Password = password;

		// Runs when the server answers, off the main thread, which is why it only sets a flag.
		var signUpTask = user.SignUpAsync().ContinueWith(ts => 
		{
			Debug.Log (ts.IsCompleted);
			if (ts.IsFaulted || ts.IsCanceled) 
			{
				Debug.Log ("User registration failed!");

				foreach (var e in ts.Exception.InnerExceptions) 
				{
					ParseException error = (ParseException)e;
					Debug.Log("Error message " + error.Message);
					Debug.Log("Error code: " + error.Code);

                    // A taken username means the account already exists from an earlier run, so a
                    // login is tried instead.
                    if (error.Code == ParseException.ErrorCode.UsernameTaken)
                    {
                        m_NeedLogin = true;
                    }
				}
			}
			else 
			{
				Debug.Log ("User registration was successful!");
                // A successful sign-up still goes through the separate login path.
                m_NeedLogin = true;
			}
		});
	}
	
	/// <summary>
	/// Logs in with the stored advertising ID and password.
	/// </summary>
	private void UserLogin()
    {
        Debug.Log("UserLogin");
		ProcessParseAuthLogin(m_AutoSignLogin, m_AutoSignPassword);
	}

	/// <summary>
	/// The outcome is only logged; nothing here sets m_SuccessfullLogin.
	/// </summary>
	void ProcessParseAuthLogin(string username, string password)
	{
        Debug.Log("ProcessParseAuthLogin");
		// Login User
		var loginTask = ParseUser.LogInAsync(username, password).ContinueWith(t => 
		{
			if (t.IsFaulted || t.IsCanceled) 
			{
				Debug.Log ("User login failed!");

				foreach (var e in t.Exception.InnerExceptions) 
				{
					ParseException error = (ParseException)e;
					Debug.Log("Error message " + error.Message);
					Debug.Log("Error code: " + error.Code);
				}
			}
			else 
			{
				Debug.Log ("ProcessParseAuthLogin | Login Success");
			}
		});
	}

	/// <summary>
	/// Clears the save-done and data-loaded flags so the next save or load can be waited on.
	/// </summary>
	public void  ResetSavingVars()
	{
		m_FinishedSavingPackData = false;
		m_HasDataLoaded = false;
	}
	
	/// <summary>
	/// Shuffles the data set Pictures
	/// </summary>
	public void Mix()
	{
		// The order is decided by CPackData.Mix.
		m_PackData.Mix();
	}
	
	public void ClearPackList()
	{
		m_CompletePackList.Clear();
	}
	
	// Returns the picture for a given index
	public CPictureData GetPictureData(int _id)
	{
		// Returns null for an index past the end or an empty pack; a negative index reaches the
		// list indexer, which throws.
		if (_id >= m_PackData.PictureData.Count ||
			m_PackData.PictureData.Count == 0)
		{
			return null;
		}
		
		return m_PackData.PictureData[_id];
	}
	
	/// <summary>
	/// Counts the Store rows that have a packId; the callback replaces m_MaxStoreDataCount with
	/// that number.
	/// </summary>
	void CheckOnlineStoreDataCount()
	{
		m_ParseQuery = ParseObject.GetQuery("Store")
			.WhereExists("packId");
		
		m_ParseQuery.CountAsync().ContinueWith(t =>
		{
			// Written from the callback thread and read in the main thread code.
			m_MaxStoreDataCount = t.Result;
			
			Util.Log (null,"[ " + m_MaxStoreDataCount.ToString() + " ]");
		});
	}
	
    /// <summary>
    /// Looks up a pack by the title in the current language and returns the first whose title
    /// equals _name without regard to case, or null.
    /// </summary>
    public CPackData FindPack(string _name)
    {
		string _comparename = string.Empty;
		for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
		{
			_comparename = m_CompletePackList[_cnt].GetCorrectTitleFromLanguage();
			// A match found with IndexOf together with equal lengths means the whole title
			// matches; e.g. "animals" matches "Animals" but not "Farm Animals".
			if (_comparename.IndexOf(_name, StringComparison.OrdinalIgnoreCase) != -1 &&
				_comparename.Length == _name.Length)
			{
				return m_CompletePackList[_cnt];
			}
		}

        return null;
    }

	/// <summary>
	/// Returns the last pack in list order that has a silver star, or null if none has one.
	/// </summary>
	public CPackData FindBestCompletedPack ()
	{
		CPackData _bestPackCompleted = null;
		for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
		{
			if (DoesUserHaveSilverStar (m_CompletePackList[_cnt].m_PackID))
			{
				_bestPackCompleted = m_CompletePackList[_cnt];
			}
		}
		
		return _bestPackCompleted;
	}
	
	/// <summary>
	/// Returns the first pack with exactly this Level, or null; after ReadFromRootNode several
	/// packs can share 9999 or 10000.
	/// </summary>
	public CPackData FindPackViaLevel(int _level)
    {
        for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
        {
            if (m_CompletePackList[_cnt].Level == _level)
            {
                return m_CompletePackList[_cnt];
            }
        }

        return null;
    }
	
	/// <summary>
	/// Linear search by ID, returning the first match or null.
	/// </summary>
	public CPackData FindPack(int _packid)
    {
        for (int _cnt = 0; _cnt < m_CompletePackList.Count; _cnt++)
        {
            if (m_CompletePackList[_cnt].m_PackID == _packid)
            {
                return m_CompletePackList[_cnt];
            }
        }

        return null;
    }

	public bool DoesUserHaveSilverStar(int _packid)
	{
		if(m_UserData.DoWeHaveSilverPack(_packid))
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Stars are checked from gold down, so the best one decides: gold 3, silver 2, bronze 1, none
	/// 0.
	/// </summary>
	public int HowManyStarsDoesUserHave(int _packid)
	{
		if(m_UserData.DoWeHaveGoldPack(_packid))
		return 3;
		
		if(m_UserData.DoWeHaveSilverPack(_packid))
			return 2;
		
		if(m_UserData.DoWeHaveBronzePack(_packid))
			return 1;
		
		return 0;
	}

	/// <summary>
	/// True if the user has any of the three stars for the pack.
	/// </summary>
	public bool DoesUserHaveAnyStars(int _packid)
	{
		if (m_UserData.DoWeHaveBronzePack (_packid))
		{
			return true;
        }
		
		if (m_UserData.DoWeHaveSilverPack(_packid))
		{
			return true;
        }

		if (m_UserData.DoWeHaveGoldPack(_packid))
		{
			return true;
        }
		
		return false;
	}
	
	/// <summary>
	/// The search starts at index 1, so _packid must belong to a pack after the first one; for the
	/// first pack or an unknown ID, _previousPack stays null and the last line throws.
	/// </summary>
	public bool DoesPreviousPackHaveStars(int _packid)
	{
		CPackData _previousPack = null;
		// We need to be able to select the last pack which will NEVER be null!
		for (int _cnt = 1; _cnt < m_CompletePackList.Count; _cnt++)
		{ 
			if (m_CompletePackList[_cnt].m_PackID == _packid)
			{
				_previousPack = m_CompletePackList[_cnt - 1];
				break;
			}
		}
		
		return DoesUserHaveAnyStars (_previousPack.m_PackID);
	}

	/// <summary>
	/// Returns the pack before this one in list order, or null for the first pack or an unknown ID.
	/// </summary>
	public CPackData GetPreviousPack(int _packid)
	{
		for (int _cnt = 1; _cnt < m_CompletePackList.Count; _cnt++)
		{ 
			if (m_CompletePackList[_cnt].m_PackID == _packid)
			{
				return m_CompletePackList[_cnt - 1];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Index 0 is the pack put there by ForcePackIDToStart or the lowest level; the list must not
	/// be empty.
	/// </summary>
	public bool IsFirstPack(int _packid)
	{
		if (m_CompletePackList[0].m_PackID == _packid)
			return true;

		return false;
	}

	/// <summary>
	/// Exact, case-sensitive match on Name.
	/// </summary>
	bool DoesNameExistInArray (ref List<CPerformance> _array, string _name)
	{
		for (int _cnt = 0; _cnt < _array.Count; _cnt++)
		{
			if (_array[_cnt].Name == _name)
			{
				return true;
			}
		}
		
		return false;
	}
	#endregion
	#region SAVE PICTURE PACK DATA
	/// <summary>
	/// Set after each SavePicturePack call, whether or not a file was written.
	/// </summary>
	private bool m_FinishedSavingPackData = false;
	public bool FinishedSavingPackData
	{
		get { return m_FinishedSavingPackData; }
	}
	
	IEnumerator SavePicturePackData()
	{
		yield return null;
	}
	
	string m_DataPath = string.Empty;
	/// <summary>
	/// Writes the pack to /packs/&lt;id&gt;.xml: a picturepack root with id, title and count, plus
	/// one picture element per picture with its names, level and base64 image. Nothing is written
	/// for a pack without pictures, so it keeps being treated as missing. The attributes match what
	/// LoadOfflinePicturesFromDevice requires and the count that AnyPicturesForPack reads.
	/// </summary>
	public void SavePicturePack(ref CPackData _data)
	{
		// Because we are saving the encoded data for the pictures this means we will need a HUGE amount of save space
		// To overcome this issue we will try creating a unique file for EACH pack and save it to the devices document
		// folder! Means external progs can retrieve the file!
		m_DataPath = Application.persistentDataPath + "/packs/" + _data.m_PackID + ".xml";
		// Creates the packs folder on first use, because saving into a missing folder fails.
		if (!Directory.Exists(Application.persistentDataPath + "/packs"))
		{
			Directory.CreateDirectory(Application.persistentDataPath + "/packs");
		}
		
		XmlDocument _document = new XmlDocument();
		XmlNode _root = _document.CreateNode(XmlNodeType.Element, "picturepack", null);
		_document.AppendChild(_root);
		
		XmlAttribute _id = _document.CreateAttribute("id");
		_id.Value = _data.m_PackID.ToString();
		_root.Attributes.Append (_id);
		
		XmlAttribute _title = _document.CreateAttribute("title");
		_title.Value = _data.PackTitle;
		_root.Attributes.Append (_title);
		
		// AnyPicturesForPack reads this count; a pack needs at least 30 to count as having
		// pictures there.
		XmlAttribute _attrcount = _document.CreateAttribute("count");
		_attrcount.Value = _data.PictureData.Count.ToString();
		_root.Attributes.Append (_attrcount);

		for (int _cnt = 0; _cnt < _data.PictureData.Count; _cnt++)
		{	
			XmlNode _child = _document.CreateNode(XmlNodeType.Element, "picture", null);
			_root.AppendChild(_child);
			
			XmlAttribute _en_gb = _document.CreateAttribute("en_gb");
			_en_gb.Value = _data.PictureData[_cnt].Name;
			_child.Attributes.Append (_en_gb);
	
			XmlAttribute _de = _document.CreateAttribute("de");
			_de.Value = _data.PictureData[_cnt].DE;
			_child.Attributes.Append (_de);
			
			XmlAttribute _en_us = _document.CreateAttribute("en_us");
			_en_us.Value = _data.PictureData[_cnt].ENUS;
			_child.Attributes.Append (_en_us);
			
			XmlAttribute _es = _document.CreateAttribute("es");
			_es.Value = _data.PictureData[_cnt].ES;
			_child.Attributes.Append (_es);
			
			XmlAttribute _fr = _document.CreateAttribute("fr");
			_fr.Value = _data.PictureData[_cnt].FR;
			_child.Attributes.Append (_fr);
			
			XmlAttribute _it = _document.CreateAttribute("it");
			_it.Value = _data.PictureData[_cnt].IT;
			_child.Attributes.Append (_it);
			
			XmlAttribute _nb = _document.CreateAttribute("nb");
			_nb.Value = _data.PictureData[_cnt].NB;
			_child.Attributes.Append (_nb);
			
			XmlAttribute _sv = _document.CreateAttribute("sv");
			_sv.Value = _data.PictureData[_cnt].SV;
			_child.Attributes.Append (_sv);
			
			XmlAttribute _level = _document.CreateAttribute("level");
			_level.Value = _data.PictureData[_cnt].Level.ToString();
			_child.Attributes.Append (_level);
			
			XmlAttribute _pictureData = _document.CreateAttribute("pictureData");
			// Every picture must have its image bytes set, since Convert.ToBase64String does not
			// accept null.
			_pictureData.Value = Convert.ToBase64String(_data.PictureData[_cnt].PictureData);
			_child.Attributes.Append (_pictureData);
		}
		
		// An empty pack leaves any older file in place and writes no new one.
		if (_data.PictureData.Count > 0)
		{	
			_document.Save(m_DataPath);

			Util.Log (this,"Finished Saving Picture Pack Data");
		}
		else
		{
			Util.Log (this,"Did not save pack data because there are no pictures");
		}
		


		// Set in both branches so that anyone waiting on the save does not hang.
		m_FinishedSavingPackData = true;
	}
	#endregion
	#region LOCAL STORE IMAGE DATA
	/// <summary>
	/// Records when the image of a store pack was last updated.
	/// </summary>
	public class CStoreImage
	{
		public int m_PackID = 0;
		public string m_UpdatedAt = string.Empty;
		
		public CStoreImage()
		{
		}
	}
	
	/// <summary>
	/// Filled from the embedded data/storeimage asset and then extended by SaveStoreImageData.
	/// </summary>
	private List<CStoreImage> m_StoreImages = new List<CStoreImage>();
	private int m_StoreImageDataCount = 0;
	/// <summary>
	/// Reads the Resources asset data/storeimage, a picturepack root with data children carrying
	/// packId and updatedAt, and appends one entry per child; a missing asset changes nothing.
	/// </summary>
	public void LoadLocalStoreImageData()
	{
        TextAsset _textAsset = (TextAsset)Resources.Load ("data/storeimage", typeof(TextAsset));
		
		if (_textAsset == null)
			return;
		
		MemoryStream _memory  = new MemoryStream(_textAsset.bytes);
		XmlTextReader _reader = new XmlTextReader(_memory);
		XmlDocument   _doc    = new XmlDocument();
		_doc.Load(_reader);
		
		XmlNode _root = _doc.SelectSingleNode("picturepack");
		if (_root != null)
		{
			for (int _cnt = 0; _cnt < _root.ChildNodes.Count; _cnt++)
			{
				CStoreImage _image = new CStoreImage();
				_image.m_PackID = int.Parse (_root.ChildNodes[_cnt].Attributes["packId"].InnerText);
				_image.m_UpdatedAt = _root.ChildNodes[_cnt].Attributes["updatedAt"].InnerText;
				
				m_StoreImages.Add (_image);
			}
		}
		else
		{
			Util.Log (this,"Root is NULL");
		}
		
		// FindStoreImageViaPackID searches only this many entries, so entries added later by
		// SaveStoreImageData are not searched until this count is updated.
		m_StoreImageDataCount = m_StoreImages.Count;
		
		Util.Log (this,"Store Image Count: " + m_StoreImageDataCount);
	}
	
	/// <summary>
	/// Returns the first entry for the pack within the first m_StoreImageDataCount entries, or
	/// null.
	/// </summary>
	public CStoreImage FindStoreImageViaPackID(int _packid)
	{
		for (int _cnt = 0; _cnt < m_StoreImageDataCount; _cnt++)
		{
			if (_packid == m_StoreImages[_cnt].m_PackID)
			{
				return m_StoreImages[_cnt];
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Queries up to 500 StoreImage rows with a packId, appends them to m_StoreImages after any
	/// embedded entries, and writes the whole list to storeimage.xml.
	/// </summary>
	public void SaveStoreImageData()
	{
		Util.Log (this,"Getting Store Image Data");
		
		m_ParseQuery = ParseObject.GetQuery("StoreImage")
			.WhereExists("packId")
			.Limit(500);
		
		m_ParseQuery.FindAsync().ContinueWith(t =>
		                                      {	
			var objects = t.Result;
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;		// Store object locally so its easier and quicker to manage
				
				CStoreImage _storeImage = new CStoreImage();
				
				m_ObjectData.TryGetValue<int>("packId",out _storeImage.m_PackID);
				_storeImage.m_UpdatedAt = m_ObjectData.UpdatedAt.ToString();
				
				m_StoreImages.Add (_storeImage);
			}
			
			// Runs inside the callback, so the file is written off the main thread.
			SaveLocalStoreImageData();
		});
	}
	
	/// <summary>
	/// Writes one data element per entry with packId and updatedAt, plus a count on the root, to
	/// the path set in the first Update.
	/// </summary>
	private void SaveLocalStoreImageData()
	{
		Util.Log (this,"Saving Store Image Data");
		
		XmlDocument _document = new XmlDocument();
		XmlNode _root = _document.CreateNode(XmlNodeType.Element, "picturepack", null);
		_document.AppendChild(_root);
		
		XmlAttribute _count = _document.CreateAttribute("count");
		_count.Value = m_StoreImages.Count.ToString();
		_root.Attributes.Append (_count);
		
		for (int _cnt = 0; _cnt < m_StoreImages.Count; _cnt++)
		{	
			XmlNode _child = _document.CreateNode(XmlNodeType.Element, "data", null);
			_root.AppendChild(_child);
			
			XmlAttribute _packId = _document.CreateAttribute("packId");
			_packId.Value = m_StoreImages[_cnt].m_PackID.ToString();
			_child.Attributes.Append (_packId);
			
			XmlAttribute _updatedAt = _document.CreateAttribute("updatedAt");
			_updatedAt.Value = m_StoreImages[_cnt].m_UpdatedAt.ToString();
			_child.Attributes.Append (_updatedAt);
		}
		
		_document.Save(m_LocalStoreImageDataPath);
		
		Util.Log (this,"Finished Saving Store Image Data");
	}
	#endregion
	#region LOADING AND SAVING PERFORMANCE DATA
	
	/// <summary>
	/// Records of one pack from the local file, from the backend by Facebook ID and by device ID,
	/// and those chosen for upload by ProcessPerformanceUploadData.
	/// </summary>
	private List<CPerformance> m_LocalPerformanceData = new List<CPerformance>();
	private List<CPerformance> m_OnlinePerformanceData = new List<CPerformance>();
	private List<CPerformance> m_OnlinePerformanceDataDeviceID = new List<CPerformance>();
	private List<CPerformance> m_PerformanceDataNeedsUploading = new List<CPerformance>();
	
	/// <summary>
	/// Set by the online loaders' callbacks; ProcessPerformanceUploadData does nothing until then.
	/// </summary>
	private bool m_AllowPerformanceDataChecks = false;
	private bool m_LoadedPerformanceDataUsingDeviceID = false;
	
	/// <summary>
	/// Empties all four record lists and blocks upload checks until an online load finishes again.
	/// </summary>
	public void ClearLevelPerformanceDataChecks()
	{
		m_LocalPerformanceData.Clear();
		m_OnlinePerformanceData.Clear();
		m_PerformanceDataNeedsUploading.Clear();
		m_OnlinePerformanceDataDeviceID.Clear();
		
		m_AllowPerformanceDataChecks = false;
	}
	
	/// <summary>
	/// Sets AverageLevelTimer for the selected pack to the mean time of the player's records for
	/// _packid with at least 12 lines, capped at the pack's normal time from the timer table.
	/// Example: a normal time of 90 and records of 60 and 80 give 70; records of 100 and 120 give
	/// 110, which is capped to 90.
	/// </summary>
	public void CalculateAveragePackTime(int _packid)
	{
		Util.Log (this,string.Empty);
		float _original = 0.0f;
		// The selected pack's table time is both the fallback and the upper limit.
		Game.Instance.Main.AverageLevelTimer = CMetaData.Instance.m_LevelTimerOverride.GetPackTime (Game.Instance.Main.m_Map.SelectedPack.m_PackID);
		_original = Game.Instance.Main.AverageLevelTimer;
		
		// With no records at all, the table time stays.
		if (m_UserData.Performance.Count == 0)
			return;
		
		float _total = 0;
		int _count = 0;
		// Only records of this pack with 12 or more lines count.
		for (int _cnt = 0; _cnt < m_UserData.Performance.Count; _cnt++)
		{
			if (m_UserData.Performance[_cnt].PackID == _packid &&
			    m_UserData.Performance[_cnt].m_Lines >= 12)
			{
				_count++;
				_total += (float)m_UserData.Performance[_cnt].Time;
			}
		}
		
		// A count of 0 or 1 becomes 1, so the division never divides by zero.
		if (_count <= 1)
		{
			_count = 1;
		}
		
		// With no matching records the total is 0 and becomes the table time, so the result is
		// that time divided by 1.
		if (_total <= 0)
		{
			_total = _original;
		}
		
		Game.Instance.Main.AverageLevelTimer = _total / _count;

		// Falls back to the table time if the division gives NaN.
		if (float.IsNaN(Game.Instance.Main.AverageLevelTimer))
		{
			Game.Instance.Main.AverageLevelTimer = _original;
		}

		// The result can only be lower than the table time, never higher.
		if (Game.Instance.Main.AverageLevelTimer >= _original)
		{
			Game.Instance.Main.AverageLevelTimer = _original;
		}
	}
	#region SUPPORTING FUNCTIONS
	
	/// <summary>
	/// Creates an element with the given name, appends it under _root and returns it so callers can
	/// add attributes.
	/// </summary>
	XmlNode CreateNewNode(XmlDocument _document, XmlNode _root, string _name)
	{		
		XmlNode _child = _document.CreateNode(XmlNodeType.Element, _name, null);
		_root.AppendChild(_child);
		
		return _child;
	}
	
	void ReadXmlDataString(XmlNode _node, string _value, ref string _variable)
	{
		if (_node != null && _node.Name == _value)
		{
			_variable = _node.Attributes[_value].InnerText;
			return;
		}
	}
	
	/// <summary>
	/// Adds a string attribute to a performance data element.
	/// </summary>
	void AddAttributeToXmlPerformanceData(XmlDocument _document, XmlNode _node, string _name, string _value)
	{
		XmlAttribute _newAttribute = _document.CreateAttribute(_name);
		_newAttribute.Value = _value;
		_node.Attributes.Append (_newAttribute);
	}
	
	/// <summary>
	/// Copies the attribute text and returns true when it exists; otherwise _value is left as it
	/// was and false is returned.
	/// </summary>
	bool GetAttributeFromXml(XmlNode _node, string _name, ref string _value)
	{
		if (_node.Attributes[_name] != null)
		{
			_value = _node.Attributes[_name].InnerText;

			return true;
		}
		
		return false;
	}
	
	public bool PerformanceDataAllowed(double _time, double _bias)
	{
		double _findTime = 0;
		
		for (int _cnt = 0; _cnt < m_UserData.Performance.Count; _cnt++)
		{
			if (m_UserData.Performance[_cnt].Time >= _time)
			{
				_findTime = m_UserData.Performance[_cnt].Time - _time;	
				
				if (_findTime <= _bias)
				{
				}
			}
			else
			{
				_findTime = _time - m_UserData.Performance[_cnt].Time;	
				
				if (_findTime <= _bias)
				{
				}
			}
		}
		
		return true;
	}
	#endregion
	
	
	/// <summary>
	/// Reads performance.xml and adds every record of this pack to both m_UserData.Performance and
	/// m_LocalPerformanceData without clearing them first. The lines, matches, points,
	/// attemptNumber and time attributes must exist, though bad text in them just gives 0;
	/// packTitle and packLevel are optional.
	/// </summary>
	public void LoadPerformanceDataForUserLocal(int _packid)
	{
		Util.Log (this,string.Empty);
		// We don't care about online for the time being
		
		XmlDocument _document = new XmlDocument();
		// The path is set in the first Update; before that no file is found at the empty path.
		if (File.Exists(Instance.LocalPerformanceDataPath))
		{
			_document.Load(Instance.LocalPerformanceDataPath);
		    if (_document != null)
		    {				    
		        XmlNode _root = _document.SelectSingleNode("performance");
				if (_root != null)
				{
					string _packIdString = string.Empty;
					
					for (int _cnt = 0; _cnt < _root.ChildNodes.Count; _cnt++)
					{
						// Records without a packId are skipped.
						if (GetAttributeFromXml(_root.ChildNodes[_cnt], "packId", ref _packIdString))
						{					
							// Check the string matches the right level
							if (_packid == int.Parse (_packIdString))
							{	
								CPerformance _performance = new CPerformance();
								_performance.PackID = int.Parse(_packIdString);
								
								// TryParse leaves 0 in the field when the text is not a number.
								int.TryParse (_root.ChildNodes[_cnt].Attributes["lines"].InnerText, out _performance.m_Lines);
								int.TryParse (_root.ChildNodes[_cnt].Attributes["matches"].InnerText, out _performance.m_Matches);
								int.TryParse (_root.ChildNodes[_cnt].Attributes["points"].InnerText, out _performance.m_Points);
								int.TryParse (_root.ChildNodes[_cnt].Attributes["attemptNumber"].InnerText, out _performance.m_AttemptNumber);
								double.TryParse (_root.ChildNodes[_cnt].Attributes["time"].InnerText, out _performance.m_Time);
								
								// Older records may lack the title and level, so these are read
								// only when present.
								if (_root.ChildNodes[_cnt].Attributes["packTitle"] != null)
								{
									_performance.m_PackTitle = _root.ChildNodes[_cnt].Attributes["packTitle"].InnerText;
								}
								
								if (_root.ChildNodes[_cnt].Attributes["packLevel"] != null)
								{
									int.TryParse (_root.ChildNodes[_cnt].Attributes["packLevel"].InnerText, out _performance.m_PackLevel);
								}
								
								if (PerformanceDataAllowed (_performance.m_Time, 0.01))
								{
									// Added to both lists, so the upload check later compares the
									// local records against the online ones.
									m_UserData.Performance.Add (_performance);
									
									m_LocalPerformanceData.Add (_performance);
								}
							}
						}
					}
		        }
		    }
		}
	}
	
	/// <summary>
	/// Replaces the player's in-memory records, including any loaded from the local file, with the
	/// backend rows for this pack and this Facebook ID. Every field read with Get must exist in
	/// each row.
	/// </summary>
	public void LoadPerformanceDataForUserOnline(int _packid)
	{
		m_HasLoadedPerformanceData = false;

		m_ParseQuery = ParseObject.GetQuery("Performance")
			.WhereEqualTo ("facebookId", m_UserData.FacebookID)
			.WhereEqualTo ("packId",_packid);
		
		m_ParseQuery.FindAsync().ContinueWith (t =>
		                                       {
			var objects = t.Result;
			
			// Clearing happens inside the callback, so the local records stay until the reply
			// arrives.
			m_UserData.Performance.Clear ();
			
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;		// Store object locally so its easier and quicker to manage
				
				// Create a new performance objects and populate it
				CPerformance _performance = new CPerformance();
				
				// Get throws for a missing field, unlike the TryGetValue calls used for the
				// leaderboards.
				_performance.AttemptNumber = m_ObjectData.Get<int>("attemptNumber");
				_performance.Lines = m_ObjectData.Get<int>("lines");
				_performance.Matches = m_ObjectData.Get<int>("matches");
				_performance.PackID = m_ObjectData.Get<int>("packId");
				_performance.Points = m_ObjectData.Get<int>("points");
				_performance.Time = m_ObjectData.Get<double>("time");

				_performance.PackTitle = m_ObjectData.Get<string>("packTitle");
				_performance.PackLevel = m_ObjectData.Get<int>("packLevel");

				if (PerformanceDataAllowed (_performance.m_Time, 0.01))
				{
					m_UserData.Performance.Add (_performance);
					
					m_OnlinePerformanceData.Add (_performance);
				}
			}

			Util.Log (this,"Finished Loading Performance Data: [ " + m_UserData.Performance.Count + " ]");
			
			// Both flags are set last, after the records have been filled.
			m_HasLoadedPerformanceData = true;
			m_AllowPerformanceDataChecks = true;
		});
	}
	
	/// <summary>
	/// Fetches this device's backend records for the pack into m_OnlinePerformanceDataDeviceID,
	/// which ProcessPerformanceUploadData compares with the local records.
	/// </summary>
	public void LoadPerformanceDataForUserOnlineUsingDeviceID(int _packid)
	{
		m_HasLoadedPerformanceData = false;
    		
		// The same device identifier is stored as deviceId in every uploaded row.
		string _device = SystemInfo.deviceUniqueIdentifier.ToString();
		
		m_ParseQuery = ParseObject.GetQuery("Performance")
			.WhereEqualTo ("deviceId", _device)
			.WhereEqualTo ("packId",_packid);
		
		m_ParseQuery.FindAsync().ContinueWith (t =>
		                                       {
			var objects = t.Result;
	
			foreach (var obj in objects)
			{
				ParseObject m_ObjectData = obj;		// Store object locally so its easier and quicker to manage
				
				// Create a new performance objects and populate it
				CPerformance _performance = new CPerformance();
				
				_performance.AttemptNumber = m_ObjectData.Get<int>("attemptNumber");
				_performance.Lines = m_ObjectData.Get<int>("lines");
				_performance.Matches = m_ObjectData.Get<int>("matches");
				_performance.PackID = m_ObjectData.Get<int>("packId");
				_performance.Points = m_ObjectData.Get<int>("points");
				_performance.Time = m_ObjectData.Get<double>("time");

				_performance.PackTitle = m_ObjectData.Get<string>("packTitle");
				_performance.PackLevel = m_ObjectData.Get<int>("packLevel");

				if (PerformanceDataAllowed (_performance.m_Time, 0.01))
				{
					// These go only to the device list, not to m_UserData.Performance.
					m_OnlinePerformanceDataDeviceID.Add (_performance);
				}
			}
			
			Util.Log (this,"Finished Loading Performance Data Using Device ID: [ " + m_UserData.Performance.Count + " ]");
			
			m_AllowPerformanceDataChecks = true;
			m_LoadedPerformanceDataUsingDeviceID = true;
		});
	}
	
	/// <summary>
	/// Builds a Performance row from the user's names and IDs, the result and the selected pack,
	/// and saves it only when NetworkTest reports internet access; otherwise the row is dropped
	/// here.
	/// </summary>
	public void SavePerformanceDataForUserOnline(int _packid, float _time, int _lines, int _matches, int _points)
	{
		Util.Log (this,string.Empty);
		// Upload the most recent performance data to our online store - Basically send it to parse!
		ParseObject _test = new ParseObject("Performance");
		_test["name"] = m_UserData.Name;
		_test["first_name"] = m_UserData.FirstName;
		_test["last_name"] = m_UserData.LastName;
		_test["facebookId"] = m_UserData.FacebookID;
		_test["lines"] = _lines;
		_test["matches"] = _matches;
		_test["packId"] = _packid;
		_test["points"] = _points;
		_test["time"] = _time;
		// The attempt number is the current record count, so it depends on whether the local save
		// of the same result ran before this call.
		_test["attemptNumber"] = m_UserData.Performance.Count;
		_test["deviceId"] = SystemInfo.deviceUniqueIdentifier.ToString();
		
		_test["packTitle"] = Game.Instance.Main.m_Map.SelectedPack.PackTitle;
		_test["packLevel"] = Game.Instance.Main.m_Map.SelectedPack.Level;

        // The save is started and not awaited, and its result is not checked.
        if (NetworkTest.Instance != null && NetworkTest.Instance.DoWeHaveInternetAccess)
		_test.SaveAsync ();
	}
	
	/// <summary>
	/// Adds the result to the in-memory records and appends a data element for it to
	/// performance.xml, creating the file and its root when the file is missing.
	/// </summary>
	public void SavePerformanceDataForUserLocal(int _packid, float _time, int _lines, int _matches, int _points)
	{
		Util.Log (this,string.Empty);
		// Create a new player and make sure we don't save anything twice!
		CPerformance _performance = new CPerformance();
		_performance.Name = m_UserData.Name;
		_performance.PackID = _packid;
		_performance.Time = _time;
		_performance.Lines = _lines;
		_performance.Matches = _matches;
		_performance.Points = _points;
		
		_performance.PackTitle = Game.Instance.Main.m_Map.SelectedPack.PackTitle;
		_performance.PackLevel = Game.Instance.Main.m_Map.SelectedPack.Level;

		// Added before the attempt number is written, so the number counts this record; e.g. three
		// earlier records make this one attempt 4.
		m_UserData.Performance.Add (_performance);
		
		Util.Log (this,Instance.LocalPerformanceDataPath);
		XmlDocument _document = new XmlDocument();
		XmlNode _root = null;
		// An existing file must have a performance root, or adding the new element fails.
		if (File.Exists(Instance.LocalPerformanceDataPath))
		{
			_document.Load(Instance.LocalPerformanceDataPath);
		    _root = _document.SelectSingleNode("performance");
		}
		else
		{
		    _root = _document.CreateNode(XmlNodeType.Element, "performance", null);
		    _document.AppendChild(_root);
		}
		
		XmlNode _child = CreateNewNode(_document, _root, "data");
		AddAttributeToXmlPerformanceData(_document, _child, "name", m_UserData.Name);
		AddAttributeToXmlPerformanceData(_document, _child, "facebookId", m_UserData.FacebookID);
		AddAttributeToXmlPerformanceData(_document, _child, "first_name",m_UserData.FirstName);
		AddAttributeToXmlPerformanceData(_document, _child, "last_name", m_UserData.LastName);
		AddAttributeToXmlPerformanceData(_document, _child, "packId", _packid.ToString());
		AddAttributeToXmlPerformanceData(_document, _child, "lines", _lines.ToString ());
		AddAttributeToXmlPerformanceData(_document, _child, "matches", _matches.ToString ());
		AddAttributeToXmlPerformanceData(_document, _child, "time", _time.ToString ());
		AddAttributeToXmlPerformanceData(_document, _child, "points", _points.ToString ());
		// Matched against the device records' attempt numbers in ProcessPerformanceUploadData.
		AddAttributeToXmlPerformanceData(_document, _child, "attemptNumber", m_UserData.Performance.Count.ToString());
		
		AddAttributeToXmlPerformanceData(_document, _child, "packTitle", Game.Instance.Main.m_Map.SelectedPack.PackTitle);
		AddAttributeToXmlPerformanceData(_document, _child, "packLevel", Game.Instance.Main.m_Map.SelectedPack.Level.ToString());
		
		_document.Save(Instance.LocalPerformanceDataPath);
	}
	
	/// <summary>
	/// Builds one Performance row per record in m_PerformanceDataNeedsUploading and saves them all
	/// in one batch call, without waiting for it; packTitle and packLevel come from the selected
	/// pack, not from each record.
	/// </summary>
	void UploadLocalPerformanceData()
	{
		Util.Log (this,string.Empty);
		List<ParseObject> _performanceData = new List<ParseObject>();
		
		for (int _cnt = 0; _cnt < m_PerformanceDataNeedsUploading.Count; _cnt++)
		{
			ParseObject _test = new ParseObject("Performance");
			_test["name"] = m_UserData.Name;
			_test["first_name"] = m_UserData.FirstName;
			_test["last_name"] = m_UserData.LastName;
			_test["facebookId"] = m_UserData.FacebookID;
			_test["lines"] = m_PerformanceDataNeedsUploading[_cnt].m_Lines;
			_test["matches"] = m_PerformanceDataNeedsUploading[_cnt].m_Matches;
			_test["packId"] = m_PerformanceDataNeedsUploading[_cnt].PackID;
			_test["points"] = m_PerformanceDataNeedsUploading[_cnt].m_Points;
			_test["time"] = m_PerformanceDataNeedsUploading[_cnt].m_Time;
			_test["attemptNumber"] = m_PerformanceDataNeedsUploading[_cnt].AttemptNumber;
			_test["deviceId"] = SystemInfo.deviceUniqueIdentifier.ToString();
		
			_test["packTitle"] = Game.Instance.Main.m_Map.SelectedPack.PackTitle;
			_test["packLevel"] = Game.Instance.Main.m_Map.SelectedPack.Level;
			
			_performanceData.Add (_test);
    	}

	    // One batch request instead of one request per record.
	    ParseExtensions.SaveAllAsync(_performanceData);	
	}
	
	/// <summary>
	/// Adds to the upload list every local record for which no device record has the same pack ID
	/// and attempt number, and uploads them if there are any. Example: local attempts 1, 2 and 3
	/// and device attempts 1 and 2 upload only attempt 3.
	/// </summary>
	public void ProcessPerformanceUploadData()
	{
		if (!m_AllowPerformanceDataChecks)
			return;

		bool _pass = true;
		// Check Level Time Data
		for (int _localCnt = 0; _localCnt < m_LocalPerformanceData.Count; _localCnt++)
		{
			_pass = true;
			// Every device record is compared, so the record is skipped when any one of them
			// matches.
			for (int _deviceCnt = 0; _deviceCnt < m_OnlinePerformanceDataDeviceID.Count; _deviceCnt++)
			{
				if (m_OnlinePerformanceDataDeviceID[_deviceCnt].PackID == m_LocalPerformanceData[_localCnt].PackID &&
				    m_OnlinePerformanceDataDeviceID[_deviceCnt].AttemptNumber == m_LocalPerformanceData[_localCnt].AttemptNumber)
				{
					_pass = false;
				}
			}

			// Only records that no online copy matched are queued.
			if (_pass)
			{
				m_PerformanceDataNeedsUploading.Add (m_LocalPerformanceData[_localCnt]);
			}
		}
		
		Util.Log (this,"[ Add to Performance Data Upload Data ] [ " + m_PerformanceDataNeedsUploading.Count + " ]");
		
		if (m_PerformanceDataNeedsUploading.Count > 0)
		{
			UploadLocalPerformanceData();
		}
	}
	#endregion
	
	
	/// <summary>
	/// One CUserData per friend found on the backend, filled by LoadFriendLevelDataCoroutine.
	/// </summary>
	private List<CUserData> m_FriendData = new List<CUserData>();
	public List<CUserData> FriendData
	{
		get { return m_FriendData; }
	}
	
	/// <summary>
	/// Makes sure the friend data is loaded only once per session.
	/// </summary>
	private bool m_HaveWeLoadedFriendLevelData = false;
	/// <summary>
	/// Waits one frame, collects the friend Facebook IDs, and queries the users with those IDs; the
	/// callback adds a CUserData for each and loads that friend's data.
	/// </summary>
	IEnumerator LoadFriendLevelDataCoroutine()
	{
		yield return null;
		
		m_FriendData.Clear();
		
		string _friendFaceBookID = string.Empty;
		string _friendName = string.Empty;

		ParseQuery<ParseUser> _friendParseQuery = null;
		ParseUser _friendUserQuery = null;
		List<string> _facebookID = new List<string>();
		// Builds the ID list from FriendCount entries of the Facebook friend data.
		for (int _cnt = 0; _cnt < CFacebookMain.Instance.FaceBook.FriendCount; _cnt++)
		{
			_facebookID.Add (CFacebookMain.Instance.FaceBook.FriendData[_cnt].UserID);
		}
		
		// Matches users whose facebookId is in the friend list.
		_friendParseQuery = ParseUser.Query.WhereContainedIn("facebookId",_facebookID);
		
		// The callback adds entries from a worker thread, so m_FriendData may still grow after the
		// coroutine has ended.
		_friendParseQuery.FindAsync().ContinueWith(t =>
		                                           {
			var objects = t.Result;
		
			foreach (var obj in objects)
			{
				_friendUserQuery = obj;		// Store object locally so its easier and quicker to manage

				_friendUserQuery.TryGetValue<string>("facebookId", out _friendFaceBookID);
				_friendUserQuery.TryGetValue<string>("name", out _friendName);
				
				CUserData _data = new CUserData();
				_data.FacebookID = _friendFaceBookID;
				_data.Name = _friendName;
		 		// Added to the list before LoadFriendUserData, so the entry exists even while its
		 		// data is being filled.
		 		m_FriendData.Add (_data);
				_data.LoadFriendUserData (ref _friendUserQuery);

				_data = null;
			}
		});
	}

	/// <summary>
	/// Starts the friend load once; with no friends it returns without setting the flag, so a later
	/// call can still load.
	/// </summary>
	public void LoadFriendLevelData()
	{
		// The flag is checked first, so a second call never starts another query.
		if (m_HaveWeLoadedFriendLevelData || CFacebookMain.Instance.FaceBook.FriendCount == 0)
			return;
		
		m_HaveWeLoadedFriendLevelData = true;

		StartCoroutine(LoadFriendLevelDataCoroutine());
	}
	
	/// <summary>
	/// Saves one IAP row for the current user; an _iapValue of 999 is stored as packId -1 with the
	/// title Lives, and then _pack is not used. Without a logged-in user, nothing is saved.
	/// </summary>
	public void SaveIAPData(CPackData _pack, int _iapValue)
	{	
		Util.Log (this,"[SAVING IAP DATA]: 0");
		
		ParseObject _IAPData = new ParseObject("IAP");

		// In the 999 case _pack is never read, so it may be null there.
		if (_iapValue == 999)
		{
			_IAPData["packId"] = -1;
			_IAPData["packTitle"] = "Lives"; 
		}
		else
		{
			_IAPData["packId"] = _pack.m_PackID;
			_IAPData["packTitle"] = _pack.PackTitle;
		}

		
		// The row is saved only with a current user, whose object ID is stored as user_id.
		if (ParseUser.CurrentUser != null)
		{
		 	_IAPData["user_id"] = ParseUser.CurrentUser.ObjectId;
		 	_IAPData["iapValue"] = _iapValue;
 			_IAPData.SaveAsync();
		}
		
		Util.Log (this,"[SAVING IAP DATA]: 99");
	}
	
	#region NOTIFICATIONS

	/// <summary>
	/// Set by NotificationStart during Start and sent as device_uuid.
	/// </summary>
	private string m_DeviceID = string.Empty;
	public string DeviceID
	{
		get { return m_DeviceID; }
	}

	/// <summary>
	/// Stores Unity's unique device identifier for later device registration.
	/// </summary>
	void NotificationStart()
	{
		m_DeviceID = SystemInfo.deviceUniqueIdentifier;
	}

	/// <summary>
	/// Calls the cloud function notifyOvertakenPlayers with the player name, pack ID, pack title
	/// and the friend IDs.
	/// </summary>
	public void SendBeatenFriendMessage(CPackData _pack, string[] _friendsarray)
	{
		var parameters = new Dictionary<string, object>
		{
			{ "playerName", Instance.UserData.Name},
			{ "packID", _pack.m_PackID},
			{ "packName", _pack.PackTitle},
		    { "friends", _friendsarray}
		};  
		
        // The reply of the cloud function is read but not used.
        ParseCloud.CallFunctionAsync<string>("notifyOvertakenPlayers", parameters).ContinueWith(t => 
		{
			string _testString = t.Result;  
			
			if (_testString != null)
			{
			}
		});
	}

    /// <summary>
    /// Calls the cloud function notifyNewPlayerFriends with the new player's name and friend IDs;
    /// ParseLogin calls it for accounts that look new.
    /// </summary>
    public void SendLoginMessage(string _name, string[] _friends)
    {
        var parameters = new Dictionary<string, object> 
		{
            { "playerName", _name}, 
            { "friends", _friends}
        };  

        ParseCloud.CallFunctionAsync<string>("notifyNewPlayerFriends", parameters).ContinueWith(t => 
		{
			string _testString = t.Result;  
			
			if (_testString != null)
			{
			}
		});
    }

	/// <summary>
	/// Saves a UserDevices row with the device ID, the message token (or -1 without a token source)
	/// and the current user's object ID; it needs a logged-in user, since CurrentUser is read
	/// without a check.
	/// </summary>
	public void SaveUserDeviceMessageData()
	{
		ParseObject _userDataToSend = new ParseObject("UserDevices");
		_userDataToSend["device_type"] = "other"; // We need to make sure we cover the "other" categories to ensure all users can be push notifications!
		_userDataToSend["device_type"] = "android";
		_userDataToSend["device_uuid"] = m_DeviceID;
		// Without the token component, -1 is stored in place of a token.
		if (GCMInspector.Instance != null)
		{
			_userDataToSend["token"] = GCMInspector.Instance.DeviceToken;
		}
		else
		{
			_userDataToSend["token"] = "-1";
		}
		// Called from ParseLogin only after a successful login, when CurrentUser is set.
		_userDataToSend["user_id"] = ParseUser.CurrentUser.ObjectId;
		
		_userDataToSend.SaveAsync();
	}
	#endregion
}
