/*
 * Runs the Facebook SDK setup as a polled sequence: FixedUpdate calls InitialiseFacebook every
 * physics step, and one-shot flags move it through delayed SDK init, login, score setup, friend
 * image loading and the user's picture request. Nothing happens while DisableFacebook is true,
 * which is the default, or while NetworkTest reports no internet access. LoadUserPicture and
 * LoadFriendPicture start download coroutines that write into the shared CFacebook object's user
 * texture and friend data. Other code reaches the component through the static Instance, which is
 * set only in Start.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class CFacebookMain : MonoBehaviour 
{
	private static CFacebookMain 
		m_Instance = null;
	
	public bool 
		m_AutoLogin = false;
	
	public bool
		m_LoadFriendsImages = false;

	/// <summary>
	/// Defaults to true, which makes InitialiseFacebook return at once; it must be cleared in the
	/// inspector or through DisableFacebook before any Facebook work happens.
	/// </summary>
	public bool
		m_DisableFacebook = true;

	public bool
		DisableFacebook
	{
		get { return m_DisableFacebook; }
		set { m_DisableFacebook = value; }
	}

	public static CFacebookMain 
		Instance 
	{
		get { return m_Instance; }
	}

	public CFacebook 
		m_FaceBook;

	public CFacebook_Scores
		m_FacebookScores;

	private CInvitation
		m_Invitation;

	public CFacebook
		FaceBook
	{
		get { return m_FaceBook; }
	}

	public CFacebook_Scores
		FacebookScores
	{
		get { return m_FacebookScores; }
	}

	public CInvitation
		Invitation
	{
		get { return m_Invitation; }
	}

	/// <summary>
	/// Set before WaitAndInit starts, so the polling launches the SDK init only once, even though
	/// CFacebook reports itself initialised only after the init callback.
	/// </summary>
	private bool
		m_FacebookInitialised = false;

	private bool
		m_FaceBookScoresGet = false;

	private bool
		m_StartedToLoadUserImage = false;

	private bool
		m_SingleFaceBookFriendImageLoaded = false;

	public bool
		SingleFaceBookFriendImageLoaded
	{
		get { return m_SingleFaceBookFriendImageLoaded; }
		set { m_SingleFaceBookFriendImageLoaded = value; }
	}

	public bool
		isLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}
	
	private bool
		m_ErrorInitialising = false;
	
	public bool
		ErrorInitialising
	{
		get { return m_ErrorInitialising; }
		set { m_ErrorInitialising = value; }
	}
	
	public void 
		SetInit()
	{
		m_FaceBook.SetInit();
	}
	
	private IEnumerator WaitAndInit() 
	{
		// Waits one second before calling FB.Init. An exception thrown by the call is logged and
		// recorded in ErrorInitialising, and no retry follows because m_FacebookInitialised stays
		// true.
		yield return new WaitForSeconds(1f);

		try
		{
			FB.Init( SetInit, null, null ); 
		}
		catch
		{
			Util.Log( this, "Unable to connect to facebook" );
			m_ErrorInitialising = true;
			yield break;
		}
	}

	private bool
		m_HaveWeLoadedUserPicture = false;

	public IEnumerator GetUserTextureUsingWWW( string _url )
	{
		if(!FB.IsLoggedIn)
			yield break;

		WWW www = new WWW( _url );
		
		yield return www;
		
		if(www.error != null) 
		{
			Util.Log( this, "Facebook: Loading user image ERROR: " + www.error );
			www.Dispose();
			yield break;
		}

		// The downloaded bytes are used only when no user texture exists yet, so a later download
		// leaves the existing texture unchanged; LoadImage resizes the 256 by 256 texture to the
		// image's own size.
		if(m_FaceBook.UserTexture == null)
		{
			m_FaceBook.UserTexture = 
				new Texture2D(256, 256, TextureFormat.RGB24, false);

			m_FaceBook.UserTexture.LoadImage( www.bytes );
		}
		www.Dispose();
	}

	public IEnumerator GetFriendTextureUsingWWW( string _url, string _facebookid )
	{
		if(!FB.IsLoggedIn)
			yield break;
		
		WWW www = new WWW( _url );
		
		yield return www;
		
		if(www.error != null) 
		{
			Util.Log( this, "Facebook: Loading user image ERROR: " + www.error );
			www.Dispose();
			yield break;
		}

		Util.Log( this, "Checking friend data: [Count: " + m_FaceBook.FriendData.Count + "]" );
		foreach(CFacebook.CFriendData _frienddata in m_FaceBook.FriendData)
		{
			// Matches the whole UserID. Only the first matching friend gets the texture.
			if(string.Equals( _frienddata.UserID, _facebookid, System.StringComparison.OrdinalIgnoreCase ))
			{
				Util.Log( this, "We have found the facebook friend image" );
				// Only the first matching friend gets the texture, and
				// SingleFaceBookFriendImageLoaded is raised for other code to poll; if no friend
				// matches, the download is dropped.
				_frienddata.FacebookImage = www.texture;
				m_SingleFaceBookFriendImageLoaded = true;
				break;
			}
		}
		www.Dispose();
	}

	public void
		GetUserPicture()
	{
		// The flag is set as soon as the request is sent, so the 256 by 256 picture request goes
		// out at most once, whatever its result.
		if(!m_StartedToLoadUserImage)
		{
			string url = CFacebook_Util.GetPictureURL( 
				FB.UserId, 256, 256
				);
			
			FB.API( url, Facebook.HttpMethod.GET, 
			       FaceBook.MyPictureCallback );

			m_StartedToLoadUserImage = true;
		}
	}

	public void
		LoadUserPicture( string _url )
	{
		StartCoroutine(
			GetUserTextureUsingWWW( _url )
		);
	}

	public void
		LoadFriendPicture( string _url, string _facebookid )
	{
		StartCoroutine(
			GetFriendTextureUsingWWW( _url, _facebookid )
		);
	}

	void Start () 
	{
		m_Instance = this;
	}

	public void 
		InitialiseFacebook()
	{
		if(m_DisableFacebook)
			return;

		if(m_FaceBook == null)
		{
			m_FaceBook = new CFacebook();
			m_FacebookScores = new CFacebook_Scores();
		}

		// Check To See If We Have Internet Access
		if(NetworkTest.Instance != null)
		{
			if(NetworkTest.Instance.DoWeHaveInternetAccess)
			{
				if(m_FaceBook != null)
				{
					if(!m_FaceBook.IsInitialised)
					{
						if(!m_FacebookInitialised)
						{
							m_FacebookInitialised = true;
							Util.Log( this, "Attempting Connection" );
							StartCoroutine( WaitAndInit() );
						}
					}
					else
					{
						// Check to see if we have already logged in
						if(!FaceBook.HaveWeLoggedIn)
						{
							if(!FB.IsLoggedIn)
							{
								if(m_AutoLogin)
								{
									Util.Log( this, "Trying to login!" );
									Instance.FaceBook.Login();
								}
							}
							else
							{
								Instance.FaceBook.AlreadyLoggedInProcess();
								FaceBook.HaveWeLoggedIn = true;
							}
						}
					}
					
					// Check for getting Scores from Facebook
					if(m_FaceBook != null && m_FacebookScores != null)
					{
						// Scores are initialised and requested once the SDK is ready and the user
						// is logged in; the scores object's IsInitialised keeps this step from
						// repeating.
						if(m_FaceBook.IsInitialised && 
						   !m_FacebookScores.IsInitialised &&
						   m_FaceBook.IsLoggedIn)
						{
							Util.Log( this, "FacebookScore: Initialising Facebook Scores" );
							m_FacebookScores.Initialise();
							m_FacebookScores.Get();
						}
					}
					
					// Get the scores from facebook and load them!
					if(m_FacebookScores != null)
					{
						if(m_FacebookScores.IsInitialised &&
						   !m_FaceBookScoresGet)
						{
							// Friend images are handled once, after scores are initialised and a
							// friends list exists; m_FaceBookScoresGet is set even when image
							// loading is skipped.
							if(m_FaceBook.Friends != null)
							{
								if(!m_FaceBookScoresGet && m_FaceBook.Friends != null)
								{
									// Load All Friends Images (but not if using an app where we are not supporting images!)
									if(m_LoadFriendsImages)
									{
										Util.Log( this, "Load all friends images" );
										Instance.FaceBook.GetAllFriendImages();
									}
									else
									{
										Util.Log( this, "Skip Loading of Friend Images" );
									}
									m_FaceBookScoresGet = true;
								}
							}
						}
					}
				}
				
				// This runs separately from the branches above, so the user's picture is requested
				// on the first poll that finds an SDK login.
				if(FB.IsLoggedIn && !m_HaveWeLoadedUserPicture)
				{
					Util.Log( this, "Loading User Picture" );
					GetUserPicture();
					m_HaveWeLoadedUserPicture = true;
				}
			}
		}
	}

	void FixedUpdate () 
	{
		InitialiseFacebook();
	}

	void Update()
	{
	}

	void OnApplicationQuit() 
	{
		// *** Invitations ***
		if(m_Invitation != null)
		{
			m_Invitation.Destroy();
		}
	}
}
