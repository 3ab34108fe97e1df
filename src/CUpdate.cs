/*
 * Drives a progress panel shown while picture packs download through CParse. Initialise builds the
 * pack background, the pack icon and five text lines into one CGroup and leaves them hidden. Show
 * resets the group, slides it on, loads the large backing panel on first use and asks CParse to
 * refresh its data and restart its coroutine. FixedUpdate then polls CParse each tick to update
 * the icon, pack name, pack count and percentage, and slides the group off once CParse has built
 * an empty missing-pack list. Hide unloads the backing panel and hides everything, and Destroy
 * releases the built objects.
 */
#define _VERBOSE_LOG_
using System;
using System.Collections.Generic;

using Parse;
using UnityEngine;
public class CUpdate : CBaseClass
{
    public CUpdate()
	{
		
	}

    /// <summary>
    /// Holds every visual of the panel; showing, hiding, sliding and fixed updates all go through
    /// it.
    /// </summary>
    CGroup									     m_PanelGroup;

    public CGroup PanelGroup
    {
        get { return m_PanelGroup; }
    }

    /// <summary>
    /// Backing quad that Show builds from the panel material; Hide or Destroy removes it again.
    /// </summary>
    UIQuadObject							m_LargePanel;

    public UIQuadObject LargePanel
    {
        get { return m_LargePanel; }
    }

    /// <summary>
    /// Batch that Show's BuildUniqueQuad fills for m_LargePanel; it is destroyed and set to null
    /// together with the material.
    /// </summary>
    fenrolio.CQuadBatch					 m_Panel;
    /// <summary>
    /// Show and Hide use this as the flag for whether the large panel is loaded.
    /// </summary>
    Material							 m_PanelMaterial;

    CLargeBitmapFont							  m_Title;
    CLargeBitmapFont							  m_Downloading;
    CLargeBitmapFont							  m_PackName;
    CLargeBitmapFont							  m_TotalPercentage;
    CLargeBitmapFont                              m_TotalPicturePacks;
    UIQuadObject							      m_PackIcon;
    UIQuadObject                                  m_PackBackground;

    /// <summary>
    /// Set once the slide-off has started, so FixedUpdate stops updating progress until Show clears
    /// it.
    /// </summary>
    bool                                          m_ModifyPanel;

    /// <summary>
    /// Starts as a 4x4 placeholder and is replaced by each pack icon that UpdatePicturePack loads.
    /// </summary>
    Texture2D                                     m_Texture;

    int                                           m_MissingPackID = -1;
    int                                           m_PreviousMissingPackID = -1;

    public override void Initialise()
    {
        base.Initialise();

        // Every element below is added to this group, so the group's hide, show and slide states
        // apply to all of them.
        m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());

		m_PackBackground										= Util.BuildQuad("popup/pregame/levelindicator.png", -305.0f, null, new Vector3(768.0f, 1070.0f), enums._ORIGIN.Center);
        m_PackBackground.SetSize(new Vector2(480.0f, 480.0f));

        m_PanelGroup.Add(m_PackBackground);

        // The icon starts hidden and is shown only once UpdatePicturePack has a pack texture.
        Util.BuildUniqueQuad(ref m_PackIcon, (Texture2D)Resources.Load("textures/small_star_green"), -306.0f, new Vector3(768.0f, 1070.0f), enums._ORIGIN.Center);
        m_PackIcon.SetSize(new Vector2(280.0f, 280.0f));
        m_PackIcon.Hide();

        m_PanelGroup.Add(m_PackIcon);

        m_Title										   = new CLargeBitmapFont();
        m_Title.Reference(CFontManager.Instance.Find("72TartineBlack"));
        // Channel values given out of 255 are divided by 255 to fit Unity's 0 to 1 colour range.
        m_Title.Colour								   = new Color(173.0f / 255.0f, 68.0f / 255.0f, 144.0f / 255.0f, 1.0f);
        m_Title.SetDetails("Updating..", new Vector2(768.0f, 560.0f), 1.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -105.0f);
        m_Title.Hide();
        m_PanelGroup.Add(m_Title);

		m_Downloading								   = new CLargeBitmapFont();
        m_Downloading.Reference(CFontManager.Instance.Find("128BerlinSansFB"));
        m_Downloading.Colour						   = new Color(0.0f, 0.0f, 0.0f, 0.6f);
        m_Downloading.SetDetails("Downloading Pack", new Vector2(768.0f, 730.0f), 0.6f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -105.0f);
        m_Downloading.Hide();

        m_PanelGroup.Add(m_Downloading);

        m_PackName                                     = new CLargeBitmapFont();
        m_PackName.Reference(CFontManager.Instance.Find("128BerlinSansFB"));
        m_PackName.Colour                              = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        // The pack name starts as a single space and is filled from CParse during the download.
        m_PackName.SetDetails(" ", new Vector2(768.0f, 1380.0f), 0.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -105.0f);
        m_PackName.Hide();

        m_PanelGroup.Add(m_PackName);

        m_TotalPicturePacks                            = new CLargeBitmapFont();
        m_TotalPicturePacks.Reference(CFontManager.Instance.Find("128BerlinSansFB"));
        m_TotalPicturePacks.Colour                     = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        m_TotalPicturePacks.SetDetails("0 / 0 Packs Downloaded", new Vector2(768.0f, 1500.0f), 0.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -105.0f);
        m_TotalPicturePacks.Hide();

        m_PanelGroup.Add(m_TotalPicturePacks);

        m_TotalPercentage                              = new CLargeBitmapFont();
        m_TotalPercentage.Reference(CFontManager.Instance.Find("128BerlinSansFB"));
        m_TotalPercentage.Colour                       = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        m_TotalPercentage.SetDetails("0.0% Downloaded", new Vector2(768.0f, 1600.0f), 0.6f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -105.0f);
        m_TotalPercentage.Hide();

        m_PanelGroup.Add(m_TotalPercentage);

        // The texture is created only if none exists yet, so calling Initialise again keeps the
        // current one.
        if (m_Texture == null)
        {
            m_Texture                                        = new Texture2D(4, 4, TextureFormat.RGB24, false);
            m_Texture.wrapMode                               = TextureWrapMode.Clamp;
        }

        m_PanelGroup.Hide();
        m_PanelGroup.FixedUpdate();

        return;
    }

    /////////////////////////////////////////////////////////////////////////////
    public override void Update()
    {
        base.Update();

        return;
    }

    public override void FixedUpdate()
    {
        // Nothing is read until CParse exists; the group still gets its fixed update below either
        // way.
        if(CParse.Instance != null)
        {
            // The pack name is shown as soon as the real download starts, and this check runs even
            // after the slide-off has begun.
            if(CParse.Instance.StartedActualPicturePacksDownload)
            {
                m_PackName.Show();
            }

            // Progress is read only after CParse has finished building the missing-ID list, and
            // not after the slide-off has begun.
            if (!m_ModifyPanel && CParse.Instance.FinishedBuildingMissingIDList)
            {
                if (CParse.Instance.MissingPackID.Count > 0)
                {
                    if (!CParse.Instance.FinishedDownloadingNewOnlinePictures)
                    {
                        m_MissingPackID = CParse.Instance.MissingPackIDCounter;

                        if (m_MissingPackID != m_PreviousMissingPackID)
                        {
                            m_PreviousMissingPackID = m_MissingPackID;
                        }

                        // The current pack's icon is reloaded on every fixed tick while downloads
                        // are still running.
                        UpdatePicturePack();

	 				    // Share of packs done: with 4 missing packs and a counter of 1, 100 / 4 *
	 				    // 1 gives 25, shown as 25.00% Downloaded.
	 				    float _percent = ((100.0f / CParse.Instance.MissingPackID.Count) * CParse.Instance.MissingPackIDCounter);
 					    m_TotalPercentage.Text(_percent.ToString("0.00") + "% Downloaded", true);
                        m_PackName.Text(CParse.Instance.DownloadingPackName, true);
                        // Shows the counter against the list size, for example 1 / 4 Packs
                        // Downloaded.
                        m_TotalPicturePacks.Text(CParse.Instance.MissingPackIDCounter.ToString() + " / " + CParse.Instance.MissingPackID.Count + " Packs Downloaded", true);
                    }
                }
                else
                {
                    // An empty missing list ends the panel, but only while the group is StaticOn
                    // and CParse's check interval is below 5 seconds; setting m_ModifyPanel makes
                    // the slide-off start only once.
                    if(m_PanelGroup.State == CGroup._AnimState.StaticOn && CParse.Instance.m_CheckPicturePacksEverySeconds < 5.0f)
                    {
                        m_ModifyPanel = true;
                        m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                    }
                }
            }
        }

        // Runs on every tick, including ticks where CParse does not exist.
        Util.FixedUpdateClass(m_PanelGroup);

        return;
    }

    public void UpdatePicturePack()
    {
        // Loads the icon from Resources by the downloading pack's ID, so ID 12 resolves to
        // data/packicons/12.
        m_Texture                                              = (Texture2D)Resources.Load("data/packicons/" + CParse.Instance.DownloadingPackID.ToString());
        m_PackIcon.MaterialPtr.mainTexture                     = m_Texture;
        // The UVs cover the whole texture, from 0,0 to 1,1.
        m_PackIcon.SetUV(0.0f, 0.0f, 1f, 1f);
        m_PackIcon.Show();

        return;
    }

    public override void Destroy()
    {
        base.Destroy();
        Util.Destroy(ref m_PackName);
        Util.Destroy(ref m_Title);
        Util.Destroy(ref m_Downloading);
        Util.Destroy(ref m_TotalPercentage);
        Util.Destroy(ref m_TotalPicturePacks);
        Util.Destroy(m_PackIcon);
        Util.Destroy(m_PackBackground);

        // Destroy releases the large panel without checking the material first, unlike Hide.
        m_PanelGroup.Remove(m_LargePanel);
        m_PanelMaterial                              = null;
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
        m_Panel                                      = null;

        return;
    }

    public void Hide()
    {
        // The large panel is torn down only if Show loaded it; UnloadUnusedAssets then lets Unity
        // free assets that nothing references any more.
        if (m_PanelMaterial != null)
        {
            m_PanelGroup.Remove(m_LargePanel);
            m_PanelMaterial                              = null;
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
            m_Panel                                      = null;
            Resources.UnloadUnusedAssets();
        }

        m_PackName.Hide();
        m_Title.Hide();
        m_Downloading.Hide();
        m_TotalPercentage.Hide();
        m_PackIcon.Hide();
        m_PackBackground.Hide();
        m_TotalPicturePacks.Hide();

        // The group is hidden and reset here, and Show resets it again before sliding on.
        m_PanelGroup.Hide();
        m_PanelGroup.Reset();

        return;
    }

    public void Show()
    {
        // Sets Game's PreviousPanel to None before this panel takes over.
        Game.Instance.GamePanels.PreviousPanel         = CGame_Panels._PanelType.None;

        m_PanelGroup.Reset();
        m_PanelGroup.FixedUpdate();
        m_PanelGroup.State = CGroup._AnimState.SlidingOn;
        // Clears the slide-off flag so FixedUpdate's progress and slide-off logic run again for
        // this showing.
        m_ModifyPanel = false;

        // The material and large panel are loaded only on the first Show, or on the first Show
        // after Hide released them.
        if (m_PanelMaterial == null)
        {
            m_PanelMaterial                              = (Material)Resources.Load("materials/BoosterUnlockPanel");
            m_LargePanel                                 = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101.0f, new Vector3(768.0f, 1024.0f), enums._ORIGIN.Center);

            m_PanelGroup.Add(m_LargePanel);
        }

        m_PanelGroup.Show();
        m_PackName.Show();
        m_Title.Show();
        m_Downloading.Show();
        m_TotalPercentage.Show();
        // The icon stays hidden until FixedUpdate has a pack to show.
        m_PackIcon.Hide();
        m_PackBackground.Show();
        m_TotalPicturePacks.Show();

        // These CParse calls run after the panel is made visible, so the panel is already up while
        // CParse refreshes its store and user data and restarts its coroutine.
        CParse.Instance.CheckAndUpdateLocalStoreData(500, 0, true);
        CParse.Instance.ForceLoadUserData();
        CParse.Instance.UserData.SaveUserPackDataLocal();
        CParse.Instance.ForceRestartOfCoroutine(0.5f);

        return;
    }
}
