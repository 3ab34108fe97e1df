using UnityEngine;
using System.Collections.Generic;

using Parse;

using enums;
using fenrolio;

public class CEdgeStalk : CBaseClass
{
	public enum _State
	{
		SlideIn,
		SlideOut
	}
	////////////////////////////////////////////////
	/// METHODS
	////////////////////////////////////////////////
	public override void Initialise()
	{	// Initialise main methods

		base.Initialise();
	}
	public override void FixedUpdate()
	{	// Fixed update call

		base.FixedUpdate();

        {   // Build/initialise techniques we'll use later

            if(!m_Initialised)
            {   // Build side map clouds and stalks

                {   //  Initialse values

                    m_Scale = 1;
                    m_CamWidth = 1024f;

                    if(CScreenOffsetChanger.Instance.SelectedDevice != null)
                        m_CamWidth = 1024 * CScreenOffsetChanger.Instance.SelectedDevice.m_DeviceOverrideScale;

                    // Moves the width a quarter of the way back towards 1024. Example: an override
                    // scale of 0.8 gives 819.2, a difference of 204.8, and a final width of 870.4.
                    float diff = 1024- m_CamWidth;
                    m_CamWidth += (diff/4);
                }

                m_SideMap = GameObject.Find("SideMap");

                Atlas_Image cloud = CAtlasManager.Instance.Image("topcloud.png");

                {   // Side cloud

                    for(int i=0; i < m_SideClouds.Length; i++)
                    {   // Loop through ALL clouds build them

                        m_SideClouds[i] = Util.BuildQuad("topcloud.png", -8f);
                        m_SideClouds[i].Position = new Vector3(m_CamWidth + (80f * m_Scale), 500f + (i * 1000f));
                        m_SideClouds[i].RotationOffset = 90f;
                        m_SideClouds[i].SetSize(new Vector2(1000f, 220f));
                        m_SideClouds[i].Anchor = _ORIGIN.BottomLeft;
                        m_SideClouds[i].SetUV(new Rect(cloud.UV.x, cloud.UV.y,
                                                       cloud.UV.width - 0.01f, 
                                                       cloud.UV.height - 0.03f));
                        m_SideClouds[i].QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;
                    }
                }
                { // Popup skirts
                    m_WhiteBox = Util.BuildQuad("topcloud.png", -8f);
                    m_WhiteBox.Position = new Vector3(m_CamWidth + (300f * m_Scale), 1250.0f);
                    m_WhiteBox.RotationOffset = 90f;
                    m_WhiteBox.SetSize(new Vector2(3000f, 400f));
                    m_WhiteBox.Anchor = _ORIGIN.BottomLeft;
                    m_WhiteBox.SetUV(new Rect(cloud.UV.x  + 0.03f, cloud.UV.y + 0.07f, 
                                                       cloud.UV.width - 0.03f, 
                                                       cloud.UV.height - 0.03f));
                    m_WhiteBox.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;
                }
                m_Initialised = true;
            }

            if(m_MaxButtonCount == 0)
            {   // Set this the once

                m_MaxButtonCount = 0;
                for(int i=0; i < CParse.Instance.m_CompletePackList.Count; i++)
                {   // Loop through all the packs

                    // Only pack IDs from 1 to 999 count towards the map length; any other ID is
                    // left off the strip.
                    if(CParse.Instance.m_CompletePackList[i].m_PackID > 0 && CParse.Instance.m_CompletePackList[i].m_PackID < 1000)
                        ++m_MaxButtonCount;
                }

                // Uses the count of packs as an index into the button positions, so that list must
                // hold at least m_MaxButtonCount + 1 entries. If no pack has an ID from 1 to 999
                // the count stays zero and nothing is built until one is listed.
                if(m_MaxButtonCount == 0)
                    return;

                m_MaxButtonPositionHeight = Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[m_MaxButtonCount].y;
                Util.Log(this, "[BANNER] Max Button Height Position: " + m_MaxButtonPositionHeight);

                // One stalk texture covers 512 units, so the count is the map height over 512
                // rounded down, plus two to cover the remainder and the top. Example: a height of
                // 5000 gives 9 + 2 = 11 stalks.
                m_MaxStalks = (int)(m_MaxButtonPositionHeight / 512) + 2;

                Util.Log(this, "[BANNER] Max Stalks Needed: " + m_MaxStalks);                

                // How much the stalks and banner need to be scaled by
                m_StalkScale = Game.Instance.m_CameraHeight / m_MaxButtonPositionHeight * 0.98f;

                // Size of each stalk after scale applied
                m_HeightOffset = 512 * m_StalkScale;

                {   // Build stalks on map

                    float stalkOffset = 0.0f;
                    m_StalkID = 0;
                    for(int i=0; i < m_MaxStalks; i++)
                    {   // Loop through all stalks to create

                        stalkOffset = Game.Instance.Main.m_Map.OFFSETS[m_StalkID] * m_StalkScale;

                        UIQuadObject quad = null;
                        Util.BuildUniqueQuad(ref quad, Game.Instance.Main.m_Map.m_StalkTextures[m_StalkID], -15);
                        quad.SetSize(new Vector2(1024 * m_StalkScale, 512.0f * m_StalkScale));
                        quad.Position = new Vector3(m_CamWidth + stalkOffset + (100.0f*m_Scale), (i * m_HeightOffset) + (m_HeightOffset/2.0f));
                        quad.Anchor = _ORIGIN.BottomLeft;
                        m_Stalks.Add(quad);
                        quad.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;

                        ++m_StalkID;
                        // Wraps back to the first texture after twelve, so OFFSETS and
                        // m_StalkTextures must each hold at least twelve entries.
                        if(m_StalkID >= 12)
                            m_StalkID = 0;
                    }   // End loop build stalks

                    // Map-to-strip ratio used by the outline and every picture. It has no 0.98
                    // factor, unlike m_StalkScale, so the outline size is slightly larger than the
                    // stalks' scale.
                    float heightScale      = (Game.Instance.CameraHeight/m_MaxButtonPositionHeight);
                    float vectWidth     = 1536.0f;
                    float vectHeight    = Game.Instance.CameraHeight;
                    Util.BuildUniqueQuad(ref m_ScreenOverlay, (Texture2D)Resources.Load("textures/screen_outline"), -100);                
                    m_OutlineSize       = new Vector2(vectWidth*(heightScale), vectHeight*(heightScale)*0.99f);
                    m_OutlinePosition   = new Vector2(m_CamWidth + (100.0f*m_Scale), m_OutlineSize.y/2.0f);

                    m_ScreenOverlay.Position = m_OutlinePosition;
                    m_ScreenOverlay.SetSize(m_OutlineSize);
                    m_ScreenOverlay.Anchor = _ORIGIN.BottomLeft;
                    m_ScreenOverlay.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;
                }   // End build page overlay
            }

            if(CMetaData.Instance.m_AllowSideMap)
            {   // See if we need to slide in and out?
                
                if(m_State == _State.SlideOut)
                {
                    // The timer only counts down while sliding out, and the strip waits until it
                    // reaches zero before it moves. It is never reset here, so the delay happens
                    // only once.
                    m_ReleaseTimer -= Time.deltaTime;

                    if(m_ReleaseTimer <= 0.0f)
                        m_Offset.x += Time.deltaTime * 900.0f;
                }
                else if(m_State == _State.SlideIn)
                    m_Offset.x -= Time.deltaTime * 900.0f;
            }

            if(m_MaxButtonCount > 0)
            {   // Assign the x position ONLY

                // Apply banner offset
                m_Offset.x = Mathf.Clamp(m_Offset.x, 305f, 600f);
                m_SideMap.transform.position = m_Offset;

                float heightScale      = (Game.Instance.CameraHeight/m_MaxButtonPositionHeight);
                // Follows the swiper's vertical scroll using the same 0.98 scale as the pictures,
                // so the outline marks the part of the map that is on screen.
                m_OutlinePosition   = new Vector2(m_CamWidth + (100.0f*m_Scale), (m_OutlineSize.y/2.0f) +(CSwiper.Instance.OffsetPosition.y * heightScale * 0.98f));
                m_ScreenOverlay.Position = m_OutlinePosition;

            



                // Until friend data arrives, only the player's own picture is shown and it is
                // moved up as MaxLevelReached changes. When friend data arrives, that single
                // picture is removed and the friend pictures are built once.
                if(!m_DoWeHaveFriendData)
                {
                    if(CParse.Instance.FriendData.Count > 0)
                    {
                        ClearLocalImage();
                        InitialiseFriendImages();
                        m_DoWeHaveFriendData = true;
                    }
                    else
                    {
                        if(m_FriendPictures.Count == 0)
                        {
                            InitialiseLocalImage();
                        }
                        else
                        {
                            UpdateLocalImage();
                        }
                    }
                }


                if(m_FriendCount > 0 && m_DoWeHaveFriendData)
                {   // At least one friend has been built before, we check if we have pictures

                    // Indexes FriendData with the count taken when the pictures were built, so the
                    // friend list must not shrink afterwards.
                    for(int i=0; i < m_FriendCount; i++)
                    {   // Loop through all of our friends and see if we've got a picture

                        if(CParse.Instance.FriendData[i].FriendData != null)
                        {   // We've just assigned this

                            // GrabbedPictureData means each texture is copied only once, after its
                            // image has finished downloading.
                            if(!CParse.Instance.FriendData[i].FriendData.GrabbedPictureData && CParse.Instance.FriendData[i].FriendData.FacebookImage != null)
                            {   // Assign texture over (facebook implementation)
                                m_FriendPictures[i].m_FriendMaterial.SetTexture("_MainTex", CParse.Instance.FriendData[i].FriendData.FacebookImage);
                                CParse.Instance.FriendData[i].FriendData.GrabbedPictureData = true;
                            }
                        }
                    }
                }
            }
		}
	}
    /// <summary>
    /// Destroys only the first entry, because this list holds exactly one picture while it is in
    /// local mode.
    /// </summary>
    public void ClearLocalImage()
    {
        if(m_FriendPictures.Count == 0)
            return;

        UIQuadBatcher.Instance.Destroy(m_FriendPictures[0].m_FriendBackground.QuadBatch);
        UIQuadBatcher.Instance.Destroy(m_FriendPictures[0].m_FriendPicture.QuadBatch);

        m_FriendPictures.Clear();
    }
    /// <summary>
    /// The background sits 4 units below the picture so it frames it.
    /// </summary>
    private void UpdateLocalImage()
    {
        float heightScale      = (Game.Instance.CameraHeight/m_MaxButtonPositionHeight);

        m_FriendPictures[0].m_LevelPosition = CMetaData.Instance.MaxLevelReached;
        Vector2 position = (Vector2)m_FriendPictures[0].m_FriendBackground.Position;
        // The stored level follows MaxLevelReached, so the picture moves up as the player does.
        position.y = (Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[m_FriendPictures[0].m_LevelPosition].y * heightScale * 0.98f) - 4;
        m_FriendPictures[0].m_FriendBackground.Position = position;


        position = (Vector2)m_FriendPictures[0].m_FriendPicture.Position;
        position.y = (Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[m_FriendPictures[0].m_LevelPosition].y * heightScale * 0.98f);
        m_FriendPictures[0].m_FriendPicture.Position = position;
    }
    private void InitialiseLocalImage()
    {
        float heightScale      = (Game.Instance.CameraHeight/m_MaxButtonPositionHeight);

        CEdgeStalkFriend data = new CEdgeStalkFriend();
        data.m_UserData = CParse.Instance.UserData;
        data.m_LevelPosition = CMetaData.Instance.MaxLevelReached;

        data.m_FriendBackground = Util.BuildQuad("popup/pregame/face_background.png", -90);
        data.m_FriendBackground.SetSize(new Vector2(110, 110));
        data.m_FriendBackground.Anchor = _ORIGIN.BottomLeft;
        data.m_FriendBackground.Position = new Vector2(m_CamWidth + m_Offset.x + (50f * m_Scale), (Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[data.m_LevelPosition].y * heightScale * 0.98f) - 4);
        data.m_FriendBackground.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;

                        // Build material to be used on player info(mask and texture)
        data.m_FriendMaterial = new Material((Material)Resources.Load("materials/FriendsImage"));
        data.m_FriendMaterial.SetTexture("_MainTex", (Texture2D)Resources.Load("textures/friendcutout"));
        data.m_FriendMaterial.SetTexture("_MaskTex", (Texture2D)Resources.Load("textures/friendcutout"));

        // The player's picture uses the fairy icon on a unique quad. The masked material built
        // above is not attached to it.
        Util.BuildUniqueQuad(ref data.m_FriendPicture, Game.Instance.m_FairyIcon, -95);
        
        data.m_FriendPicture.SetSize(new Vector2(90, 90));
        data.m_FriendPicture.Anchor = _ORIGIN.BottomLeft;

        data.m_FriendPicture.Position = new Vector2(m_CamWidth + m_Offset.x + (50f * m_Scale), Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[data.m_LevelPosition].y * heightScale * 0.98f);
        data.m_FriendPicture.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;
        data.m_FriendPicture.FlipHorizontal();

        m_FriendPictures.Add(data);
    }
    private void InitialiseFriendImages()
    {
        m_PlacementPositions.Clear();

        float heightScale      = (Game.Instance.CameraHeight/m_MaxButtonPositionHeight);

        Vector3 position = Vector3.zero;
        for(int i=0; i < CParse.Instance.FriendData.Count; i++)
        {
            CEdgeStalkFriend data   = new CEdgeStalkFriend();

            // Store original data and positions to build around
            data.m_UserData     = CParse.Instance.FriendData[i];
            // Friends are placed at their highest gold pack, which must be a valid index into the
            // button positions.
            data.m_LevelPosition = CParse.Instance.FriendData[i].GetHighestGoldPack();

            position.x = m_CamWidth + m_Offset.x + (50f * m_Scale);  // Indent from position
            position.y = Game.Instance.Main.m_Map.ButtonLoaderScroll.m_AllButtonPositions[data.m_LevelPosition].y * heightScale * 0.98f; // Height position
            position.z = 0f;

            // Pushes this picture left until it is more than 70 units from every picture already
            // placed, so overlapping friends spread sideways.
            CheckPlacement(ref position, 70);

            m_PlacementPositions.Add(position);

            // Build picture frame
            data.m_FriendBackground = Util.BuildQuad("popup/pregame/face_background.png", -90 + (i*(0.5f)));
            data.m_FriendBackground.SetSize(new Vector2(110, 110));
            data.m_FriendBackground.Anchor = _ORIGIN.BottomLeft;
            data.m_FriendBackground.Position = new Vector2(position.x, position.y - 4);
            data.m_FriendBackground.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;

            // Build material to be used on player info(mask and texture)
            data.m_FriendMaterial = new Material((Material)Resources.Load("materials/FriendsImage"));
            data.m_FriendMaterial.SetTexture("_MainTex", (Texture2D)Resources.Load("textures/friendcutout"));
            data.m_FriendMaterial.SetTexture("_MaskTex", (Texture2D)Resources.Load("textures/friendcutout"));

            // Build player picture
            data.m_FriendPicture = Util.BuildUniqueQuad(data.m_FriendMaterial, ref data.m_FriendImageQuad, -150+ (i*0.5f));
            
            data.m_FriendPicture.SetSize(new Vector2(90, 90));
            data.m_FriendPicture.Anchor = _ORIGIN.BottomLeft;

            data.m_FriendPicture.Position = new Vector2(position.x, position.y);
            data.m_FriendPicture.QuadBatch.ObjectPtr.transform.parent = m_SideMap.transform;

			// The Facebook friend record is linked here so that FixedUpdate can copy its image
			// once GetAllFriendImages has fetched it.
			CParse.Instance.FriendData[i].FriendData = CFacebookMain.Instance.FaceBook.GetFriendViaFaceBookID(CParse.Instance.FriendData[i].FacebookID);
            m_FriendPictures.Add(data);
        }
        CFacebookMain.Instance.FaceBook.GetAllFriendImages();
        m_FriendCount = m_FriendPictures.Count;
    }
    /// <summary>
    /// Moves the position left 5 units at a time and recurses until it is clear of its neighbours.
    /// Every clash adds another level of recursion, and the loop keeps checking the remaining
    /// entries after the inner call returns.
    /// </summary>
    private void CheckPlacement(ref Vector3 _position, float _radius)
    {
        float distance = 0.0f;

        for(int i=0; i < m_PlacementPositions.Count; i++)
        {   // Loop through all placed images

           distance = Vector3.Magnitude(_position - m_PlacementPositions[i]);                  // Get distance inbetween
           if(distance <= _radius)
           {   // its too close lets move it! - recursive
               _position.x -= 5;
               CheckPlacement(ref _position, _radius);
           }
        }
    }
    public override void Destroy()
    {   // Destroy main methods
        base.Destroy();

        // Clouds, stalks, the white box, the screen outline and the pictures are released here.
        for(int i = 0; i < m_SideClouds.Length; i++)                // Destroy all of our seperate clouds
        	UIQuadBatcher.Instance.Destroy(m_SideClouds[i].QuadBatch);
        for(int i = 0; i < m_Stalks.Count; i++)                     // Destroy all of our seperate stalks
        	UIQuadBatcher.Instance.Destroy(m_Stalks[i].QuadBatch);

        m_Stalks.Clear();                                           // Clear out our collection of stalk quads

        UIQuadBatcher.Instance.Destroy(m_WhiteBox.QuadBatch);
        if(m_ScreenOverlay != null)                                 // Built once a pack is listed
        	UIQuadBatcher.Instance.Destroy(m_ScreenOverlay.QuadBatch);
        for(int i = 0; i < m_FriendPictures.Count; i++)             // Destroy our own or our friends' pictures
        {
        	UIQuadBatcher.Instance.Destroy(m_FriendPictures[i].m_FriendBackground.QuadBatch);
        	UIQuadBatcher.Instance.Destroy(m_FriendPictures[i].m_FriendPicture.QuadBatch);
        }
        m_FriendPictures.Clear();
    }
    public void Hide()
    {   // Hide the element
        
    }
    public void Show()
    {   // Show the element
        
    }

    ////////////////////////////////////////////////
    // VARIABLES
    ////////////////////////////////////////////////
    public _State m_State                   = _State.SlideOut;                      // Whether we're going in/out or hidden
    public float m_ReleaseTimer             = 1.0f;

    private Vector3 m_Offset                = new Vector3(500.0f, 0f, 0f);          // Offset from screen position

    // Map Banner Variables
    private int m_MaxButtonCount              = 0;                                  // Number of maps 
    private float m_MaxButtonPositionHeight   = 0;                                  // Position of the end of the map
    private float m_HeightOffset              = 0;                                  // Height offset for stalks scaled
    private int m_MaxStalks                   = 0;                                  // Maximum stalks needed to complete screen coverage
    private int m_StalkID                     = 0;                                  // Stalk to start at
    private float m_StalkScale                = 1.0f;

    // Overlay
    private Vector2 m_OutlineSize   = Vector2.zero;
    private Vector2 m_OutlinePosition = Vector2.zero;

    // Sidemap pieces
    private UIQuadObject[] m_SideClouds = new UIQuadObject[3];                      // All of our side clouds
    private List<UIQuadObject> m_Stalks = new List<UIQuadObject>();                 // All of our side stalks
    private float m_Scale = 1.0f;                                                   // Scale up to width
    private UIQuadObject m_ScreenOverlay = null;                                   // Screen cutout
    private UIQuadObject m_WhiteBox      = null;                                    // Behind letters

    private GameObject m_SideMap        = null;                                     // Game world transform for side map
    private float m_CamWidth            = 0.0f;                                     // Width of the camera screen size
    private bool m_Initialised                  = false;                            // Initialised?
    private List<UnityEngine.Vector3> m_PlacementPositions = new List<Vector3>();   // All of our placement positions so we can build around them

    private List<CEdgeStalkFriend> m_FriendPictures = new List<CEdgeStalkFriend>();

    private bool m_DoWeHaveFriendData           = false;                            // Do we have the data from the server to build from
    private int m_FriendCount                   = 0;                                // Friend Count
}
