/*
 * Shows a popup announcing an unlocked booster, with a background, decorations, text, a continue
 * button and an icon for the selected pack's booster, all held in one CGroup so they slide
 * together. Initialise builds the elements once and leaves the group hidden. Show loads the large
 * background on demand, builds the booster icon and starts a one-second click guard. Update turns
 * a continue press or Escape into a slide-off request in m_ModifyPanel. FixedUpdate waits for the
 * slide to reach Finished, then hides the popup, frees the background and switches the game to the
 * PreGame panel.
 */
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public class CBoosterUnlock : CBaseClass
{
    UIQuadObject m_BoosterPanel = null;
    UIQuadObject m_ContinueFlower1 = null;
    UIQuadObject m_ContinueFlower2 = null;
    UIQuadObject m_FrameFlower = null;
    UIQuadObject m_BoosterIcon = null;
    UIQuadObject m_LargePanel = null;
    /// <summary>
    /// The large background quad; it is null until the first Show, and Hide removes it from the
    /// group and destroys its batch.
    /// </summary>
    public UIQuadObject LargePanel
    {
        get { return m_LargePanel; }
    }
    
    
    /// <summary>
    /// Batch behind m_LargePanel; BuildUniqueQuad fills it through a ref argument, and Hide and
    /// Destroy release it.
    /// </summary>
    fenrolio.CQuadBatch m_Panel = null;
    /// <summary>
    /// Non-null exactly while the large background is loaded, so Show and Hide use it to decide
    /// whether to build or free that background.
    /// </summary>
    Material m_PanelMaterial = null;
    
    UIQuadObject m_ContinueButton = null;
    
    CLargeBitmapFont m_Title = null;
    CLargeBitmapFont m_DescriptionTitle = null;
    CLargeBitmapFont m_DescriptionTextLabel1 = null;
    
    /// <summary>
    /// A timer so the player can't click two buttons as they appear
    /// </summary>
    float m_ClickTimer = 0f;
    
    /// <summary>
    /// Counts FixedUpdate ticks before the booster icon appears; 0 or -1 means idle.
    /// </summary>
    int m_FrameCounter = 0;
    
    /// <summary>
    /// Set in Update when a close is requested and consumed in FixedUpdate once the slide-off
    /// animation has finished.
    /// </summary>
    bool m_ModifyPanel = false;
    
    /// <summary>
    /// The panel group that will slide on and off in the right way
    /// </summary>
    protected CGroup m_PanelGroup;
    
    /// <summary>
    /// Builds every element that lasts for the whole life of this object; the large background and
    /// the booster icon are built later, in Show.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();
        
        // Panel Group
        //
        m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());
        
        // Booster Panel
        //
        m_BoosterPanel = Util.BuildQuad("popup/boosterunlock/booster_panel.png", -102, null, new Vector3(760, 810));
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_BoosterPanel);
        
        // Continue Flower 1
        //
        m_ContinueFlower1 = Util.BuildQuad(Game.Instance.m_SmallFlower, -105, null, new Vector3(1228, 1464));
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_ContinueFlower1);
        
        // Continue Flower 2
        //
        m_ContinueFlower2 = Util.BuildQuad(Game.Instance.m_SmallFlower, -105, null, new Vector3(314, 1590));
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_ContinueFlower2);
        
        // Frame Flower
        //
        m_FrameFlower = Util.BuildQuad(Game.Instance.m_SmallFlower, -105, null, new Vector3(156, 586));
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_FrameFlower);
        
        // Continue Button
        //
        m_ContinueButton = Util.BuildQuad("popup/boosterunlock/continue.png", -102, null, new Vector3(768, 1530));
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_ContinueButton);
        
        // Description Text
        //
        m_DescriptionTextLabel1 = new CLargeBitmapFont();
        m_DescriptionTextLabel1.Reference(CFontManager.Instance.Find("128BerlinSansFB"));
        m_DescriptionTextLabel1.Colour = new Color(0.847f, 0.3215f, 0.545f, 1f);
        // The label wraps at 700 units (set below) and is centred on x 768.
        m_DescriptionTextLabel1.SetDetails(CLocalizedStrings.Instance.Get("STRING_PURCHASE_SUCCESS"), new Vector2(768, 1229), 0.55f, 1f, CLargeBitmapFont._Alignment.CENTER, -102);
        m_DescriptionTextLabel1.m_MaxWordWrapWidth = 700;
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_DescriptionTextLabel1);
        
        // Title
        //
        m_Title = new CLargeBitmapFont();
        m_Title.Reference(CFontManager.Instance.Find("72TartineBlack"));
        m_Title.Colour = new Color(0.847f, 0.3215f, 0.545f, 1f);
        // Both titles start as a single space and get no other text anywhere in this class.
        m_Title.SetDetails(" ", new Vector2(880, 530), 1.25f, 0f, CLargeBitmapFont._Alignment.CENTER, -102);
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_Title);
        
        // DescriptionTitle
        //
        m_DescriptionTitle = new CLargeBitmapFont();
        m_DescriptionTitle.Reference(CFontManager.Instance.Find("72TartineBlack"));
        m_DescriptionTitle.Colour = new Color(0.847f, 0.3215f, 0.545f, 1f);
        m_DescriptionTitle.SetDetails(" ", new Vector2(768, 1120), 1.25f, 0f, CLargeBitmapFont._Alignment.CENTER, -102);
        
        // Add to Panel Group
        //
        m_PanelGroup.Add(m_DescriptionTitle);
        
        // The group is hidden and updated once here, directly after Hide, rather than waiting for
        // this class's own FixedUpdate.
        m_PanelGroup.Hide();
        m_PanelGroup.FixedUpdate();    
    }

    public override void FixedUpdate()
    {
        // ModifyBoosterIcon sets the counter to 5, so the icon appears on the fifth tick (5, 4, 3,
        // 2, 1, 0). The extra decrement leaves it at -1, so the "> 0" check stays false until the
        // next icon is built.
        if (m_FrameCounter > 0)
        {
            m_FrameCounter--;
        
            if (m_FrameCounter == 0)
            {
                m_BoosterIcon.Show();
                m_FrameCounter--;
            }
        }
        
        // Closing is deferred to here so the popup vanishes only after the group has slid fully
        // off screen.
        if (m_ModifyPanel && m_PanelGroup.State == CGroup._AnimState.Finished)
        {
            m_ModifyPanel = false;
            // Resets the group to StaticOff so the Finished state is not seen again on the next
            // tick.
            m_PanelGroup.State = CGroup._AnimState.StaticOff;
            Game.Instance.GamePanels.HidePanel();
            Hide();
            
            Game.Instance.Main.SetState(CGame_Panels._PanelType.PreGame);
        }
        
        // Advances the group's slide animation each fixed tick, including the slide-off that the
        // block above waits for.
        Util.FixedUpdateClass(m_PanelGroup);
    }
    
    public override void Update()
    {
        base.Update();
        
        // Show sets the timer to 1, so the continue button is ignored for about one second after
        // the popup appears. Clamping keeps it at 0 afterwards instead of letting it grow ever
        // more negative.
        m_ClickTimer -= Time.deltaTime;
        m_ClickTimer = Mathf.Clamp(m_ClickTimer, 0f, 1f);
        
        // Checks that the button was being pressed in the previous controller state, so one press
        // starts one slide-off.
        if (m_ClickTimer <= 0f && Util.CheckPrevClickState(ref m_ContinueButton, CGame_Controller._STATE.Pressing))
        {
            m_PanelGroup.State = CGroup._AnimState.SlidingOff;
            CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            m_ModifyPanel = true;
        }
        
        // The back key starts the slide-off and marks the panel for closing. The actual close still
        // happens in FixedUpdate once the group state is Finished.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            m_PanelGroup.State = CGroup._AnimState.SlidingOff;
            m_ModifyPanel = true;
        }
    }
    
    /// <summary>
    /// Frees the large background whether or not it is loaded, then the texts and each quad batch.
    /// The icon's batch is freed only if an icon was built.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();
        
        // Remove the reference we currently have
        //
        m_PanelGroup.Remove(m_LargePanel);
        m_PanelMaterial = null;
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
        m_Panel = null;
        
        // Destroy
        //
        Util.Destroy(ref m_Title);
        Util.Destroy(ref m_DescriptionTitle);
        Util.Destroy(ref m_DescriptionTextLabel1);
        
        fenrolio.UIQuadBatcher.Instance.Destroy(m_ContinueButton.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterPanel.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_ContinueFlower1.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_ContinueFlower2.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_FrameFlower.QuadBatch, true);
        if (m_BoosterIcon != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
        }
    }
    
    public void Hide()
    {
        // The background is loaded only between Show and Hide. Removing it from the group and
        // clearing the material means the next Show reloads it, and UnloadUnusedAssets can release
        // the material that is no longer referenced.
        if (m_PanelMaterial != null)
        {
            // Small Panel
            //
            m_PanelGroup.Remove(m_LargePanel);
            m_PanelMaterial = null;
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
            m_Panel = null;
            Resources.UnloadUnusedAssets();
        }
        
        m_ContinueButton.Hide();
        m_BoosterPanel.Hide();
        m_DescriptionTextLabel1.Hide();
        m_Title.Hide();
        m_DescriptionTitle.Hide();
        m_ContinueFlower1.Hide();
        m_ContinueFlower2.Hide();
        m_FrameFlower.Hide();
        
        if (m_BoosterIcon != null)
        {
            m_BoosterIcon.Hide();
        }
        
        // Hides every element one by one and then the group as a whole, then resets it so the next
        // Show starts the slide from the beginning.
        m_PanelGroup.Hide();
        m_PanelGroup.Reset();
    }
    
    public void Show()
    {
        Util.Log(this, "");
        
        // The group is reset both before and after Show, so the slide-on starts fresh whatever
        // state a previous close left it in.
        m_PanelGroup.Reset();
        
        // Drops any close request still pending, so an old request cannot close the popup as soon
        // as it appears.
        m_ModifyPanel = false;
        
        if (m_PanelMaterial == null)
        {
            m_PanelMaterial = (Material)(Resources.Load("materials/BoosterUnlockPanel"));
            // Drawn at depth -101, with the other popup elements mostly at -102 and -105.
            m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101, new Vector3(768, 1024));
            m_PanelGroup.Add(m_LargePanel);
        }
        
        m_ContinueButton.Show();
        m_BoosterPanel.Show();
        m_DescriptionTextLabel1.Show();
        m_Title.Show();
        m_DescriptionTitle.Show();
        m_ContinueFlower1.Show();
        m_ContinueFlower2.Show();
        m_FrameFlower.Show();
        // Rebuilds the icon for whichever pack is selected now. The icon starts hidden and
        // FixedUpdate reveals it a few ticks later.
        ModifyBoosterIcon();
        
        m_ClickTimer = 1f;
        
        m_PanelGroup.Show();
        m_PanelGroup.Reset();
        
        // Called on every Show, after all elements are visible.
        Game.Instance.DisableBooster();
    }
    
    void ModifyBoosterIcon()
    {
        // The previous icon is taken out of the group and its batch destroyed before a new one is
        // built, so repeated showings do not pile up quads.
        if (m_BoosterIcon != null)
        {
            m_PanelGroup.Remove(m_BoosterIcon);
            fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
            m_BoosterIcon = null;
        }
        
        float _SizeModifier = 1.3f;
        Vector2 _BoosterPosition = new Vector3(772, 826);
        // With no selected pack the method returns before building an icon or setting the frame
        // counter, so no icon is shown.
        CPackData _Pack = Game.Instance.Main.m_Map.SelectedPack;
        if (_Pack == null)
        {
            return;
        }
        
        // Each case picks a texture and a base size, which is scaled by 1.3: for example 252x227
        // becomes 327.6x295.1 and 284x227 becomes 369.2x295.1. Cases 0 and 7 share a texture but
        // differ in width, and cases 8 to 11 reuse case 4's texture and size. Depth -305 is lower
        // than every other element here.
        switch(_Pack.Booster)
        {
            case 0:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(252, 227) * _SizeModifier);
                break;
            case 1:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeline.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(252, 227) * _SizeModifier);
                break;
            case 2:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeze.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(229, 227) * _SizeModifier);
                break;
            case 3:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_fire.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(229, 227) * _SizeModifier);
                break;
            case 4: 
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(284, 227) * _SizeModifier);
                break;
            case 5:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_bingowings.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(229, 227) * _SizeModifier);
                break;
            case 6:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_random.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(229, 227) * _SizeModifier);
                break;
            case 7:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(229, 227) * _SizeModifier);
                break;
            case 8:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(284, 227) * _SizeModifier);
                break;
            case 9:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(284, 227) * _SizeModifier);
                break;
            case 10:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(284, 227) * _SizeModifier);
                break;
            case 11:
                m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -305, null, _BoosterPosition);
                m_BoosterIcon.SetSize(new Vector2(284, 227) * _SizeModifier);
                break;
        }
        
        // The icon is built hidden; the counter then delays showing it by five fixed ticks.
        m_BoosterIcon.Hide();
        m_FrameCounter = 5;
        
        // Adding the icon to the group makes it slide with the rest of the popup, and lets the
        // next call remove it again.
        m_PanelGroup.Add(m_BoosterIcon);
    }
}
