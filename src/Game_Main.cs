/*
 * Runs one timed round of the picture game and the screens around it. The round has a countdown
 * timer, a charge bar that fills on correct Next presses, and a randomly chosen picture that
 * slides up above one of five grid columns. Update handles per-frame input and the countdown.
 * FixedUpdate ticks the grid, charger, tutorial and boosters, applies any queued panel change and
 * animates the column picture. SetState and CheckPanelDisplay only set m_PanelType and
 * m_ModifyPanel, and the next FixedUpdate calls ShowPanel, so every panel switch lands one tick
 * later. When the timer hits zero, CheckPanelDisplay either offers a Continue or awards stars and
 * moves to the post-game panel, and SavePerformanceData stores the time from
 * CalculateTotalTimeUsed.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Parse;
using Unibill;

/// <summary>
/// Game-screen controller for the round. Many methods reach their own state through
/// Game.Instance.Main instead of this, so reads and writes only agree when that reference is this
/// object.
/// </summary>
public class Game_Main
{
    /// <summary>
    /// Charge bar widget. It is loaded with m_MaxBoosterBarValue as its maximum, raised by
    /// AddToCharger and emptied by ClearCharger.
    /// </summary>
    Widget.CTimer m_Charger;
    /// <summary>
    /// Alpha of the expired charge bar. It moves between 0 and 1 at 2 per second, so one fade down
    /// and back up takes one second.
    /// </summary>
    private float m_ChargerAlpha = 1.0f;
    private UIQuadObject m_PowerBar;
    private CAudioManager.CSound m_ChargedAudio;
    private bool m_FadeDown = true;
    /// <summary>
    /// Seconds left in the round. Update subtracts frame time and DeductTime or purchases change
    /// it; the initial 600 is replaced by ResetLevelData before play.
    /// </summary>
    private float m_LevelTimer = 600.0f;
    /// <summary>
    /// Base round length that ResetLevelData copies into m_LevelTimer unless a gold-star race time
    /// applies.
    /// </summary>
    private float m_AverageLevelTimer = 60.0f;
    /// <summary>
    /// Value of m_LevelTimer when the round began; elapsed time is this minus m_LevelTimer.
    /// </summary>
    private float m_StartLevelTime = 0;
    private float m_MaxBoosterBarValue = 100.0f;
    /// <summary>
    /// Seconds ClickNext removes when Next is pressed while the current picture is on the grid.
    /// </summary>
    private float m_DeductTimeOnWrongAnswer = 3.0f;
    /// <summary>
    /// Delay before the column picture appears. It is reset to 2 for each new picture and counted
    /// down in the Hidden picture state.
    /// </summary>
    private float m_PauseBeforeShowPicture = 2.0f;
    /// <summary>
    /// Charge added per correct Next press; with the defaults that is 15 against a bar maximum of
    /// 100.
    /// </summary>
    private float m_AddToChargeAmount = 15.0f;
    private Game_Main._State m_State = Game_Main._State.Playing;
    private fenrolio.CQuadBatch m_Background;
    private UIQuadObject m_PicturePanel;
    private UIQuadObject m_UIScore;
    private UIQuadObject m_UIHourGlass;
    private UIQuadObject m_UIFriend;
    private UIQuadObject m_UITarget;
    private UIQuadObject m_UIMilestoneBar;
    private UIQuadObject m_BackgroundQuad;
    private UIQuadObject m_BoosterIcon;
    private UIQuadObject m_LivesQuads;
    private UIQuadObject m_NextButton;
    private CBoosters._Booster m_SelectedLevelBooster;
    private CPictureData m_CurrentPictureData;
    /// <summary>
    /// Set by ModifyTargetStar only when all three stars are earned; FixedUpdate then shows the
    /// friend face overlay during play while logged in.
    /// </summary>
    private bool m_ShowWeShowFaceImage = false;

    private CGrid m_Grid;
    public CMap m_Map;
    private CBoosters m_Boosters;
    /// <summary>
    /// Panel on screen. None means a round is in progress, and most per-frame game logic runs only
    /// in that case.
    /// </summary>
    private CGame_Panels._PanelType m_PanelType = CGame_Panels._PanelType.None;
    /// <summary>
    /// Queued panel change flag. It is set together with m_PanelType and consumed by FixedUpdate,
    /// which calls ShowPanel and clears it.
    /// </summary>
    private bool m_ModifyPanel = false;
    /// <summary>
    /// Column of the current picture and of the one before it, with -1 meaning none.
    /// SelectCurrentPicture uses the previous one to avoid repeating a column.
    /// </summary>
    private int m_SelectedColumn = -1, m_PreviousColumn = -1;
    private bool m_IgnoreDataLoading = false;

    /// <summary>
    /// Stars already earned on the selected pack. They decide which line target the round aims for
    /// and whether CheckPanelDisplay offers a Continue.
    /// </summary>
    private bool m_BronzeStarFlag, m_SilverStarFlag, m_GoldStarFlag;
    private bool m_DidWeDeductLife;
    private CLargeBitmapFont m_MilestoneText, m_NextButtonText;
    private CLargeBitmapFont m_LivesCountText;
    
    private CPerformance m_FriendAboveYou;
    private CPerformance m_UserPreviousPerformance;
    /// <summary>
    /// Filled by FindFriendsBetweenTimes and FindPlayersBetweenTimes, then turned into id arrays
    /// for the beaten message.
    /// </summary>
    private List<CPerformance> m_FriendsYouHaveBeaten = new List<CPerformance>();
    private List<CPerformance> m_PlayersYouHaveBeaten = new List<CPerformance>();
    
    private Material m_FriendMaterial;
    public fenrolio.CQuadBatch m_FriendImagePanel;
    private Texture2D m_FaceTexture;
    private UIQuadObject m_FaceOverlay;
    private CBounce m_HourGlassBounce;
    /// <summary>
    /// True only while Update handles a Next press, so DeductTime skips its own negative sound and
    /// only the sound chosen by Update plays.
    /// </summary>
    private bool m_IgnoreCheckAudio;
    public bool m_HaveWeBeatenFriendsTime;

    /// <summary>
    /// When false, the next Show skips rebuilding the round and only refreshes the booster icon;
    /// Show sets it back to true afterwards.
    /// </summary>
    private bool m_EnableGameReset = true;

    /// <summary>
    /// Seconds the column picture rests before the pulse starts.
    /// </summary>
    private float m_PulsePictureTimer = 3.0f;
    

    private CAudioManager.CSound m_AmbientMusic;
    private CTutorial m_Tutorial;

    /// <summary>
    /// Continues bought this round, seconds played inside the latest continue (capped at 30 by
    /// FixedUpdate), and whether that clock is running. All three feed CalculateTotalTimeUsed.
    /// </summary>
    public int m_ContinuesUsed = 0;
    public float m_TimeWithContinueUsed = 0.0f;
    public bool m_AreWeWithinContinue = false;

    private bool m_InGameCheat;
    /// <summary>
    /// Set by Show for players at level 1 or below. In that case the Next button and charge bar are
    /// made transparent and ProcessCharger does nothing.
    /// </summary>
    private bool tutorialGame;
    private UIQuadObject m_PictureHolder;
    private UIQuadObject m_PictureTextHolder;
    private CLargeBitmapFont m_LineTextLabel;
    /// <summary>
    /// Grid cell holding the current picture, captured when the picture stops rising. It is the
    /// target of the pulse.
    /// </summary>
    private CGrid.CImage m_ActualPictureInGrid;
    private UIQuadObject m_ColumnPicture;
    private Texture2D m_ColumnTexture;
    /// <summary>
    /// Step of the column picture animation that ProcessColumnPicture advances once per fixed tick.
    /// </summary>
    private _PictureState m_PictureState;
    private CLargeBitmapFont m_TimerText;
     
    public Widget.CTimer Charger
    {
        get { return (m_Charger); }
    }

    public float StartLevelTime
    {
        get { return (m_StartLevelTime); }
        set { m_StartLevelTime = value; }
    }

    public float LevelTimer
    {
        get { return (m_LevelTimer); }
        set { m_LevelTimer = value; }
    }

    public float AverageLevelTimer
    {
        get { return (m_AverageLevelTimer); }
        set { m_AverageLevelTimer = value; }
    }

    public float MaxBoosterBarValue
    {
        get { return (m_MaxBoosterBarValue); }
        set { m_MaxBoosterBarValue = value; }
    }

    public float DeductTimeOnWrongAnswer
    {
        get { return (m_DeductTimeOnWrongAnswer); }
        set { m_DeductTimeOnWrongAnswer = value; }
    }

    public float PauseBeforeShowPicture
    {
        get { return (m_PauseBeforeShowPicture); }
        set { m_PauseBeforeShowPicture = value; }
    }

    public float AddToChargeAmount
    {
        get { return (m_AddToChargeAmount); }
        set { m_AddToChargeAmount = value; }
    }

    /// <summary>
    /// Builds the charge bar background and its timer widget, starts the bar empty and disabled,
    /// hides the full-charge particles and loads the looping full-charge sound once. Initialise
    /// calls this before Hide, which touches m_PowerBar and m_Charger without null checks.
    /// </summary>
    private void InitialiseCharger()
    {
        m_PowerBar = Util.BuildQuad("screens/powerbar_background.png", -1, null, new Vector3(1095.0f, 1878.0f, 0.0f), enums._ORIGIN.Center);
        m_PowerBar.Alpha = m_ChargerAlpha;

        m_Charger = (Widget.CTimer)Util.InitialiseClass(new Widget.CTimer());
        m_Charger.Load("screens/powerbar_timer.png", -2.0f, new Vector3(838.0f, 1785.0f, 0.0f), new Vector2(505.0f, 137.0f), m_MaxBoosterBarValue);
        m_Charger.Enabled = false;
        m_Charger.Reset(-1);

        //Speed Star Particles
        Game.Instance.ChargedParticles.SetActive(false);

        m_ChargedAudio = CAudioManager.Instance.Add("audio/ingame/BonusBar_Full_loop", true, false, 1.0f, global::CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.OnlyOnce);
    }

    /// <summary>
    /// Runs at the end of every Update but acts only during play outside tutorial levels. While the
    /// charger is not expired it stays opaque and its loop is silenced; once expired the loop plays
    /// and the bar pulses. Pressing the bar then spends or wastes the charge.
    /// </summary>
    private void ProcessCharger()
    {
        if (m_PanelType == CGame_Panels._PanelType.None && tutorialGame == false)
        {
            m_Charger.FixedUpdate();

            if (m_Charger.isExpired == false)
            {
                m_Charger.Alpha(1.0f);
                m_ChargerAlpha = 1.0f;

                if (m_ChargedAudio.Playing == true)
                {
                    m_ChargedAudio.Playing = false;
                    m_ChargedAudio.Stop();
                }
            }
            else
            {
                if (!m_ChargedAudio.Playing)
                {
                    m_ChargedAudio.Playing = true;
                    m_ChargedAudio.Play();
                }

                if (m_FadeDown == true)
                {
                    // At 60 frames a second this removes about 0.033 per frame, so alpha goes from
                    // 1 to 0 in half a second before the direction flips.
                    m_ChargerAlpha -= Time.deltaTime * 2.0f;

                    if (m_ChargerAlpha <= 0.0f)
                    {
                        m_ChargerAlpha = 0.0f;
                        m_FadeDown = false;
                    }
                }
                else
                {
                    m_ChargerAlpha += Time.deltaTime * 2.0f;

                    if (m_ChargerAlpha >= 1.0f)
                    {
                        m_ChargerAlpha = 1.0f;
                        m_FadeDown = true;
                    }
                }
                m_Charger.Alpha(m_ChargerAlpha);
            }

            // The particle object's active flag acts as a latch. The start burst prefab is spawned
            // once each time the bar becomes expired, not every frame.
            if (m_Charger.isExpired == true && Game.Instance.ChargedParticles.activeSelf == false)
            {
                Game.Instance.ChargedParticles.SetActive(true);
                GameObject.Instantiate(Resources.Load("prefabs/ChargedParticlesStart"), new Vector3(572.5f, -832.55f, 0.0f), Quaternion.identity);
            }
            else if (m_Charger.isExpired == false && Game.Instance.ChargedParticles.activeSelf == true)
            {
                Game.Instance.ChargedParticles.SetActive(false);
            }

            // A press on the bar always empties it. When expired it adds five seconds and uses the
            // level's chosen booster if there is one. Pressing before that costs three seconds
            // instead.
            if (Util.CheckPrevClickState(ref m_PowerBar, CGame_Controller._STATE.Pressing) == true)
            {
                Util.Log(this, "[BOOSTER] Clicked Booster Bar: " + Game.Instance.Main.SelectedLevelBooster);

                // While the tutorial is visible, only pages from 11 on accept the press, moving to
                // the timer page; earlier pages swallow it.
                if (Game.Instance.Main.Tutorial.isVisible == true)
                {
                    if (Game.Instance.Main.Tutorial.PageID >= 11)
                    {
                        Game.Instance.Main.Tutorial.ShowTimerPage();
                    }
                    else
                    {
                        return;
                    }
                }

                if (Game.Instance.Main.Boosters.IsAutoPilotEnabled == false)
                {
                    if (m_Charger.isExpired == true)
                    {
                        Util.Log(this, "[BOOSTER] We have clicked on the process charger");

                        if (Game.Instance.Main.SelectedLevelBooster == CBoosters._Booster.None)
                        {
                            m_LevelTimer += 5.0f;
                            m_HourGlassBounce.Reset(0.0f);
                            CAudioManager.Instance.Add("audio/ingame/BonusBar_Use", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
                        }
                        else
                        {
                            Util.Log(this, "[BOOSTER] [2] Using Purchased Booster: " + Game.Instance.Main.SelectedLevelBooster);
                            m_Boosters.UseBooster(Game.Instance.Main.SelectedLevelBooster);

                            // Freeze gets no extra time; Update stops the countdown while
                            // Boosters.SelectedBooster is Freeze.
                            if (Game.Instance.Main.SelectedLevelBooster != CBoosters._Booster.Freeze)
                            {
                                m_LevelTimer += 5.0f;
                            }

                            m_HourGlassBounce.Reset(0.0f);
                            CAudioManager.Instance.Add("audio/ingame/BonusBar_Use", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
                        }
                        ClearCharger();
                    }
                    else
                    {
                        // Early-press penalty: a timer at 20 becomes 17, and DeductTime clamps the
                        // result to 0–300.
                        Game.Instance.Main.DeductTime(3.0f);
                        ClearCharger();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Raises the bar by _value. ClickNext calls it with m_AddToChargeAmount after a correct press.
    /// </summary>
    public void AddToCharger(float _value)
    {
        m_Charger.Add(_value);
    }

    /// <summary>
    /// Empties the bar. It is called after each bar press, on a wrong Next and by ResetLevelData.
    /// </summary>
    public void ClearCharger()
    {
        m_Charger.Reset(-1);
    }

    /// <summary>
    /// Releases the full-charge loop sound; Destroy calls it.
    /// </summary>
    public void DestroyCharger()
    {
        CAudioManager.Instance.Destroy(m_ChargedAudio);
    }

    private void InitialiseAtStart()
    {
    }

    /// <summary>
    /// Prepares the timer and per-round state for a new round. Example: with average 60, gold star
    /// earned, a friend above at 48 and the player's own previous time at 52, both timer and start
    /// time become 52. Without the gold star they are 60.
    /// </summary>
    public void ResetLevelData()
    {
        m_LevelTimer = m_AverageLevelTimer;
        Debug.LogWarning("Setting Level Time: " + m_LevelTimer);

        // Only a gold-star pack turns the round into a race. The friend's time sets the limit,
        // replaced by the player's own previous time when one exists.
        if (Game.Instance.Main.GoldStarFlag == true && Game.Instance.Main.FriendAboveYou != null)
        {
            m_LevelTimer = (float)m_FriendAboveYou.Time;

            if (m_UserPreviousPerformance != null)
            {
                m_LevelTimer = (float)m_UserPreviousPerformance.Time;
            }
        }
        m_StartLevelTime = m_LevelTimer;
        Debug.LogWarning(m_StartLevelTime);
        m_PauseBeforeShowPicture = 2.0f;
        ClearCharger();

        // -1 means there is no previous column, so the round's first picture may land in any
        // column.
        m_PreviousColumn = -1;
        m_SelectedColumn = -1;
        
        m_HourGlassBounce.Enabled = true;
        // Continue bookkeeping starts over, so CalculateTotalTimeUsed counts only this round.
        Game.Instance.Main.m_ContinuesUsed = 0;
        Game.Instance.Main.m_TimeWithContinueUsed = 0.0f;
        Game.Instance.Main.m_AreWeWithinContinue = false;
        m_InGameCheat = false;

        Game.Instance.Main.Boosters.ClearBoosters();
       
    }

    public Game_Main._State State
    {
        get { return (m_State); }
        set { m_State = value; }
    }

    public CGame_Panels._PanelType PanelType
    {
        get { return (m_PanelType); }
        set { m_PanelType = value; }
    }

    public UIQuadObject UIHourGlass
    {
        get { return (m_UIHourGlass); }
    }

    public UIQuadObject NextButton
    {
        get { return (m_NextButton); }
    }

    public CBoosters._Booster SelectedLevelBooster
    {
        get { return (m_SelectedLevelBooster); }
        set { m_SelectedLevelBooster = value; }
    }

    public CPictureData CurrentPicture
    {
        get { return (m_CurrentPictureData); }
    }

    public int SelectedColumn
    {
        get { return (m_SelectedColumn); }
    }

    public CGrid Grid
    {
        get { return (m_Grid); }
    }

    public CBoosters Boosters
    {
        get { return (m_Boosters); }
    }

    public bool IgnoreDataLoading
    {
        get { return (m_IgnoreDataLoading); }
        set { m_IgnoreDataLoading = value; }
    }

    public bool EnableGameReset
    {
        get { return (m_EnableGameReset); }
        set { m_EnableGameReset = value; }
    }

    public bool BronzeStarFlag
    {
        get { return (m_BronzeStarFlag); }
        set { m_BronzeStarFlag = value; }
    }

    public bool SilverStarFlag
    {
        get { return (m_SilverStarFlag); }
        set { m_SilverStarFlag = value; }
    }

    public bool GoldStarFlag
    {
        get { return (m_GoldStarFlag); }
        set { m_GoldStarFlag = value; }
    }

    public bool DidWeDeductLife
    {
        get { return (m_DidWeDeductLife); }
        set { m_DidWeDeductLife = value; }
    }

    public CPerformance FriendAboveYou
    {
        get { return (m_FriendAboveYou); }
        set { m_FriendAboveYou = value; }
    }

    public CPerformance UserPreviousPerformance
    {
        get { return (m_UserPreviousPerformance); }
        set { m_UserPreviousPerformance = value; }
    }

    public Material FriendMaterial
    {
        get { return (m_FriendMaterial); }
        set { m_FriendMaterial = value; }
    }

    public fenrolio.CQuadBatch FriendImagePanel
    {
        get { return (m_FriendImagePanel); }
        set { m_FriendImagePanel = value; }
    }

    public Texture2D FaceTexture
    {
        get { return (m_FaceTexture); }
        set { m_FaceTexture = value; }
    }

    public UIQuadObject FaceOverlay
    {
        get { return (m_FaceOverlay); }
        set { m_FaceOverlay = value; }
    }

    public CTutorial Tutorial
    {
        get { return (m_Tutorial); }
    }

    public bool InGameCheat
    {
        get { return (m_InGameCheat); }
        set { m_InGameCheat = value; }
    }
    
    /// <summary>
    /// Builds every quad, label, helper and sound the round uses, then leaves the map as the first
    /// screen.
    /// </summary>
    public void Initialise()
    {
        m_State = Game_Main._State.Playing;

        m_PicturePanel = Util.BuildQuad("screens/picture_panel.png", -1.0f, null, new Vector3(768.0f, 1079.0f, 0.0f), enums._ORIGIN.Center);
        m_UIScore = Util.BuildQuad("screens/timer_bar.png", -1.0f, null, new Vector3(1276.0f, 80.0f, 0.0f), enums._ORIGIN.Center);
        m_UIHourGlass = Util.BuildQuad("screens/timer_hourglass.png", -2.0f, null, new Vector3(1150.0f, 80.0f, 0.0f), enums._ORIGIN.Center);
        m_UIFriend = Util.BuildQuad("screens/ui_friend.png", -2.0f, null, new Vector3(570.0f, 96.0f, 0.0f), enums._ORIGIN.Center);
        m_UIMilestoneBar = Util.BuildQuad("screens/ui_milestonebar.png", -1.0f, null, new Vector3(800.0f, 82.0f, 0.0f), enums._ORIGIN.Center);
        m_UITarget = Util.BuildQuad("popup/pregame/small_star_purple.png", -2.0f, null, new Vector3(570.0f, 96.0f, 0.0f), enums._ORIGIN.Center);
        m_PictureHolder = Util.BuildQuad("screens/ui_pictureholder.png", 1.0f, null, new Vector3(276.0f, 330.0f, 0.0f), enums._ORIGIN.Center);
        m_PictureHolder.SetSize(new Vector2(288.0f, 298.0f));

        m_PictureTextHolder = Util.BuildQuad("screens/ui_picture_text.png", -4.0f, null, new Vector3(276.0f, 438.0f, 0.0f), enums._ORIGIN.Center);
        m_PictureTextHolder.SetSize(new Vector2(508.8f, 105.8f));

        m_LivesQuads = Util.BuildQuad("heart_timer_heart.png", -10.0f, null, new Vector3(216.0f, 87.0f, 0.0f), enums._ORIGIN.Center);
        m_LivesQuads.SetSize(new Vector2(212.5f, 172.5f));

        // The face texture becomes the main texture of the friend material, which also gets a
        // cutout mask. The overlay quad draws with that material and starts hidden.
        Game.Instance.Main.FaceTexture = new Texture2D(256, 256, TextureFormat.RGB24, false);
        m_FriendMaterial = (Material)Resources.Load("materials/FriendsImage");
        Game.Instance.Main.FriendMaterial.SetTexture("_MainTex",Game.Instance.Main.FaceTexture);
        Game.Instance.Main.FriendMaterial.SetTexture("_MaskTex", (Texture)Resources.Load("textures/friendcutout"));

        m_FaceOverlay = Util.BuildUniqueQuad(Game.Instance.Main.FriendMaterial, ref Game.Instance.Main.m_FriendImagePanel, -15.0f, new Vector3(407.0f, 980.0f, 0.0f), enums._ORIGIN.Center);
        m_FaceOverlay.SetSize(new Vector2(128.0f, 128.0f));
        
        m_FaceOverlay.Hide();

        m_BackgroundQuad = Util.BuildUniqueQuad((Texture2D)Resources.Load("textures/panels/background"), "materials/Background", ref m_Background, 5.0f, new Vector3(0.0f, 0.0f, 0.0f), enums._ORIGIN.Center);
        m_BackgroundQuad.AspectFit(enums._ORIGIN.Center, true, true);
        m_BackgroundQuad.GlobalScale = 2.0f;
        m_NextButton = Util.BuildQuad("screens/ui_nextbutton.png", 1.0f, null, new Vector3(443.0f, 1878.0f, 0.0f), enums._ORIGIN.Center);

        // The charger, timer text, grid, map and boosters must exist before ShowPanel(Map) below,
        // because it calls Hide and m_Map.Show. Objects built after it are null-checked in Hide.
        InitialiseCharger();
        InitialiseTimer();
        m_Grid = (CGrid)Util.InitialiseClass(new CGrid());
        m_Map = (CMap)Util.InitialiseClass(new CMap());
        m_Boosters = (CBoosters)Util.InitialiseClass(new CBoosters());

        HidePanels();

        m_PanelType = CGame_Panels._PanelType.Map;
        ShowPanel(m_PanelType);

        // This starts at 64x64, but LoadNewColumnPicture replaces its contents and size with each
        // decoded picture. Clamp keeps edge texels from wrapping when the image is scaled.
        m_ColumnTexture = new Texture2D(64, 64, TextureFormat.RGB24, false);
        m_ColumnTexture.wrapMode = TextureWrapMode.Clamp;
        Util.BuildUniqueQuad(ref m_ColumnPicture, m_ColumnTexture, 0.0f, new Vector3(276.0f, 294.0f, 0.0f), enums._ORIGIN.Center);
        m_ColumnPicture.Hide();

        m_LineTextLabel = new CLargeBitmapFont();
        m_LineTextLabel.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_LineTextLabel.Colour = new Color(0.0f, 0.0f, 0.0f, 1.0f);
        m_LineTextLabel.SetDetails(string.Empty, new Vector2(276.0f, 438.0f), 0.32f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -5.0f);

        m_MilestoneText = new CLargeBitmapFont();
        m_MilestoneText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_MilestoneText.Colour = new Color(0.678f, 0.2666f, 0.5647f, 1.0f);
        m_MilestoneText.SetDetails(" ", new Vector2(825.0f, 80.0f), 0.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -8.0f);
        m_MilestoneText.m_ForceSingleLineWidth = 320.0f;

        m_NextButtonText = new CLargeBitmapFont();
        m_NextButtonText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_NextButtonText.Colour = new Color(0.847f, 0.3215f, 0.545f, 1.0f);
        m_NextButtonText.SetDetails(CLocalizedStrings.Instance.Get("STRING_NEXT"), new Vector2(443.0f, 1876.0f), 2.0f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -8.0f);
        m_NextButtonText.m_ForceSingleLineWidth = 500.0f;
        m_NextButtonText.ForceUpdate(true);

        m_LivesCountText = new CLargeBitmapFont();
        m_LivesCountText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_LivesCountText.Colour = new Color(1.0f, 1.0f, 1.0f, 1.0f);
        m_LivesCountText.SetDetails("0", new Vector2(216.0f, 87.0f), 0.7f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -11.0f);

        // Leaves the in-round UI hidden behind the map panel opened above.
        this.Hide();

        InitialiseAtStart();

        //Add Hour Glass Bounce
        m_HourGlassBounce = new CBounce();
        // The bounce starts finished and disabled. ResetLevelData enables it, and DeductTime or a
        // bar press restarts it with Reset(0).
        m_HourGlassBounce.Initialise(ref m_UIHourGlass, 10.0f, 0.6f, 0.85f, 0.3f, global::CBounce._ScaleType._EqualAxis);
        m_HourGlassBounce.UnhideOnStart = true;
        m_HourGlassBounce.Finished = true;
        m_HourGlassBounce.Enabled = false;

        m_AmbientMusic = CAudioManager.Instance.Add("audio/ingame/Music_looping", true, false, 1.0f, CAudioManager._AudioType.Music, global::CAudioManager._TimesLoaded.OnlyOnce);

        m_Tutorial = (CTutorial)Util.InitialiseClass(new CTutorial());
    }

    /// <summary>
    /// Copies CMetaData.Instance.Lives into the lives label, and does nothing before the label
    /// exists.
    /// </summary>
    public void UpdateLives()
    {
        if (m_LivesCountText != null)
        {
            m_LivesCountText.Text(CMetaData.Instance.Lives.ToString(), true);
        }
    }

    /// <summary>
    /// Per-frame round logic: tutorial permission, the countdown and round end, Next presses, map
    /// updates and the charge bar.
    /// </summary>
    public void Update()
    {
        // The tutorial is allowed only while MaxLevelReached is below 2; past that it is
        // disallowed and reset on every frame.
        if (CMetaData.Instance.MaxLevelReached >= 2)
        {
            if (m_Tutorial != null)
            {
                m_Tutorial.isAllowed = false;
                m_Tutorial.ResetTutorial();
            }
        }
        else
        {
            m_Tutorial.isAllowed = true;
        }

        m_HourGlassBounce.Update();
        Util.UpdateClass(m_Charger);

        if (m_PanelType == CGame_Panels._PanelType.None)
        {
            Util.UpdateClass(m_Grid);
        }

        if (m_PanelType == CGame_Panels._PanelType.None)
        {
            if (m_Boosters != null)
            {
                // The countdown pauses while Freeze or ChooseItOrLooseIt is selected and while the
                // tutorial is visible. The clamp keeps it within 0–2000.
                if (m_Boosters.SelectedBooster != CBoosters._Booster.Freeze && m_Boosters.SelectedBooster != CBoosters._Booster.ChooseItOrLooseIt)
                {
                    if (m_Tutorial.isVisible == false)
                    {
                        m_LevelTimer -= Time.deltaTime;
                    }
                    m_LevelTimer = Mathf.Clamp(m_LevelTimer, 0.0f, 2000.0f);

                    // Round end. CheckPanelDisplay moves m_PanelType away from None at once, so
                    // this block runs only once although the timer stays at 0. The chosen panel
                    // appears on the next FixedUpdate.
                    if (m_LevelTimer <= 0.0f)
                    {
                        Game.Instance.Main.Tutorial.HideTutorial(true);
                        Game.Instance.Main.Grid.CheckLines();
                        CheckPanelDisplay();
                        SavePerformanceData();
                    }
                }
            }
        }

        switch (m_PanelType)
        {
            case CGame_Panels._PanelType.None:
                {
                    if (CGame_Controller.Instance.Touch != null)
                    {
                        if (CGame_Controller.Instance.Touch.m_PrevState == CGame_Controller._STATE.Pressing)
                        {
                            // Any touch while the tutorial is on its timer page closes it.
                            if(Game.Instance.Main.Tutorial.State == CTutorial._State.TimerState)
                            {
                                Game.Instance.Main.Tutorial.HideTutorial(true);
                            }

                            // A Next press counts only when the button is visible, auto-pilot is
                            // off and the tutorial is hidden. The visibility test is alpha above
                            // 0, which is never true on tutorial levels. ClickNext's result picks
                            // the positive or negative sound.
                            if ((m_NextButton.Alpha > 0.0f) && Util.CheckPrevClickState(ref m_NextButton, CGame_Controller._STATE.Pressing) == true && Game.Instance.Main.Boosters.IsAutoPilotEnabled == false && m_Tutorial.isVisible == false)
                            {
                                m_IgnoreCheckAudio = true;
                                if (ClickNext(true) == false)
                                {
                                    CAudioManager.Instance.Add("audio/ingame/Daub_negative", false, true, 0.7f, global::CAudioManager._AudioType.SFX, global::CAudioManager._TimesLoaded.Multiple);
                                }
                                else
                                {
                                    CAudioManager.Instance.Add("audio/ingame/Daub_positive v2", false, true, 0.7f, global::CAudioManager._AudioType.SFX, global::CAudioManager._TimesLoaded.Multiple);
                                }
                                m_IgnoreCheckAudio = false;
                            }
                        }
                    }
                }
                break;

            case CGame_Panels._PanelType.Map:
                {
                    m_Map.Update();

                    if (CMetaData.Instance.Lives < CMetaData.Instance.MaxLives)
                    {
                        if (Util.AllowedTouchCheck() == true && Game.Instance.GamePanels.isPanelVisible == false && Util.CheckPrevClickState(ref m_LivesQuads, CGame_Controller._STATE.Pressing) == true)
                        {
                            
                        }
                    }
                }
                break;

            case CGame_Panels._PanelType.PreGame:
                {
                }
                break;

            case CGame_Panels._PanelType.PostGame:
                {
                }
                break;

            case CGame_Panels._PanelType.Continue:
                {
                }
                break;

            case CGame_Panels._PanelType.BuyBooster:
                {
                }
                break;

            case CGame_Panels._PanelType.BoosterUnlock:
                {
                }
                break;

            default:
                break;
        }

        // Runs after the panel switch on every frame; ProcessCharger checks the panel type itself.
        ProcessCharger();
    }

    /// <summary>
    /// Next is correct only when the shown picture is not on the grid. A wrong press keeps the
    /// picture, returns false, and costs DeductTimeOnWrongAnswer and the charge unless the tutorial
    /// is visible. A correct press optionally charges the bar, draws a new picture and returns
    /// true.
    /// </summary>
    public bool ClickNext(bool _addtocharger)
    {
        if (m_Grid.DoesPictureExistInGrid(m_CurrentPictureData) == true)
        {
            if (Game.Instance.Main.Tutorial.isVisible == false)
            {
                ClearCharger();
                DeductTime(DeductTimeOnWrongAnswer);
            }
            return false;
        }

        if (_addtocharger == true)
        {
            AddToCharger(m_AddToChargeAmount);
        }
        SelectCurrentPicture();
        return true;
    }

    /// <summary>
    /// Queues a panel change; the next FixedUpdate calls ShowPanel with _type.
    /// </summary>
    public void SetState(CGame_Panels._PanelType _type)
    {
        Util.Log(this, "[SetState]" + _type);
        m_PanelType = _type;
        m_ModifyPanel = true;
    }

    /// <summary>
    /// Fixed-rate work: ticks helpers, the timer text and face overlay, applies a queued panel
    /// change, and animates the column picture during play.
    /// </summary>
    public void FixedUpdate()
    {
        if (m_PanelType == CGame_Panels._PanelType.Map)
        {
            m_UITarget.Hide();
        }

        Util.FixedUpdateClass(m_Grid);
        Util.FixedUpdateClass(m_Charger);

        // The tutorial ticks only at level 1 or below, matching Update, which disallows it from
        // level 2.
        if (CMetaData.Instance.MaxLevelReached <= 1)
        {
            Util.FixedUpdateClass(m_Tutorial);
        }

        // A selected booster is ticked once, further down.
        if (m_PanelType == CGame_Panels._PanelType.None && m_Boosters.SelectedBooster == CBoosters._Booster.None)
        {
            m_Boosters.FixedUpdate();
        }

        ProcessTimerData();

        // The face overlay is re-shown every tick during play while logged in with the all-stars
        // target active. ModifyTargetStar hides it and clears the flag at the next Show.
        if (FB.IsLoggedIn == true)
        {
            if (m_ShowWeShowFaceImage == true)
            {
                if (m_FaceOverlay != null && m_PanelType == CGame_Panels._PanelType.None)
                {
                    m_FaceOverlay.Offset = Vector3.zero;
                    m_FaceOverlay.ZOverride = -15.0f;
                    m_FaceOverlay.Show();
                }
            }
        }

        // Applies a change queued by SetState or CheckPanelDisplay. ShowPanel may call Show or
        // Hide, so it runs before the panel-specific processing below.
        if (m_ModifyPanel == true)
        {
            ShowPanel(m_PanelType);
            m_ModifyPanel = false;
        }

        switch (m_PanelType)
        {
            case CGame_Panels._PanelType.None:
                {
                    ProcessColumnPicture();
                }
                break;

            case CGame_Panels._PanelType.Map:
                Util.FixedUpdateClass(m_Map);
                break;

            default:
                break;
        }

        if (m_PanelType == CGame_Panels._PanelType.None && m_Boosters.SelectedBooster != CBoosters._Booster.None)
        {
            m_Boosters.FixedUpdate();
        }

        // Continue clock: after 20 s inside a continue, m_TimeWithContinueUsed is 20, and it stops
        // at 30 however long the continue lasts.
        if (Game.Instance.Main.m_AreWeWithinContinue == true)
        {
            Game.Instance.Main.m_TimeWithContinueUsed += Time.deltaTime;
            if (Game.Instance.Main.m_TimeWithContinueUsed >= 30.0f)
            {
                Game.Instance.Main.m_TimeWithContinueUsed = 30.0f;
            }
        }
    }


    
    /// <summary>
    /// Closes whatever game panel is open through the shared panel manager.
    /// </summary>
    private void HidePanels()
    {
        Game.Instance.GamePanels.HidePanel();
    }

    /// <summary>
    /// Removes the ad banner and hides all in-round UI and particles. Null checks cover objects
    /// created after ShowPanel(Map) in Initialise or only by ModifyBoosterIcon.
    /// </summary>
    public void Hide()
    {
        AdManagerScript.Instance.destroyBanner();

        m_NextButton.Hide();
        m_Grid.Hide();
        m_Background.ObjectPtr.SetActive(false);

        m_PicturePanel.Hide();
        m_PowerBar.Hide();
        m_UIScore.Hide();
        m_UIHourGlass.Hide();
        m_UIFriend.Hide();
        m_PictureHolder.Hide();
        m_PictureTextHolder.Hide();

        m_Charger.Hide();
        m_TimerText.Hide();

        m_UIMilestoneBar.Hide();
        m_LivesQuads.Hide();
        if (m_LivesCountText != null)
        {
            m_LivesCountText.Hide();
        }

        if (m_BoosterIcon != null)
        {
            m_BoosterIcon.Hide();
        }

        Game.Instance.ChargedParticles.SetActive(false);

        if (m_MilestoneText != null)
        {
            m_MilestoneText.Hide();
        }
        if (m_NextButtonText != null)
        {
            m_NextButtonText.Hide();
        }

        if (m_ColumnPicture != null)
        {
            m_ColumnPicture.Hide();
        }

        if (m_LineTextLabel != null)
        {
            m_LineTextLabel.Hide();
        }

        if (m_FaceOverlay != null)
        {
            m_FaceOverlay.Hide();
        }
    }

    /// <summary>
    /// Logs the screen view and, when reset is enabled, rebuilds the in-round UI for a new round
    /// and draws the first picture.
    /// </summary>
    public void Show()
    {
        GoogleAnalyticsV4.instance.LogScreen("Game");
        // With reset disabled (after buying a continue), the board, picture and layout stay as
        // they were and only the booster icon is rebuilt.
        if (m_EnableGameReset == true)
        {
            AdManagerScript.Instance.showBanner(MoPubAdPosition.TopCenter);
            UpdateLives();
            // Tutorial levels keep Next, the bar and the charger present but fully transparent.
            // Update ignores Next at alpha 0, and tutorialGame stops ProcessCharger.
            if (CMetaData.Instance.MaxLevelReached > 1)
            {
                tutorialGame = false;
                m_NextButton.Alpha = 1.0f;
                m_NextButtonText.Alpha = 1.0f;
                m_PowerBar.Alpha = 1.0f;
                m_Charger.Alpha(1.0f);
                m_NextButton.Show();
                m_NextButtonText.Show();

                m_PowerBar.Show();
                m_Charger.Show();
            }
            else
            {
                tutorialGame = true;
                m_NextButton.Alpha = 0.0f;
                m_NextButtonText.Alpha = 0.0f;
                m_PowerBar.Alpha = 0.0f;
                m_Charger.Alpha(0.0f);
            }

            m_Grid.Show();
            m_Background.ObjectPtr.SetActive(true);
            ModifyTargetStar();

            m_PicturePanel.Show();
            m_UIScore.Show();
            m_UIHourGlass.Show();
            m_PictureHolder.Hide();
            m_PictureTextHolder.Show();

            m_Charger.Show();
            m_ColumnPicture.Hide();

            m_MilestoneText.Show();
            m_UIMilestoneBar.Show();

            m_LivesQuads.Show();
            if (m_LivesCountText != null)
            {
                m_LivesCountText.Show();
            }

            if (m_BoosterIcon != null)
            {
                m_BoosterIcon.Show();
            }

            Game.Instance.ChargedParticles.SetActive(false);
            if (m_LineTextLabel != null)
            {
                m_LineTextLabel.Show();
            }
            // A fresh picture is drawn every time the round is shown with reset enabled.
            SelectCurrentPicture();
        }
        ModifyBoosterIcon();

        // Re-arms the full reset for the next Show.
        m_EnableGameReset = true;
    }

    /// <summary>
    /// Closes any game panel, then opens the view for _panel. None shows the round through Show.
    /// Map stops the music, hides the round and shows the map. BoosterUnlock only refreshes the
    /// lives label here; ShowUnLockBoosterPanel opens that panel itself.
    /// </summary>
    public void ShowPanel(CGame_Panels._PanelType _panel)
    {
        HidePanels();
        m_PanelType = _panel;

        if (_panel == CGame_Panels._PanelType.PreGame)
        {
            Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.PreGame);
        }
        else if (_panel == CGame_Panels._PanelType.PostGame)
        {
            m_Tutorial.HideTutorial(true);
            Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.PostGame);
        }
        else if (_panel == CGame_Panels._PanelType.Continue)
        {
            Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.Continue);
        }
        else if (_panel == CGame_Panels._PanelType.BuyBooster)
        {
            Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.BuyBooster);
        }
        else if (_panel == CGame_Panels._PanelType.BoosterUnlock)
        {
            UpdateLives();
        }
        else if (_panel == CGame_Panels._PanelType.None)
        {
            Show();
        }
        else if (_panel == CGame_Panels._PanelType.Map)
        {
            if (m_BoosterIcon != null)
            {
                m_BoosterIcon.Hide();
            }

            if (m_AmbientMusic != null)
            {
                m_AmbientMusic.Stop();
            }
            Hide();
            m_Map.Show();
        }
    }

    /// <summary>
    /// Releases the quad batches, textures, helper classes, sounds and labels built by Initialise,
    /// then unloads unused assets. Many members are used without null checks, so Initialise must
    /// have run.
    /// </summary>
    public void Destroy()
    {
        CAudioManager.Instance.Destroy(m_AmbientMusic);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Background, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PicturePanel.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_UIScore.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_UIHourGlass.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_UIFriend.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PictureHolder.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PictureTextHolder.QuadBatch, true);

        fenrolio.UIQuadBatcher.Instance.Destroy(m_ColumnPicture.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PowerBar.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_UIMilestoneBar.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_NextButton.QuadBatch, true);

        if (m_UITarget != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_UITarget.QuadBatch, true);
        }

        if (m_BoosterIcon != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
        }

        if (m_FaceOverlay != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_FaceOverlay.QuadBatch, true);
        }

        fenrolio.UIQuadBatcher.Instance.Destroy(m_LivesQuads.QuadBatch, true);

        if(m_ColumnTexture != null)
        {
            GameObject.Destroy(m_ColumnTexture);
        }

        Util.DestroyClass(m_Grid);
        DestroyCharger();
        Util.DestroyClass(m_Map);
        Util.DestroyClass(m_Charger);
        Util.DestroyClass(m_Charger);
        Util.DestroyClass(m_Boosters);
        Util.DestroyClass(m_Tutorial);

        Util.Destroy(ref m_TimerText);
        Util.Destroy(ref m_LineTextLabel);
        Util.Destroy(ref m_MilestoneText);
        Util.Destroy(ref m_NextButtonText);
        Util.Destroy(ref m_LivesCountText);
        // The friend image batch is released only when the friend material was loaded.
        if (m_FriendMaterial != null)
        {
            m_FriendMaterial = null;
            fenrolio.UIQuadBatcher.Instance.Destroy(m_FriendImagePanel, true);
            m_FriendImagePanel = null;
        }

        Util.RemoveUnusedAssets();
    }

    /// <summary>
    /// Phase of the pulse animation; ResetPicture sets it back to 0.
    /// </summary>
    private float m_SinAngle = 0;
    /// <summary>
    /// Normal order is Hidden, Show, AnimatingUpward, Static. AnimatingDown is forced by two
    /// boosters and ends in Hidden.
    /// </summary>
    public enum _PictureState
    {
        Hidden,
        Show,
        AnimatingUpward,
        AnimatingDown,
        Static
    }

    /// <summary>
    /// Chooses the next picture from the pack and its column, then resets the column picture and
    /// its caption to the start of the show sequence.
    /// </summary>
    public void SelectCurrentPicture()
    {
        // Tutorial levels make up to 1000 random draws for an unused picture already on the grid;
        // a hit sets the counter to 9999 to leave. With no hit, the last draw stays current and
        // m_SelectedColumn keeps its old value. Pictures are not marked used here.
        if (CMetaData.Instance.MaxLevelReached <= 1)
        {
            int randomPicture = 0;
            int whilecounting = 0;
            do
            {
                randomPicture = UnityEngine.Random.Range(0, CParse.Instance.PackData.PictureData.Count);
                m_CurrentPictureData = CParse.Instance.GetPictureData(randomPicture);

                if (m_Grid.DoesPictureExistInGrid(CurrentPicture) == true && m_CurrentPictureData.Used == false)
                {
                    m_SelectedColumn = m_Grid.GetPictureColumn(CurrentPicture);
                    whilecounting = 9999;
                }
                else
                {
                    whilecounting++;
                }
            } while (whilecounting < 1000);
        }
        else
        {
            int randomPicture = 0;
            bool found = false;
            // Later levels draw until they find an unused picture whose column differs from the
            // previous one, and mark it used.
            m_PreviousColumn = m_SelectedColumn;
            // Fallbacks by miss count: after 7500 misses the counter reaches 0 and an unused
            // picture is accepted even in the previous column. After 32500 misses (counter -25000)
            // any picture is accepted.
            int whilecounting = 7500;
            do
            {
                randomPicture = UnityEngine.Random.Range(0, CParse.Instance.PackData.PictureData.Count);
                m_CurrentPictureData = CParse.Instance.GetPictureData(randomPicture);

                if (m_CurrentPictureData != null)
                {
                    if (m_CurrentPictureData.Used == false)
                    {
                        m_SelectedColumn = m_Grid.GetPictureColumn(CurrentPicture);
                        if (m_SelectedColumn != m_PreviousColumn)
                        {
                            m_CurrentPictureData.Used = true;
                            found = true;
                        }
                        else
                        {
                            whilecounting--;
                        }
                    }
                    else
                    {
                        whilecounting--;
                    }
                }
                else
                {
                    whilecounting--;
                }

                // A full grid ends the search at once with whatever was drawn.
                if (Game.Instance.Main.Grid.IsGridFull() == true)
                {
                    found = true;
                }

                if (whilecounting <= 0 && m_CurrentPictureData.Used == false)
                {
                    Util.Log(this, "Failed to find column");
                    m_CurrentPictureData.Used = true;
                    found = true;
                }

                if (whilecounting <= -25000)
                {
                    m_CurrentPictureData.Used = true;
                    found = true;
                }
            } while (found == false);

            if (m_CurrentPictureData != null)
            {
                // A picture that is not on the grid gets a random column 0–4 (Random.Range
                // excludes its upper bound) other than the previous one. After 5000 repeats the
                // previous column is allowed.
                if (m_Grid.DoesPictureExistInGrid(CurrentPicture) == false)
                {
                    whilecounting = 5000;
                    found = false;
                    do
                    {
                        int randomColumn = UnityEngine.Random.Range(0, 5);
                        if (randomColumn != m_PreviousColumn)
                        {
                            m_SelectedColumn = randomColumn;
                            found = true;
                        }
                        else
                        {
                            whilecounting--;
                            if (whilecounting <= 0)
                            {
                                m_SelectedColumn = randomColumn;
                                found = true;
                            }
                        }
                    } while (found == false);
                }
            }
        }

        // Loads the texture, puts the holder at the column's start position and restarts the
        // sequence: Hidden with a 2 s delay, then 3 s at rest before the pulse.
        m_Charger.Show();
        m_TimerText.Show();
        LoadNewColumnPicture();
        ResetPictureColumnPosition();
        m_PictureState = _PictureState.Hidden;
        m_PauseBeforeShowPicture = 2.0f;
        m_PulsePictureTimer = 3.0f;

        // A new picture also advances the tutorial: page 6 shows the tip, 7 and 8 show the black
        // page, and 9 closes it.
        if (Game.Instance.Main.Tutorial.isAllowed == true && Game.Instance.Main.Tutorial.isVisible == true)
        {
            if (Game.Instance.Main.Tutorial.PageID == 6)
            {
                Game.Instance.Main.Tutorial.ShowTipScreen();
            }
            else if (Game.Instance.Main.Tutorial.PageID == 7 || Game.Instance.Main.Tutorial.PageID == 8)
            {
                Game.Instance.Main.Tutorial.ShowBlackTutorialPage();
            }
            else if (Game.Instance.Main.Tutorial.PageID == 9)
            {
                Game.Instance.Main.Tutorial.HideTutorial(true);
            }
        }
    }

    /// <summary>
    /// Leaves the map for play: allows map advertising, starts the round music and hides the map.
    /// </summary>
    public void HideMap()
    {
        Game.Instance.Main.m_Map.AllowedAdvertising = true;
        m_AmbientMusic.Play();
        m_Map.Hide();   
    }

    /// <summary>
    /// Stores the round's pack id, line count, selected-image count and time used, locally and
    /// online.
    /// </summary>
    public void SavePerformanceData()
    {
        Util.Log(this, string.Empty);
        Game.Instance.Main.Grid.CheckLines();
        //Get the pack id number
        int packid = Game.Instance.Main.m_Map.SelectedPack.m_PackID;

        //Get total number of lines
        int totalLines = Game.Instance.Main.Grid.TotalLines;

        //Get the number of images touched [capped at 12]
        int selectimages = Game.Instance.Main.Grid.SelectedCount;
        
        //Get the total time the man played
        float totalTime = CalculateTotalTimeUsed();

        // The clamp drops continue time beyond the start time. With start 60, one continue and 12
        // s inside it, 72 s is used but 60 is stored.
        totalTime = Mathf.Clamp(totalTime, 0.0f, Game.Instance.Main.StartLevelTime);

        // Nothing is saved while CParse has no packs in m_CompletePackList.
        if (CParse.Instance.m_CompletePackList.Count > 0)
        {
            CParse.Instance.SavePerformanceDataForUserLocal(packid, totalTime, totalLines, selectimages, 0);
            CParse.Instance.SavePerformanceDataForUserOnline(packid, totalTime, totalLines, selectimages, 0);
        }
    }

    /// <summary>
    /// Rebuilds m_PlayersYouHaveBeaten from world-best entries whose Time lies in [_starttime,
    /// _endtime], both ends inclusive, skipping the user by id or name. Entries sharing a Name keep
    /// only the first found.
    /// </summary>
    private void FindPlayersBetweenTimes(float _starttime, float _endtime)
    {
        m_PlayersYouHaveBeaten.Clear();
        for (int i = 0; i < CParse.Instance.WorldsBest.Count; i++)
        {
            if (CParse.Instance.WorldsBest[i].FaceBookID != FB.UserId && CParse.Instance.WorldsBest[i].Name != CFacebookMain.Instance.FaceBook.Username && CParse.Instance.WorldsBest[i].Time >= _starttime && CParse.Instance.WorldsBest[i].Time <= _endtime)
            {
                bool found = false;

                for(int j = 0; j < m_PlayersYouHaveBeaten.Count; j++)
                {
                    if( m_PlayersYouHaveBeaten[j].Name == CParse.Instance.WorldsBest[i].Name)
                    {
                        found = true;
                    }
                }

                if(found == false)
                {
                    m_PlayersYouHaveBeaten.Add(CParse.Instance.WorldsBest[i]);
                }
                
            }
        }
    }

    /// <summary>
    /// Same as FindPlayersBetweenTimes but over the fastest friends list, filling
    /// m_FriendsYouHaveBeaten.
    /// </summary>
    private void FindFriendsBetweenTimes(float _starttime, float _endtime)
    {
        m_FriendsYouHaveBeaten.Clear();
        for (int i = 0; i < CParse.Instance.FastestFriends.Count; i++)
        {
            if (CParse.Instance.FastestFriends[i].FaceBookID != FB.UserId && CParse.Instance.FastestFriends[i].Name != CFacebookMain.Instance.FaceBook.Username && CParse.Instance.FastestFriends[i].Time >= _starttime && CParse.Instance.FastestFriends[i].Time <= _endtime)
            {
                bool found = false;

                for(int j = 0; j < m_FriendsYouHaveBeaten.Count; j++)
                {
                    if(m_FriendsYouHaveBeaten[j].Name == CParse.Instance.FastestFriends[i].Name)
                    {
                        found = true;
                    }
                }

                if(found == false)
                {
                    m_FriendsYouHaveBeaten.Add(CParse.Instance.FastestFriends[i]);
                }
                
            }
        }
    }

    /// <summary>
    /// Sets m_HaveWeBeatenFriendsTime when this round beat the friend above and the user is logged
    /// in. It also sends beaten messages to the friends and world players this time passed.
    /// </summary>
    private void CheckTimingWithPlayerAbove()
    {
        m_HaveWeBeatenFriendsTime = false;
        if (m_FriendAboveYou != null)
        {
            // This needs at least 12 lines, independent of the star thresholds.
            if (Game.Instance.Main.Grid.TotalLines >= 12)
            {
                float totalTime = CalculateTotalTimeUsed();

                if (totalTime < m_FriendAboveYou.Time)
                {
                    Util.Log(this, "You have beaten the friend above us");
                    if(FB.IsLoggedIn == true)
                    {
                        if (Game.Instance.Main.UserPreviousPerformance == null)
                        {
                            // The range starts just above the new time, so equal times do not
                            // count as beaten. Without a previous time the upper bound is 999 s.
                            // Example: a new time of 40 with a previous 45 covers entries from
                            // 40.001 to 45.
                            FindFriendsBetweenTimes(totalTime + 0.001f, 999.0f);
                            FindPlayersBetweenTimes(totalTime + 0.001f, 999.0f);
                        }
                        else
                        {
                            FindFriendsBetweenTimes(totalTime + 0.001f, (float)Game.Instance.Main.UserPreviousPerformance.Time);
                            FindPlayersBetweenTimes(totalTime + 0.001f, (float)Game.Instance.Main.UserPreviousPerformance.Time);
                        }


                        for (int i = m_PlayersYouHaveBeaten.Count - 1; i >= 0; i--)
                        {
                            if (m_PlayersYouHaveBeaten[i].FaceBookID == FB.UserId || m_PlayersYouHaveBeaten[i].Name == CFacebookMain.Instance.FaceBook.Username)
                            {
                                m_PlayersYouHaveBeaten.RemoveAt(i);
                            }
                        }

                        for (int i = m_FriendsYouHaveBeaten.Count - 1; i >= 0; i--)
                        {
                            if (m_FriendsYouHaveBeaten[i].FaceBookID == FB.UserId || m_FriendsYouHaveBeaten[i].Name == CFacebookMain.Instance.FaceBook.Username)
                            {
                                m_FriendsYouHaveBeaten.RemoveAt(i);
                            }
                        }

                        // The ids of beaten friends, then of world players, go out as two separate
                        // messages for the selected pack, and an empty array is still sent.
                        string[] _friends = new string[m_FriendsYouHaveBeaten.Count];

                        for(int i = 0; i < m_FriendsYouHaveBeaten.Count; i++)
                        {
                            _friends[i] = m_FriendsYouHaveBeaten[i].FaceBookID;
                        }

                        CParse.Instance.SendBeatenFriendMessage(Game.Instance.Main.m_Map.SelectedPack, _friends);

                        string[] _players = new string[m_PlayersYouHaveBeaten.Count];
                        for (int i = 0; i < m_PlayersYouHaveBeaten.Count; i++)
                        {
                            _players[i] = m_PlayersYouHaveBeaten[i].FaceBookID;
                        }
                        
                        CParse.Instance.SendBeatenFriendMessage(Game.Instance.Main.m_Map.SelectedPack, _players);

                        m_HaveWeBeatenFriendsTime = true;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Starts the looping round music.
    /// </summary>
    public void StartMusic()
    {
        m_AmbientMusic.Play();
    }

    /// <summary>
    /// Round-end decision, reached from Update when the timer hits 0. It stops audio and particles
    /// and checks the friend race. It then queues either Continue, when the next star was missed,
    /// or PostGame after awarding stars.
    /// </summary>
    public void CheckPanelDisplay()
    {
        m_AmbientMusic.Stop();
        m_BoosterIcon.Hide();
        m_ChargedAudio.Stop();
        CheckTimingWithPlayerAbove();

        Game.Instance.ChargedParticles.SetActive(false);

        int packid = Game.Instance.Main.m_Map.SelectedPack.m_PackID;


        // A Continue is queued when the round missed the next unearned star. Example: with bronze
        // earned, 3 lines and a silver threshold of 4, the Continue panel is queued and nothing is
        // saved.
        if (Game.Instance.Main.BronzeStarFlag == false)
        {
            if (Game.Instance.Main.Grid.TotalLines < CMetaData.Instance.LinesForBronzeStar)
            {
                m_PanelType = CGame_Panels._PanelType.Continue;
                m_ModifyPanel = true;
                return;
            }
        }

        if (Game.Instance.Main.BronzeStarFlag == true && Game.Instance.Main.SilverStarFlag == false)
        {
            if (Game.Instance.Main.Grid.TotalLines < CMetaData.Instance.LinesForSilverStar)
            {
                m_PanelType = CGame_Panels._PanelType.Continue;
                m_ModifyPanel = true;
                return;
            }
        }

        if (Game.Instance.Main.SilverStarFlag == true && Game.Instance.Main.GoldStarFlag == false)
        {
            if (Game.Instance.Main.Grid.TotalLines < CMetaData.Instance.LinesForGoldStar)
            {
                m_PanelType = CGame_Panels._PanelType.Continue;
                m_ModifyPanel = true;
                return;
            }
        }

        // One round may award several stars at once. Pack data is saved locally and online only if
        // at least one AddTo call returns true.
        bool b = false;
        bool s = false;
        bool g = false;

        Util.Log(this, "Total Lines: " + Game.Instance.Main.Grid.TotalLines);
        if(Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForBronzeStar)
        {
            b = CParse.Instance.UserData.AddToBronzePack(packid);
        }

        if(Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForSilverStar)
        {
            s = CParse.Instance.UserData.AddToSilverPack(packid);
        }

        if(Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForGoldStar)
        {
            g = CParse.Instance.UserData.AddToGoldPack(packid);
        }

        if(b == true || s == true || g == true)
        {
            CParse.Instance.UserData.SaveUserPackDataLocal();
            CParse.Instance.UserData.SaveUserPackDataOnline();
        }

        // PostGame is queued here and shown by the next FixedUpdate.
        m_PanelType = CGame_Panels._PanelType.PostGame;
        m_ModifyPanel = true;

        CParse.Instance.WhatLevelHaveWeReached();

        // The next picture packs are downloaded only when the connectivity test exists and reports
        // internet access.
        if (NetworkTest.Instance != null)
        {
            if (NetworkTest.Instance.DoWeHaveInternetAccess == true)
            {
                CParse.Instance.DownloadNextPicturePacks();
            }
        }
    }

    /// <summary>
    /// Returns the seconds this round used, counting continues.
    /// </summary>
    public float CalculateTotalTimeUsed()
    {
        float totalTimeUsed = 0.0f;
        
        // Each continue before the latest counts as a full 30 s. Example: start 60, two continues
        // and 12 s in the latest give 60 + 30 + 12 = 102.
        if (Game.Instance.Main.m_ContinuesUsed > 1)
        {
            totalTimeUsed += Game.Instance.Main.StartLevelTime + (30.0f * (Game.Instance.Main.m_ContinuesUsed - 1));
        }
        else if (Game.Instance.Main.m_ContinuesUsed == 1)
        {
            // One continue: the whole start time plus the time in the continue, for example 60 +
            // 12 = 72.
            totalTimeUsed += Game.Instance.Main.StartLevelTime;
        }
        else
        {
            // No continue: elapsed is start minus remaining, for example 60 − 20 = 40. After
            // ResetLevelData the added continue time is 0.
            float levelTime = Game.Instance.Main.StartLevelTime - Game.Instance.Main.LevelTimer;
            levelTime = Mathf.Clamp(levelTime, 0.0f, Game.Instance.Main.StartLevelTime);
            totalTimeUsed = levelTime;
        }
        totalTimeUsed += m_TimeWithContinueUsed;

        return (totalTimeUsed);
    }

    /// <summary>
    /// Chooses the goal shown in the milestone bar. That is the next unearned star (bronze, then
    /// silver, then gold) with its colour and line text, or, once all are earned, the time to beat
    /// with the friend frame and face overlay.
    /// </summary>
    private void ModifyTargetStar()
    {
        if (m_UITarget != null)
        {
            m_UITarget.Hide();
            
        }
        m_UIFriend.Hide();
        m_ShowWeShowFaceImage = false;

        if (m_FaceOverlay != null)
        {
            m_FaceOverlay.Position = new Vector3(570.0f, 80.0f);
            m_FaceOverlay.SetSize(new Vector2(128.0f, 128.0f));
            m_FaceOverlay.Hide();
        }
        else
        {
            Util.Log(this, "Missing FaceOverlay");
        }

        if (Game.Instance.Main.BronzeStarFlag == false)
        {
            Util.UpdateQuadWithNewResource(m_UITarget, "popup/pregame/small_star_purple.png");
            m_MilestoneText.Text(CLocalizedStrings.Instance.Get("STRING_GET1LINE"), true);
            m_UITarget.Show();
        }
        else if (Game.Instance.Main.SilverStarFlag == false)
        {
            Util.UpdateQuadWithNewResource(m_UITarget, "popup/pregame/small_star_green.png");
            m_MilestoneText.Text(CLocalizedStrings.Instance.Get("STRING_GET4LINES"), true);
            m_UITarget.Show();
        }
        else if (Game.Instance.Main.GoldStarFlag == false)
        {
            Util.UpdateQuadWithNewResource(m_UITarget, "popup/pregame/small_star_pink.png");
            m_MilestoneText.Text(CLocalizedStrings.Instance.Get("STRING_GET12LINES"), true);
            m_UITarget.Show();
        }
        else if (Game.Instance.Main.GoldStarFlag == true)
        {
            if (Game.Instance.Main.FriendAboveYou != null)
            {
                // "#.##" keeps up to two decimals and drops trailing zeros: 42.456 shows as
                // "42.46s", 42.5 as "42.5s".
                m_MilestoneText.Text(Game.Instance.Main.FriendAboveYou.Time.ToString("#.##") + "s", true);
            }
            else if (FB.IsLoggedIn == false)
            {
                // Logged out with no friend above, the target time comes from the player's own
                // records.
                GetBestPerformanceData();
            }
            m_UIFriend.Show();
            m_ShowWeShowFaceImage = true;
        }
    }

    /// <summary>
    /// Finds the lowest m_Time among the user's records for the selected pack, starting from 99999,
    /// and shows it when the gold star is earned. With no records at all it shows the pack's
    /// override time from CMetaData.
    /// </summary>
    private void GetBestPerformanceData()
    {
        double _besttime = 99999.0d;
        for (int i = 0; i < CParse.Instance.UserData.Performance.Count; i++)
        {
            if (CParse.Instance.UserData.Performance[i].PackID == Game.Instance.Main.m_Map.SelectedPack.m_PackID)
            {
                if (CParse.Instance.UserData.Performance[i].m_Time < _besttime)
                {
                    _besttime = CParse.Instance.UserData.Performance[i].m_Time;
                }
            }
        }

        if(CParse.Instance.UserData.Performance.Count > 0)
        {
            if(Game.Instance.Main.GoldStarFlag == true)
            {
                m_MilestoneText.Text(_besttime.ToString("#.##") + "s", true);
            }
            
        }
        if (CParse.Instance.UserData.Performance.Count == 0)
        {
            m_MilestoneText.Text(CMetaData.Instance.m_LevelTimerOverride.GetPackTime(Game.Instance.Main.m_Map.SelectedPack.m_PackID).ToString("#.##") + "s", true);
        }
    }

    /// <summary>
    /// Rebuilds the booster icon for the pack's Booster index 0–11, destroying the previous batch
    /// first so repeated Show calls do not stack icons. The icon is visible only when a booster is
    /// selected for the level.
    /// </summary>
    private void ModifyBoosterIcon()
    {
        if (m_BoosterIcon != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_BoosterIcon.QuadBatch, true);
            m_BoosterIcon = null;
        }

        // Without a selected pack the icon stays absent.
        CPackData _pack = Game.Instance.Main.m_Map.SelectedPack;
        if (_pack == null)
        {
            return;
        }

        Vector3 position = new Vector3(1095.0f, 1860.0f, 0.0f);

        switch (_pack.Booster)
        {
            case 0:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -5.0f, null, position);
                    // Art sizes are scaled by 0.65: 252x227 becomes 163.8x147.55.
                    m_BoosterIcon.SetSize(new Vector2(252.0f, 227.0f) * 0.65f);
                }
                break;
            case 1:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeline.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(252.0f, 227.0f) * 0.65f);
                }
                break;
            case 2:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_freeze.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 3:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_fire.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 4:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(284.0f, 227.0f) * 0.65f);
                }
                break;
            case 5:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_bingowings.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 6:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_random.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;

            case 7:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_chooseit_looseit.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(252.0f, 227.0f) * 0.65f);
                }
                break;
            case 8:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 9:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 10:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            case 11:
                {
                    m_BoosterIcon = Util.BuildQuad("popup/pregame/icon_autopilot.png", -5.0f, null, position);
                    m_BoosterIcon.SetSize(new Vector2(229.0f, 227.0f) * 0.65f);
                }
                break;
            
        }

        if (Game.Instance.Main.SelectedLevelBooster != CBoosters._Booster.None)
        {
            m_BoosterIcon.Show();
        }
        else
        {
            m_BoosterIcon.Hide();
        }
    }

    /// <summary>
    /// Like UpdateLives, but it re-anchors the label to top-left and forces it to rebuild; the
    /// label must already exist.
    /// </summary>
    public void UpdateLifeCounter()
    {
        m_LivesCountText.Text(CMetaData.Instance.Lives.ToString(), true);
        m_LivesCountText.ModifyAnchor(enums._ORIGIN.TopLeft);
        m_LivesCountText.ForceUpdate(true);
    }

    public UIQuadObject ColumnPicture
    {
        get { return m_ColumnPicture; }
    }

    /// <summary>
    /// Rise speed in screen units per second; the descent runs at double this speed.
    /// </summary>
    private float m_PictureMoveSpeed = 350.0f;
    /// <summary>
    /// x is fixed by the column; y runs from 560 at the start to 300 at rest.
    /// </summary>
    private Vector2 m_ColumnPicturePosition = Vector2.zero;
    /// <summary>
    /// Advances the column picture state machine by one fixed tick: wait, appear with a sound,
    /// rise, rest and pulse, or drop back down.
    /// </summary>
    private void ProcessColumnPicture()
    {
        // The animation stays frozen on the tutorial welcome screen.
        if (m_Tutorial.State == CTutorial._State.WelcomeScreen)
        {
            return;
        }

        // These two boosters hold the picture down. Forced every tick, it drops to 560 and stays
        // there, because the Hidden state it reaches is overwritten on the next tick.
        if (Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.RingOfFire || Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.ChooseItOrLooseIt)
        {
            m_PictureState = _PictureState.AnimatingDown;
        }

        switch (m_PictureState)
        {
            case _PictureState.Hidden:
                {
                    // With the default 2 s delay, the picture appears about 2 s after
                    // SelectCurrentPicture.
                    m_PauseBeforeShowPicture -= Time.deltaTime;
                    if (m_PauseBeforeShowPicture <= 0.0f)
                    {
                        m_PictureState = _PictureState.Show;
                    }
                }
                break;
            case _PictureState.Show:
                {
                    // Random.Range(0, 3) returns 0–2, so one of three numbered sounds, 1 to 3,
                    // plays.
                    int popVal = UnityEngine.Random.Range(0, 3);
                    CAudioManager.Instance.Add("audio/ingame/Polaroid_0" + (popVal + 1), false, true, 1.0f, global::CAudioManager._AudioType.SFX, global::CAudioManager._TimesLoaded.Multiple);
                    m_PictureHolder.Show();
                    m_ColumnPicture.Show();
                    m_PictureState = _PictureState.AnimatingUpward;
                }
                break;
            case _PictureState.AnimatingUpward:
                {
                    // y shrinks as the picture rises; 260 units at 350 per second take about 0.74
                    // s.
                    m_ColumnPicturePosition.y -= Time.deltaTime * m_PictureMoveSpeed;
                    if (m_ColumnPicturePosition.y <= 300.0f)
                    {
                        m_PulsePictureTimer = 3.0f;
                        // The grid cell is captured once at rest and becomes the pulse target.
                        m_ActualPictureInGrid = Game.Instance.Main.Grid.GetActualPictureData();
                        m_PictureState = _PictureState.Static;
                    }
                    m_ColumnPicturePosition.y = Mathf.Clamp(m_ColumnPicturePosition.y, 300.0f, 560.0f);

                    m_PictureHolder.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
                    m_ColumnPicture.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
                }
                break;
            case _PictureState.AnimatingDown:
                {
                    // The drop runs at 700 per second, so 300 to 560 takes about 0.37 s.
                    m_ColumnPicturePosition.y += Time.deltaTime * (m_PictureMoveSpeed * 2.0f);
                    if (m_ColumnPicturePosition.y >= 560.0f)
                    {
                        m_PictureState = _PictureState.Hidden;
                    }
                    m_ColumnPicturePosition.y = Mathf.Clamp(m_ColumnPicturePosition.y, 300.0f, 560.0f);

                    m_PictureHolder.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
                    m_ColumnPicture.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
                }
                break;
            case _PictureState.Static:
                {
                    m_PulsePictureTimer -= Time.deltaTime;

                    if (m_PulsePictureTimer <= 0.0f)
                    {

                        // Scale is 1 + 0.175·sin(5t), so it ranges from 0.825 to 1.175 with a
                        // period of about 1.26 s. The grid cell pulses when one was captured,
                        // otherwise the Next button does.
                        m_SinAngle += Time.deltaTime * 2.5f;
                        float sin = Mathf.Sin(m_SinAngle * 2.0f) * 0.175f;

                        if (m_ActualPictureInGrid != null)
                        {
                            m_ActualPictureInGrid.Picture.GlobalScale = 1.0f + sin;
                        }
                        else
                        {
                            Game.Instance.Main.NextButton.GlobalScale = 1.0f + sin;
                        
                        }
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Restores the grid cell and Next button scale and restarts the pulse phase; it does nothing
    /// when no cell was captured.
    /// </summary>
    public void ResetPicture()
    {
        if (m_ActualPictureInGrid != null)
        {
            m_ActualPictureInGrid.Picture.GlobalScale = 1.0f;
            m_ActualPictureInGrid = null;
            m_SinAngle = 0.0f;
            Game.Instance.Main.NextButton.GlobalScale = 1.0f;
        }
    }

    /// <summary>
    /// Decodes the picture bytes with LoadImage, which also resizes the texture to the image. The
    /// quad is forced to 227x227 and marked dirty, both quads stay hidden until the Show state, and
    /// the previous pulse is cleared.
    /// </summary>
    private void LoadNewColumnPicture()
    {

        if (m_CurrentPictureData != null)
        {
            m_ColumnTexture.LoadImage(m_CurrentPictureData.PictureData);
            m_ColumnPicture.MaterialPtr.mainTexture = m_ColumnTexture;
            m_ColumnPicture.SetSize(new Vector2(227.0f, 227.0f));

            m_ColumnPicture.Dirty = true;
            m_PictureHolder.Hide();
            m_ColumnPicture.Hide();
        }
        ResetPicture();
    }

    /// <summary>
    /// Places the holder, picture, caption box and label above the selected column. x = 276 +
    /// 240·column, so column 0 gives 276 and column 4 gives 1236. The picture starts at y 560 and
    /// stays hidden.
    /// </summary>
    private void ResetPictureColumnPosition()
    {
        m_ColumnPicturePosition.x = 276.0f + (m_SelectedColumn * 240.0f);
        m_ColumnPicturePosition.y = 560.0f;

        m_PictureHolder.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
        m_ColumnPicture.Position = new Vector3(m_ColumnPicturePosition.x, m_ColumnPicturePosition.y, 0.0f);
        m_PictureTextHolder.Position = new Vector3(276.0f + (m_SelectedColumn * 240.0f), 448.0f, 0.0f);
        m_LineTextLabel.Position = new Vector3(276.0f + (m_SelectedColumn * 240.0f), 438.0f, 0.0f);

        string _text = string.Empty;

        if (m_CurrentPictureData != null)
        {
            _text = m_CurrentPictureData.GetCorrectTitleFromLanguage();
        }
        else
        {
            _text = "Missing";
        }
        
        m_LineTextLabel.Text(_text, true);
        // Caption box width is the label width clamped to 250–1500, plus 100: a label of 180 gives
        // 350, and one of 600 gives 700.
        float _pixelWidth = m_LineTextLabel.Strings[0].m_PixelWidth;
        _pixelWidth = Mathf.Clamp(_pixelWidth, 250.0f, 1500.0f);
        m_PictureTextHolder.SetSize(new Vector2(_pixelWidth + 100.0f, 105.8f));

        m_PictureHolder.Hide();
        m_ColumnPicture.Hide();
    }

    /// <summary>
    /// Purchase success callback. It updates the pack's IAP count, logs the receipt, then acts on
    /// the product id.
    /// </summary>
    public void PuchaseSuccesfully(PurchaseEvent _data)
    {
        CParse.Instance.UpdateIAPCount(Game.Instance.Main.m_Map.SelectedPack);

        Util.Log(this, "Purchase OK: " + _data.PurchasedItem.Id);
        Util.Log(this, "Receipt: " + _data.Receipt);
        Util.Log(this, string.Format("{0} has now been purchased {1} times.", _data.PurchasedItem.name, Unibiller.GetPurchaseCount(_data.PurchasedItem)));

        switch (_data.PurchasedItem.Id)
        {
            case "Picture Bingo - ExtraLife":
                {
                    // An extra life fills lives to MaxLives and writes the count as a string to
                    // the player prefs store before saving.
                    CMetaData.Instance.Lives = CMetaData.Instance.MaxLives;
                    Game.Instance.PlayerPrefsClass.SetValue("lives", CPlayerPrefs._Type.eString, CMetaData.Instance.Lives.ToString());
                    Game.Instance.PlayerPrefsClass.Save();
                    Game.Instance.Main.UpdateLives();
                    CParse.Instance.SaveIAPData(null, 999);
                }
                break;
            case "Picture Bingo - Continue":
                {
                    // A continue adds 30 s, capped at 300, so a timer at 0 resumes at 30.
                    Game.Instance.Main.LevelTimer += 30.0f;
                    Game.Instance.Main.LevelTimer = Mathf.Clamp(Game.Instance.Main.LevelTimer, 0.0f, 300.0f);

                    // Resumes without a new picture. SetState(None) makes the next FixedUpdate
                    // call ShowPanel(None), then Show, which skips the reset because
                    // EnableGameReset is false.
                    Game.Instance.Main.EnableGameReset = false;
                    Game.Instance.Main.SetState(CGame_Panels._PanelType.None);

                    Game.Instance.Main.StartMusic();

                    // Counts the continue and restarts its clock at 0 for CalculateTotalTimeUsed.
                    Game.Instance.Main.m_ContinuesUsed++;
                    Game.Instance.Main.m_TimeWithContinueUsed = 0.0f;
                    Game.Instance.Main.m_AreWeWithinContinue = true;

                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, 99);
                }
                break;
            case "Picture Bingo - ChooseItOrLooseIt":
                {
                    // Every booster product records the purchase against the pack's booster index
                    // and opens the unlock panel.
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;

            case "Picture Bingo - FreeLine":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
            case "Picture Bingo - RingOfFire":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
            case "Picture Bingo - Freeze":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
            case "Picture Bingo - AutoPilot":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
            case "Picture Bingo - Bingo Wings":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
            case "Picture Bingo - RandomPic":
                {
                    CParse.Instance.SaveIAPData(Game.Instance.Main.m_Map.SelectedPack, (int)Game.Instance.Main.m_Map.SelectedPack.Booster);
                    ShowUnLockBoosterPanel();
                }
                break;
        }
    }

    /// <summary>
    /// Only a user cancel returns to the map; any other failure is logged and the current panel
    /// stays.
    /// </summary>
    public void FailedPurchase(PurchaseFailedEvent _data)
    {
        Debug.LogError("Purchase Failed: " + _data.Reason);

        if (_data.Reason == PurchaseFailureReason.UserCancelled)
        {
            Game.Instance.Main.SetState(CGame_Panels._PanelType.Map);
        }
    }

    /// <summary>
    /// Logs the cancelled item and queues a return to the map.
    /// </summary>
    public void CancelledPurchase(PurchasableItem _item)
    {
        Util.Log(this, "Purchase Cancelled: " + _item.Id);
        Game.Instance.Main.SetState(CGame_Panels._PanelType.Map);
    }

    /// <summary>
    /// Queues the BoosterUnlock state, opens that panel at once and selects the pack's booster for
    /// the level by casting its index to the enum. The next Show then displays the icon because the
    /// selection is no longer None.
    /// </summary>
    private void ShowUnLockBoosterPanel()
    {
        Util.Log(this, "[ ShowUnLockBoosterPanel ]");
        CMetaData.Instance.EnableBoosterSelectionClearDown = false;
        Game.Instance.Main.SetState(CGame_Panels._PanelType.BoosterUnlock);
        Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.BoosterUnlock);
        Game.Instance.Main.SelectedLevelBooster = (CBoosters._Booster)(Game.Instance.Main.m_Map.SelectedPack.Booster);
    }

    /// <summary>
    /// Creates the remaining-seconds label shown beside the hourglass.
    /// </summary>
    private void InitialiseTimer()
    {
        m_TimerText = new CLargeBitmapFont();
        m_TimerText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_TimerText.Colour = new Color(0.678f, 0.2666f, 0.5647f, 1.0f);
        m_TimerText.SetDetails("00", new Vector2(1288.0f, 80.0f), 0.5f, 1.0f, CLargeBitmapFont._Alignment.CENTER, -2.0f);
    }

    /// <summary>
    /// Countdown sound, created once when the last seconds begin and kept until a panel is shown
    /// while it plays. Null means it has not started.
    /// </summary>
    private CAudioManager.CSound m_CountDown;

    /// <summary>
    /// During play, updates the seconds label and starts the countdown sound when time is nearly
    /// up. Outside play, it stops a playing countdown.
    /// </summary>
    private void ProcessTimerData()
    {
        if (m_PanelType == CGame_Panels._PanelType.None)
        {
            // Example: 5.9 s gives minutes 0.098 and seconds 5.9, truncated to 0 and 5, so the
            // countdown starts; 6.0 truncates to 6 and does not. The countdown therefore begins
            // below 6 s.
            float minutes = m_LevelTimer / 60.0f;
            float seconds = m_LevelTimer % 60.0f;

            bool _playingCountdown = false;

            // Gold-star race: the countdown also starts when elapsed time reaches the friend's
            // time minus 5, so for a friend at 48 it starts at 43 elapsed.
            float _currenttimer = m_StartLevelTime - m_LevelTimer;

            if (FriendAboveYou != null)
            {
                if (Game.Instance.Main.GoldStarFlag == true)
                {
                    
                    if (_currenttimer >= FriendAboveYou.Time - 5.0f)
                    {
                        _playingCountdown = true;
                    }
                }
            }

            if ((int)minutes == 0)
            {
                if ((int)seconds <= 5)
                {
                    _playingCountdown = true;
                }
            }

            if (_playingCountdown == true)
            {
                if (m_CountDown == null)
                {
                    m_CountDown = CAudioManager.Instance.Add("audio/ingame/Countdown_5Seconds", false, true, 1.0f, global::CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.OnlyOnce);
                }
            }

            // The "0" format rounds to whole seconds, so 12.7 shows as "13s".
            m_TimerText.Text(m_LevelTimer.ToString("0") + "s", true);
        }
        else
        {
            // A countdown that already finished stays assigned, so no new one is created while it
            // remains.
            if (m_CountDown != null)
            {
                if (m_CountDown.Playing == true)
                {
                    CAudioManager.Instance.Destroy(m_CountDown);
                    m_CountDown = null;
                }
            }
        }
    }

    /// <summary>
    /// Bounces the hourglass, subtracts _time and clamps the timer to 0–300. Example: 2 − 3 gives
    /// 0, and the next Update ends the round. The negative sound plays unless m_IgnoreCheckAudio is
    /// set.
    /// </summary>
    public void DeductTime(float _time)
    {
        m_HourGlassBounce.Reset(0.0f);
        m_LevelTimer -= _time;

        m_LevelTimer = Mathf.Clamp(m_LevelTimer, 0.0f, 300.0f);
        if (m_IgnoreCheckAudio == false)
        {
            CAudioManager.Instance.Add("audio/ingame/Daub_negative", false, true, 0.7f, global::CAudioManager._AudioType.SFX, global::CAudioManager._TimesLoaded.Multiple);
        }
    }

    /// <summary>
    /// The shown code only ever sets Playing, in the field default and in Initialise.
    /// </summary>
    public enum _State
    {
        Initialising,
        Playing,
        ShowingPanel,
        Finished
    }
}
