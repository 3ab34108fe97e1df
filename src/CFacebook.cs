/*
 * Login asks FB for the public profile and friends permissions; on success it marks the session
 * and runs AlreadyLoggedInProcess, which sends two graph requests whose callbacks fill the
 * username and rebuild the friend list from the answer's "data" array. Neither callback reads what
 * the other writes. Friend pictures are then requested for each friend still without a texture,
 * and each answer's data.url goes to CFacebookMain, which shares progress through
 * SingleFaceBookFriendImageLoaded.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Text.Json;
using Facebook;

/// <summary>
/// The player's Facebook session: logs in through FB, then fetches the user's name and friends
/// and hands picture URLs to CFacebookMain to load through WWW.
/// </summary>
public class CFacebook
{
	/// <summary>
	/// One friend's graph id and picture; a null FacebookImage is what marks the picture as still
	/// to fetch.
	/// </summary>
	public class CFriendData
	{
		public CFriendData( string _userid )
		{
			m_UserID = _userid;
		}

		private string
			m_UserID;

		public string
			UserID
		{
			get { return m_UserID; }
		}

		private Texture2D
			m_FacebookImage = null;

		public Texture2D
			FacebookImage
		{
			get { return m_FacebookImage; }
			set { m_FacebookImage = value; }
		}

		private bool
			m_GrabbedPictureData = false;

		public bool
			GrabbedPictureData
		{
			get { return m_GrabbedPictureData; }
			set { m_GrabbedPictureData = value; }
		}
	}

	private bool
		m_IsInitialised = false;

	public bool
		IsInitialised
	{
		get { return m_IsInitialised; }
	}

	/// <summary>
	/// Asks FB each time, while HaveWeLoggedIn is set true within this class only by a successful
	/// LoginCallback.
	/// </summary>
	public bool
		IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	private bool
		m_HaveWeLoggedIn = false;

	public bool
		HaveWeLoggedIn
	{
		get { return m_HaveWeLoggedIn; }
		set { m_HaveWeLoggedIn = value; }
	}

	private string
		m_Username = string.Empty;

	public string
		Username
	{
		get { return m_Username; }
	}

	/// <summary>
	/// The friends answer as it came from the graph; null until it arrives.
	/// </summary>
	private string
		m_Friends = null;

	public object
		Friends
	{
		get { return m_Friends; }
	}

	private List<CFriendData>
		m_FriendData = new List<CFriendData>();

	public List<CFriendData>
		FriendData
	{
		get { return m_FriendData; }
	}

	public int
		FriendCount
	{
		get { return m_FriendData.Count; }
	}

	private Texture2D
		m_UserTexture = null;

	public Texture2D
		UserTexture
	{
		get { return m_UserTexture; }
		set { m_UserTexture = value; }
	}

	public void
		SetInit()
	{
		m_IsInitialised = true;
		Util.Log( this, "Facebook initialised" );
	}

	public void
		Login()
	{
		FB.Login( "public_profile,user_friends", LoginCallback );
	}

	private void
		LoginCallback( FBResult _result )
	{
		// An error or FB still reporting logged out both count as failure, leaving HaveWeLoggedIn
		// as it was and starting no fetches.
		if(_result.Error != null || !FB.IsLoggedIn)
		{
			Util.Log( this, "Facebook: login failed: " + _result.Error );
			return;
		}

		m_HaveWeLoggedIn = true;
		AlreadyLoggedInProcess();
	}

	/// <summary>
	/// Fetches the user's name and friends for a session that is already logged in.
	/// </summary>
	public void
		AlreadyLoggedInProcess()
	{
		FB.API( "/me?fields=id,name", HttpMethod.GET, UserCallback );
		FB.API( "/me/friends?fields=id,name", HttpMethod.GET, FriendsCallback );
	}

	private void
		UserCallback( FBResult _result )
	{
		if(_result.Error != null)
		{
			Util.Log( this, "Facebook: user: " + _result.Error );
			return;
		}

		// The answer must be JSON with a "name" property; GetProperty throws when it is missing
		// rather than leaving the name empty.
		using(JsonDocument _doc = JsonDocument.Parse( _result.Text ))
		{
			m_Username = _doc.RootElement.GetProperty( "name" ).GetString();
		}
		Util.Log( this, "Facebook user: " + m_Username );
	}

	private void
		FriendsCallback( FBResult _result )
	{
		if(_result.Error != null)
		{
			Util.Log( this, "Facebook: friends: " + _result.Error );
			return;
		}

		// Clearing first lets a repeated friends answer replace the list instead of adding
		// duplicates; pictures held by the old entries go with them.
		m_FriendData.Clear();
		using(JsonDocument _doc = JsonDocument.Parse( _result.Text ))
		{
			foreach(JsonElement _friend in _doc.RootElement.GetProperty( "data" ).EnumerateArray())
			{
				m_FriendData.Add( new CFriendData( _friend.GetProperty( "id" ).GetString() ) );
			}
		}
		// Set only after the list is built, so Friends stays null until a friends answer has been
		// parsed.
		m_Friends = _result.Text;
		Util.Log( this, "Facebook friends: " + m_FriendData.Count );
	}

	/// <summary>
	/// Reads "data.url" from a picture answer; null when it has none.
	/// </summary>
	private string
		PictureURL( FBResult _result )
	{
		if(_result.Error != null)
		{
			Util.Log( this, "Facebook: picture: " + _result.Error );
			return null;
		}

		using(JsonDocument _doc = JsonDocument.Parse( _result.Text ))
		{
			JsonElement _data, _url;
			// TryGetProperty turns a missing "data" or "url" into a null result instead of an
			// exception, so callers simply skip loading.
			if(_doc.RootElement.TryGetProperty( "data", out _data ) && _data.TryGetProperty( "url", out _url ))
				return _url.GetString();
		}
		return null;
	}

	public void
		MyPictureCallback( FBResult _result )
	{
		string _url = PictureURL( _result );
		if(_url != null)
			CFacebookMain.Instance.LoadUserPicture( _url );
	}

	public void
		GetAllFriendImages()
	{
		// Friends that already have a picture are passed over, so calling this again fetches only
		// the missing ones.
		foreach(CFriendData _friend in m_FriendData)
		{
			if(_friend.FacebookImage == null)
				GetSingleFriendImage( _friend.UserID );
		}
	}

	/// <summary>
	/// Clears CFacebookMain.SingleFaceBookFriendImageLoaded until this friend's picture is in.
	/// </summary>
	public void
		GetSingleFriendImage( string _facebookid )
	{
		CFriendData _friend = GetFriendViaFaceBookID( _facebookid );
		// True only when the friend is known and already has a picture; an unknown id sets it
		// false and the request still goes out.
		CFacebookMain.Instance.SingleFaceBookFriendImageLoaded = _friend != null && _friend.FacebookImage != null;
		if(CFacebookMain.Instance.SingleFaceBookFriendImageLoaded)
			return;

		// With redirect=false the graph answers with JSON carrying data.url rather than the image
		// itself, which is why the answer goes through PictureURL.
		FB.API( CFacebook_Util.GetPictureURL( _facebookid, 128, 128 ), HttpMethod.GET,
		       ( FBResult _result ) => {
			string _url = PictureURL( _result );
			if(_url != null)
				CFacebookMain.Instance.LoadFriendPicture( _url, _facebookid );
		});
	}

	public CFriendData
		GetFriendViaFaceBookID( string _facebookid )
	{
		// Exact string match on the id; the first match wins and an unknown id gives null.
		foreach(CFriendData _friend in m_FriendData)
		{
			if(_friend.UserID == _facebookid)
				return _friend;
		}
		return null;
	}

	public Texture
		GetFriendImageViaFacebookID( string _facebookid )
	{
		CFriendData _friend = GetFriendViaFaceBookID( _facebookid );
		return _friend != null ? _friend.FacebookImage : null;
	}

	public void
		InviteAll()
	{
		FB.AppRequest( "Come and play Picture Bingo with me!", null, "Invite Friends", InviteCallback );
	}

	private void
		InviteCallback( FBResult _result )
	{
		// The error when there is one, otherwise the raw answer text.
		Util.Log( this, "Facebook: invite: " + (_result.Error ?? _result.Text) );
	}
}
