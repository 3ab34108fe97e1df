/*
 * Runs the end-of-level panel. Initialise builds the fixed quads and text labels once into
 * m_PanelGroup and hides it. Show fills them in for the level just played: the line or time text,
 * the stars with staggered bounces and a matching sound, the Next button's dimming, a result
 * message and two five-row score tables. It then starts the group sliding on. Update turns presses
 * on Next, Replay or Close into a pending change by setting m_ModifyPanel, m_NewPanel and a
 * SlidingOff state, and FixedUpdate carries out that change once the group reports Finished.
 */
using System.Collections.Generic;
using UnityEngine;

public class CPostGame : CBaseClass
{
    /// <summary>
    /// Update passes presses on this panel to ChangeTimeDisplay.
    /// </summary>
    private UIQuadObject m_SmallPanel;
    private UIQuadObject m_LevelIndicator;
    private UIQuadObject m_LineText;
    private UIQuadObject m_EmbostStars;

    /// <summary>
    /// The large panel is built in Show from the PostGamePanel material rather than in Initialise.
    /// Hide tears it down again, and a non-null m_PanelMaterial is what marks it as present.
    /// </summary>
    private UIQuadObject m_LargePanel;
    private UIQuadObject m_PanelCover;
    private UIQuadObject m_Fairy;
    private UIQuadObject m_FairySpeechBubble;
    private UIQuadObject m_FacebookIcon;
    private fenrolio.CQuadBatch m_Panel;
    private Material m_PanelMaterial;

    private UIQuadObject m_CloseButton;
    private UIQuadObject m_PlayAgainButton;
    private UIQuadObject m_NextLevelButton;
    private UIQuadObject m_BronzeStar;
    private UIQuadObject m_SilverStar;
    private UIQuadObject m_GoldStar;
    /// <summary>
    /// Each bounce animates one star quad; Show enables and resets the bounces only for the stars
    /// that were earned.
    /// </summary>
    private CBounce m_BronzeStarBounce;
    private CBounce m_SilverStarBounce;
    private CBounce m_GoldStarBounce;

    private CLargeBitmapFont m_LineTextLabel;
    private CLargeBitmapFont m_NextText;
    private CLargeBitmapFont m_PlayAgainText;
    private CLargeBitmapFont m_WorldBestText;
    private CLargeBitmapFont m_MonthlyBestText;
    private CLargeBitmapFont m_WellDoneText;
    private CLargeBitmapFont m_FacebookLogin;

    /// <summary>
    /// Five rows for each score table, each holding a name label and a time label. The loops below
    /// index both arrays with the same counter, and some of them use a literal 5, so both arrays
    /// must keep this length.
    /// </summary>
    private CPostGame.CHighScores[] m_WorldsBestName = new CPostGame.CHighScores[5];
    private CPostGame.CHighScores[] m_MonthlyBestName = new CPostGame.CHighScores[5];

    /// <summary>
    /// Show clears this flag and sets it after InsertTime and both Display calls have run, so the
    /// tables are filled once per Show.
    /// </summary>
    private bool m_UpdatedHighscores = false;

    /// <summary>
    /// Counts down after Show. Next and Replay are ignored until it reaches 0; Close is not gated
    /// by it.
    /// </summary>
    private float m_ClickTimer = 1f;
    /// <summary>
    /// Seconds left before FixedUpdate restarts the ambient sound. Show resets it to 3 when it
    /// plays the level-complete sound.
    /// </summary>
    private float m_AudioStart = 3f;

    /// <summary>
    /// Set by a button press in Update and read by FixedUpdate. None here means the next level has
    /// already been loaded and only a state change is left.
    /// </summary>
    private bool m_ModifyPanel = false;
    private CGame_Panels._PanelType m_NewPanel = CGame_Panels._PanelType.None;

    /// <summary>
    /// Starts as a 4x4 RGB texture on the pack icon quad; Show replaces it with the selected pack's
    /// icon.
    /// </summary>
    private Texture2D m_Texture;
    private UIQuadObject m_PackIcon;
    private UIQuadObject m_Flower1;
    private UIQuadObject m_Flower2;
    private UIQuadObject m_Flower3;

    /// <summary>
    /// Passed to InsertTime. Show writes it only when the gold-star line count is reached, and
    /// otherwise it keeps whatever value it last held.
    /// </summary>
    private float m_StoredLevelTime = 0f;

    private bool m_ViewingWorldsBest = true;

    /// <summary>
    /// Every piece added in Initialise, plus the large panel from Show, is shown, hidden, slid and
    /// updated through this group, and Destroy releases its assets.
    /// </summary>
    private CGroup m_PanelGroup = null;

    public CLargeBitmapFont WellDoneText { get { return m_WellDoneText; } }

    /// <summary>
    /// Builds each fixed piece once at its screen position and adds it to m_PanelGroup. The group
    /// must exist before the first Add, and the CHighScores objects must be allocated before the
    /// two Create calls, which set labels on them.
    /// </summary>
    public override void Initialise()
    {
        base.Initialise();

        m_PanelGroup = (CGroup)Util.InitialiseClass(new CGroup());

        m_SmallPanel = Util.BuildQuad("popup/postgame/small_panel.png", -305, null, new Vector3(768, 1700, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_SmallPanel);

        m_PanelCover = Util.BuildQuad("popup/postgame/small_panel_cover.png", -311, null, new Vector3(768, 1700, 0), enums._ORIGIN.Center);
        // The cover is drawn at 2.05 scale and 0.8 alpha, but FixedUpdate hides it on every tick.
        m_PanelCover.GlobalScale = 2.05f;
        m_PanelCover.Alpha = 0.8f;
        m_PanelGroup.Add(m_PanelCover);

        // BuildUniqueQuad fills m_Fairy through ref using the shared texture held by
        // Game.Instance; the same holds for the speech bubble below.
        Util.BuildUniqueQuad(ref m_Fairy, Game.Instance.m_FairyIcon, -315, new Vector3(820, 1920, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_Fairy);
        m_Fairy.GlobalScale = 1f;

        Util.BuildUniqueQuad(ref m_FairySpeechBubble, Game.Instance.m_FairySpeechBubble, -316, new Vector3(760, 1540, 0), enums._ORIGIN.Center);
        m_FairySpeechBubble.GlobalScale = 1.25f;
        m_PanelGroup.Add(m_FairySpeechBubble);

        m_FacebookIcon = Util.BuildQuad("facebook_icon.png", -317, null, new Vector3(980, 1466, 0), enums._ORIGIN.Center);
        m_FacebookIcon.GlobalScale = 1.25f;
        m_PanelGroup.Add(m_FacebookIcon);

        // CREATE - Log into facebook top of Highscores.
        m_FacebookLogin = new CLargeBitmapFont();
        m_FacebookLogin.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_FacebookLogin.Colour = new Color(0xAD / 255f, 0x44 / 255f, 0x90 / 255f, 1.0f);
        // The wrap width and line gap are set after SetDetails, and ForceUpdate(true) is called
        // once they are in place.
        m_FacebookLogin.SetDetails(CLocalizedStrings.Instance.Get("STRING_LOGINTOSAVE"), new Vector2(620, 1380), 0.85f, 1f, CLargeBitmapFont._Alignment.CENTER, -317);
        m_FacebookLogin.m_MaxWordWrapWidth = 440;
        m_FacebookLogin.m_HeightGap = 28;
        m_FacebookLogin.ForceUpdate(true);
        m_PanelGroup.Add(m_FacebookLogin);

        m_LevelIndicator = Util.BuildQuad("popup/pregame/levelindicator.png", - 300, null, new Vector3(402, 325, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_LevelIndicator);

        m_LineText = Util.BuildQuad("popup/postgame/ui_linetext.png", -300, null, new Vector3(970, 316, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_LineText);

        m_EmbostStars = Util.BuildQuad("popup/postgame/ui_emboststars.png", -300, null, new Vector3(768, 643, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_EmbostStars);

        m_BronzeStar = Util.BuildQuad("popup/pregame/star_purple.png", -305, null, new Vector3(566, 713, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_BronzeStar);

        m_SilverStar = Util.BuildQuad("popup/pregame/star_green.png", -305, null, new Vector3(780, 645, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_SilverStar);

        m_GoldStar = Util.BuildQuad("popup/pregame/star_pink.png", -305, null, new Vector3(991, 713, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_GoldStar);

        m_CloseButton = Util.BuildQuad("popup/pregame/closebutton.png", - 300, null, new Vector3(1334, 118, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_CloseButton);

        // The replay button reuses the next-level image. Both buttons start hidden until Show
        // reveals them.
        m_PlayAgainButton = Util.BuildQuad("popup/postgame/buttons_nextlevel.png", -300, null, new Vector3(480, 1145, 0), enums._ORIGIN.Center);
        m_PlayAgainButton.Hide();
        m_PanelGroup.Add(m_PlayAgainButton);

        m_NextLevelButton = Util.BuildQuad("popup/postgame/buttons_nextlevel.png", -300, null, new Vector3(1030, 1145, 0), enums._ORIGIN.Center);
        m_NextLevelButton.Hide();
        m_PanelGroup.Add(m_NextLevelButton);

        // All three flowers share Game.Instance.m_SmallFlower and differ only in position.
        m_Flower1 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(144, 266, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_Flower1);

        m_Flower2 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(1124, 80, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_Flower2);

        m_Flower3 = Util.BuildQuad(Game.Instance.m_SmallFlower, -321, null, new Vector3(1360, 1278, 0), enums._ORIGIN.Center);
        m_PanelGroup.Add(m_Flower3);

        // Clamp wrap mode keeps the icon's edges from repeating when the quad samples past them.
        m_Texture = new Texture2D(4, 4, TextureFormat.RGB24, false);
        m_Texture.wrapMode = TextureWrapMode.Clamp;
        Util.BuildUniqueQuad(ref m_PackIcon, m_Texture, -301, new Vector3(400, 328, 0), enums._ORIGIN.Center);
        // The icon quad is fixed at 215x215, whatever size of texture Show loads into it later.
        m_PackIcon.SetSize(new Vector2(215, 215));
        m_PanelGroup.Add(m_PackIcon);

        m_LineTextLabel = new CLargeBitmapFont();
        m_LineTextLabel.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_LineTextLabel.Colour = new Color(0xAD / 255f, 0x44 / 255f, 0x90 / 255f, 1.0f);
        // Show replaces this text with the real line count or time. m_ForceSingleLineWidth 540
        // sets the width used for a single line.
        m_LineTextLabel.SetDetails("You got 0 lines!", new Vector2(974, 316), 0.5f, 1f, CLargeBitmapFont._Alignment.CENTER, -301);
        m_LineTextLabel.m_ForceSingleLineWidth = 540;
        m_LineTextLabel.ForceUpdate(true);
        m_PanelGroup.Add(m_LineTextLabel);

        // Each row object is created before CreateWorldsBestHighscores and
        // CreateMonthlyBestHighscores assign labels into it. Both arrays are filled in one loop
        // because they share the length 5.
        for (int i = 0; i < m_WorldsBestName.Length; i++)
        {
            m_WorldsBestName[i] = new CHighScores();
            m_MonthlyBestName[i] = new CHighScores();
        }

        CreateWorldsBestHighscores();
        CreateMonthlyBestHighscores();

        m_BronzeStarBounce = new CBounce();
        // The three bounces share every setting except the fifth argument: 0, 0.15 and 0.3 for
        // bronze, silver and gold. These are the same values Show passes to Reset, so the stars
        // start left to right.
        m_BronzeStarBounce.Initialise(ref m_BronzeStar, 10, 0.6f, 0.85f, 0, CBounce._ScaleType._EqualAxis);
        m_BronzeStarBounce.UnhideOnStart = true;

        m_SilverStarBounce = new CBounce();
        m_SilverStarBounce.Initialise(ref m_SilverStar, 10, 0.6f, 0.85f, 0.15f, CBounce._ScaleType._EqualAxis);
        m_SilverStarBounce.UnhideOnStart = true;

        m_GoldStarBounce = new CBounce();
        m_GoldStarBounce.Initialise(ref m_GoldStar, 10, 0.6f, 0.85f, 0.3f, CBounce._ScaleType._EqualAxis);
        m_GoldStarBounce.UnhideOnStart = true;

        m_NextText = new CLargeBitmapFont();
        m_NextText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_NextText.Colour = new Color(0xD8 / 255f, 0x52 / 255f, 0x8B / 255f, 1.0f);
        // Show switches this label to STRING_MAP for packs with id 1000 and above.
        m_NextText.SetDetails(CLocalizedStrings.Instance.Get("STRING_NEXT_LEVEL"), new Vector2(1018, 1154), 1.15f, 0f, CLargeBitmapFont._Alignment.CENTER, -301);
        m_NextText.m_ForceSingleLineWidth = 425;
        m_NextText.ForceUpdate(true);
        m_PanelGroup.Add(m_NextText);

        m_PlayAgainText = new CLargeBitmapFont();
        m_PlayAgainText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_PlayAgainText.Colour = new Color(0xD8 / 255f, 0x52 / 255f, 0x8B / 255f, 1.0f);
        m_PlayAgainText.SetDetails(CLocalizedStrings.Instance.Get("STRING_REPLAY"), new Vector2(472, 1154), 1.15f, 0f, CLargeBitmapFont._Alignment.CENTER, -301);
        m_PlayAgainText.m_ForceSingleLineWidth = 425;
        m_PlayAgainText.ForceUpdate(true);
        m_PanelGroup.Add(m_PlayAgainText);

        m_WellDoneText = new CLargeBitmapFont();
        m_WellDoneText.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_WellDoneText.Colour = new Color(0xD8 / 255f, 0x52 / 255f, 0x8B / 255f, 1.0f);
        // Show always overwrites this text, with STRING_WELL_DONE first and then possibly
        // STRING_PERSONALBEST or STRING_BADLUCK.
        m_WellDoneText.SetDetails(CLocalizedStrings.Instance.Get(" "), new Vector2(768, 952), 1.85f, 0f, CLargeBitmapFont._Alignment.CENTER, -301);
        m_PanelGroup.Add(m_WellDoneText);

        m_WorldBestText = new CLargeBitmapFont();
        m_WorldBestText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_WorldBestText.Colour = new Color(0xD8 / 255f, 0x52 / 255f, 0x8B / 255f, 1.0f);
        // DisplayWorldsBest sets the heading text, and DisplayMonthlyBest does the same for the
        // monthly label below.
        m_WorldBestText.SetDetails(" ", new Vector2(480, 1514), 0.5f, 0f, CLargeBitmapFont._Alignment.CENTER, -306);
        m_WorldBestText.m_ForceSingleLineWidth = 500;
        m_WorldBestText.ForceUpdate(true);
        m_PanelGroup.Add(m_WorldBestText);

        m_MonthlyBestText = new CLargeBitmapFont();
        m_MonthlyBestText.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
        m_MonthlyBestText.Colour = new Color(0xD8 / 255f, 0x52 / 255f, 0x8B / 255f, 1.0f);
        m_MonthlyBestText.SetDetails(" ", new Vector2(1052, 1514), 0.5f, 0f, CLargeBitmapFont._Alignment.CENTER, -306);
        m_MonthlyBestText.m_ForceSingleLineWidth = 500;
        m_MonthlyBestText.ForceUpdate(true);
        m_PanelGroup.Add(m_MonthlyBestText);

        // Setup ends with the whole group hidden and one FixedUpdate of the group.
        m_PanelGroup.Hide();
        m_PanelGroup.FixedUpdate();
    }

    /// <summary>
    /// Loops on the world table's length for both tables, which relies on the two arrays being the
    /// same size.
    /// </summary>
    private void HideHighscores()
    {
        for (int i = 0; i < this.m_WorldsBestName.Length; i++)
        {
            m_WorldsBestName[i].Hide();
            m_MonthlyBestName[i].Hide();
        }
    }

    private void ShowHighscores()
    {
        for (int i = 0; i < this.m_WorldsBestName.Length; i++)
        {
            m_WorldsBestName[i].Show();
            m_MonthlyBestName[i].Show();
        }
    }

    /// <summary>
    /// Rows start at y 1625 and sit 64 apart, so row 4 is at 1625 + 4*64 = 1881. Names are
    /// left-aligned at x 240 and times right-aligned at x 722, showing "-" and "---.--" until
    /// DisplayWorldsBest fills them.
    /// </summary>
    private void CreateWorldsBestHighscores()
    {
        for (int i = 0; i < this.m_WorldsBestName.Length; i++)
        {   
            m_WorldsBestName[i].Name = new CLargeBitmapFont();
            m_WorldsBestName[i].Name.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
            m_WorldsBestName[i].Name.Colour=new Color(0xAD/255f, 0x44 /255f, 0x90 /255f, 1.0f);
            m_WorldsBestName[i].Name.ZOverride = -310;
            m_WorldsBestName[i].Name.SetDetails("-", new Vector2(240, 1625 + i * 64), 0.3f, 1f, CLargeBitmapFont._Alignment.LEFT, -305);
            m_PanelGroup.Add(m_WorldsBestName[i].Name);

            m_WorldsBestName[i].Time = new CLargeBitmapFont();
            m_WorldsBestName[i].Time.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
            m_WorldsBestName[i].Time.Colour = new Color(0xAD / 255f, 0x44 / 255f, 0x90 / 255f, 1.0f);
            m_WorldsBestName[i].Time.ZOverride = -310;
            m_WorldsBestName[i].Time.SetDetails("---.--", new Vector2(722, 1625 + i * 64), 0.3f, 1f, CLargeBitmapFont._Alignment.RIGHT, -305);
            m_PanelGroup.Add(m_WorldsBestName[i].Time);
        }
    }

    /// <summary>
    /// Same layout as the world table, shifted right: names at x 816 and times at x 1290.
    /// </summary>
    private void CreateMonthlyBestHighscores()
    {
        for (int i = 0; i < this.m_MonthlyBestName.Length; i++)
        {
            m_MonthlyBestName[i].Name = new CLargeBitmapFont();
            m_MonthlyBestName[i].Name.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
            m_MonthlyBestName[i].Name.Colour = new Color(0xAD / 255f, 0x44 / 255f, 0x90 / 255f, 1.0f);
            m_MonthlyBestName[i].Name.ZOverride = -310;
            m_MonthlyBestName[i].Name.SetDetails("-", new Vector2(816, 1625 + i * 64), 0.3f, 1f, CLargeBitmapFont._Alignment.LEFT, -305);
            m_PanelGroup.Add(m_MonthlyBestName[i].Name);

            m_MonthlyBestName[i].Time = new CLargeBitmapFont();
            m_MonthlyBestName[i].Time.Reference(CFontManager.Instance.Find("128BerlinSansFB"), false);
            m_MonthlyBestName[i].Time.Colour = new Color(0xAD / 255f, 0x44 / 255f, 0x90 / 255f, 1.0f);
            m_MonthlyBestName[i].Time.ZOverride = -310;
            m_MonthlyBestName[i].Time.SetDetails("---.--", new Vector2(1290, 1625 + i * 64), 0.3f, 1f, CLargeBitmapFont._Alignment.RIGHT, -305);
            m_PanelGroup.Add(m_MonthlyBestName[i].Time);
        }
    }

    /// <summary>
    /// Runs every fixed tick. It advances the star bounces, keeps some pieces hidden, restarts
    /// ambient audio after the delay, and finishes a queued change once the slide-off ends; the
    /// group's own update runs last.
    /// </summary>
    public override void FixedUpdate()
    {
        m_BronzeStarBounce.Update();
        m_SilverStarBounce.Update();
        m_GoldStarBounce.Update();

        // Hidden on every tick, so the cover, fairy, bubble and login prompt stay off screen even
        // though Initialise built them visible in the group.
        m_PanelCover.Hide();
        m_Fairy.Hide();
        m_FairySpeechBubble.Hide();
        m_FacebookIcon.Hide();
        m_FacebookLogin.Hide(); 

        // Once m_AudioStart drops to 0 or below, AmbientSnd is started again whenever it is found
        // not playing.
        m_AudioStart -= Time.deltaTime;
        if (m_AudioStart <= 0)
        {
            if (Game.Instance.GamePanels.AmbientSnd.Playing == false)
            {
                Game.Instance.GamePanels.AmbientSnd.Play();
            }
        }

        if (m_ModifyPanel == true)
        {
            // Waiting for Finished lets the SlidingOff animation that Update started run to its
            // end before the next screen is set up.
            if (m_PanelGroup.State == CGroup._AnimState.Finished)
            {
                m_ModifyPanel = false;
                // Clearing m_ModifyPanel and moving to StaticOff stop this branch from running
                // again on the next tick.
                m_PanelGroup.State = CGroup._AnimState.StaticOff;
                if (m_NewPanel == CGame_Panels._PanelType.None)
                {
                    // For None, Update has already loaded the next level's pictures, so all that
                    // is left is resetting level data and switching state.
                    Game.Instance.Main.ResetLevelData();
                    Game.Instance.Main.SetState(CGame_Panels._PanelType.None);
                }
                else if (m_NewPanel == CGame_Panels._PanelType.PreGame)
                {
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.Main.SetState(CGame_Panels._PanelType.PreGame);
                }
                else if (m_NewPanel == CGame_Panels._PanelType.MissingPackData)
                {
                    // PreviousPanel is set to PostGame so the next panel knows where it was opened
                    // from. DecrementSelectedLevel reverses the IncrementSelectedLevel that Update
                    // made before it found no pictures.
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.GamePanels.PreviousPanel = CGame_Panels._PanelType.PostGame;
                    Game.Instance.Main.m_Map.DecrementSelectedLevel();
                    Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.MissingPackData);
                }
                else if (m_NewPanel == CGame_Panels._PanelType.Map)
                {
                    // Returning to the map also forces a label and scroll refresh, sets a 0.5 s
                    // side-map timer and resets the swiper.
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.Main.SetState(CGame_Panels._PanelType.Map);
                    Game.Instance.Main.m_Map.m_ForceLabelUpdate = true;
                    Game.Instance.Main.m_Map.ForceMapScrollUpdate();
                    Game.Instance.Main.m_Map.m_DisableSideMapTimer = 0.5f;
                    CSwiper.Instance.Reset();
                }
                else if (m_NewPanel == CGame_Panels._PanelType.LoginToFacebook)
                {
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.GamePanels.PreviousPanel = CGame_Panels._PanelType.PostGame;
                    Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.LoginToFacebook);
                }
                else if (m_NewPanel == CGame_Panels._PanelType.MoreStarsNeeded)
                {
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.GamePanels.PreviousPanel = CGame_Panels._PanelType.PostGame;
                    Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.MoreStarsNeeded);
                }
                else if (m_NewPanel == CGame_Panels._PanelType.BuyLifes)
                {
                    Game.Instance.GamePanels.HidePanel();
                    Game.Instance.GamePanels.PreviousPanel = CGame_Panels._PanelType.PostGame;
                    Game.Instance.GamePanels.ShowPanel(CGame_Panels._PanelType.BuyLifes);
                }
            }
        }

        // The group is updated after any state change above so it reflects the same tick.
        Util.FixedUpdateClass(m_PanelGroup);
    }

    /// <summary>
    /// Only one of Next, Replay and Close is handled per frame, tested in that order. The back key
    /// is checked afterwards unless the Next branch returned early.
    /// </summary>
    public override void Update()
    {
        base.Update();

        m_ClickTimer -= Time.deltaTime;
        // The clamp keeps the timer between 0 and 1 s, so it cannot run below zero while the panel
        // stays open.
        m_ClickTimer = Mathf.Clamp(m_ClickTimer, 0, 1f);

        if (Util.CheckPrevClickState(ref m_SmallPanel, CGame_Controller._STATE.Pressing) == true)
        {
            ChangeTimeDisplay();
        }

        // Next also requires that no change is already pending. ShowAdvert runs before any of the
        // outcomes below.
        if (m_ClickTimer <= 0 && m_ModifyPanel == false && Util.CheckPrevClickState(ref m_NextLevelButton, CGame_Controller._STATE.Pressing) == true)
        {
            Util.Log(this, "RB - next button pressed");
            Game.Instance.Main.m_Map.ShowAdvert();
            // Packs of 1000 and above have no next level here. The button then returns to the map,
            // and Show labels it with STRING_MAP.
            if (Game.Instance.Main.m_Map.SelectedPack.m_PackID >= 1000)
            {
                CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);

                m_ModifyPanel = true;
                m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                m_NewPanel = CGame_Panels._PanelType.Map;
                return;
            }
            else
            {
                // Continuing needs at least one life; with 0 lives the BuyLifes panel is queued
                // instead.
                if (CMetaData.Instance.Lives > 0)
                {
                    bool b_CanProceedToNextLevel = false;
                    // This is the same test Show uses to un-dim the button. For example, with
                    // LinesForSilverStar at 8 and no star flags, 9 lines lets the player continue,
                    // while 5 lines queues MoreStarsNeeded.
                    if ((Game.Instance.Main.SilverStarFlag == true ||
                         Game.Instance.Main.GoldStarFlag == true) ||
                         Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForSilverStar)
                    {
                        b_CanProceedToNextLevel = true;
                    }

                    if (b_CanProceedToNextLevel == false)
                    {
                        // No button sound is played on this path.
                        m_ModifyPanel = true;
                        m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                        m_NewPanel = CGame_Panels._PanelType.MoreStarsNeeded;                        
                    }
                    else
                    {
                        CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);

                        // The level is advanced before the picture check. If the pack has no
                        // pictures, FixedUpdate's MissingPackData branch steps it back.
                        Game.Instance.Main.m_Map.IncrementSelectedLevel();

                        Util.Log(this, "RB - Checking available picture packs : found : " + CParse.Instance.AnyPicturesForPack(Game.Instance.Main.m_Map.SelectedPack.m_PackID));
                        if (CParse.Instance.AnyPicturesForPack(Game.Instance.Main.m_Map.SelectedPack.m_PackID))
                        {               
                            // The next level is fully loaded here while the panel slides off:
                            // music, picture data, average pack time, then old grid images are
                            // cleared before Mix and the 25-picture load.
                            Game.Instance.Main.StartMusic();
                            CParse.Instance.LoadPictureData();
                            Game.Instance.Main.IgnoreDataLoading = true;
                            CMetaData.Instance.EnableBoosterSelectionClearDown = true;

                            CParse.Instance.CalculateAveragePackTime(CParse.Instance.PackData.GetPackID());

                            Game.Instance.Main.Grid.DeleteGridImages();
                            CParse.Instance.Mix();
                            Game.Instance.Main.Grid.LoadPicturesForGrid(25);

                            m_ModifyPanel = true;
                            m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                            m_NewPanel = CGame_Panels._PanelType.None;
                        }
                        else
                        {
                            Util.Log(this, "RB - test 2");
                            m_ModifyPanel = true;
                            m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                            // A pack without pictures gets the missing-pack screen, which steps the
                            // selection back; past the last pack (the blank pack, id -1) Next
                            // returns to the map.
                            m_NewPanel = Game.Instance.Main.m_Map.SelectedPack.m_PackID < 0 ? CGame_Panels._PanelType.Map : CGame_Panels._PanelType.MissingPackData;
                            // Returning here, and in the id-1000 branch, skips the back-key check
                            // for this frame.
                            return;
                        }
                    }
                }
                else
                {
                    m_ModifyPanel = true;
                    m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                    m_NewPanel = CGame_Panels._PanelType.BuyLifes;
                }
            }
        }
        else if (m_ClickTimer <= 0 && Util.CheckPrevClickState(ref m_PlayAgainButton, CGame_Controller._STATE.Pressing) == true)
        {
            // Replay queues PreGame when lives remain and BuyLifes when none do, showing the
            // advert first either way.
            Game.Instance.Main.m_Map.ShowAdvert();
            if (CMetaData.Instance.Lives > 0)
            {
                CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);

                m_ModifyPanel = true;
                m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                m_NewPanel = CGame_Panels._PanelType.PreGame;
            }
            else
            {
                m_ModifyPanel = true;
                m_PanelGroup.State = CGroup._AnimState.SlidingOff;
                m_NewPanel = CGame_Panels._PanelType.BuyLifes;
            }
        }
        else if (Util.CheckPrevClickState(ref m_CloseButton, CGame_Controller._STATE.Pressing) == true)
        {
            Game.Instance.Main.m_Map.ShowAdvert();
            CAudioManager.Instance.Add("audio/ingame/ButtonPress", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);

            m_ModifyPanel = true;
            m_PanelGroup.State = CGroup._AnimState.SlidingOff;
            m_NewPanel = CGame_Panels._PanelType.Map;
        }

        // Check tapping android back button
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The back key switches straight to PreGame after resetting pack data. It skips the
            // slide-off and does not touch m_ModifyPanel, which is why Show clears it.
            CParse.Instance.ResetPackData();
            Game.Instance.Main.SetState(CGame_Panels._PanelType.PreGame);
        }
    }

    /// <summary>
    /// Releases the text labels through Util.Destroy and the listed quads' batches through
    /// UIQuadBatcher. It then destroys both score tables, the group's assets, and finally the group
    /// itself.
    /// </summary>
    public override void Destroy()
    {
        base.Destroy();

        Util.Destroy(ref m_LineTextLabel);
        Util.Destroy(ref m_NextText);
        Util.Destroy(ref m_PlayAgainText);
        Util.Destroy(ref m_WorldBestText);
        Util.Destroy(ref m_MonthlyBestText);
        Util.Destroy(ref m_WellDoneText);
        Util.Destroy(ref m_FacebookLogin);

        fenrolio.UIQuadBatcher.Instance.Destroy(m_FacebookIcon.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PanelCover.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_CloseButton.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PlayAgainButton.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_NextLevelButton.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_SmallPanel.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_LevelIndicator.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_LineText.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_EmbostStars.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_BronzeStar.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_SilverStar.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_GoldStar.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_PackIcon.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Flower1.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Flower2.QuadBatch, true);
        fenrolio.UIQuadBatcher.Instance.Destroy(m_Flower3.QuadBatch, true);

        // Each row destroys its own two labels; the group's assets are destroyed only after that.
        for (int i = 0; i < this.m_WorldsBestName.Length; i++)
        {
            m_WorldsBestName[i].Destroy();
            m_MonthlyBestName[i].Destroy();
        }

        m_PanelGroup.DestroyGroupAssets();

        Util.DestroyClass(m_PanelGroup);
    }

    /// <summary>
    /// Hides every piece and the score rows, then hides and resets the group.
    /// </summary>
    public void Hide()
    {
        // If Show built the large panel, it is removed from the group, its batch destroyed and
        // both fields nulled, so the next Show loads the material again.
        // Resources.UnloadUnusedAssets then frees what is no longer referenced.
        if (m_PanelMaterial != null)
        {
            m_PanelGroup.Remove(m_LargePanel);
            m_PanelMaterial = null;
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel, true);
            m_Panel = null;
            Resources.UnloadUnusedAssets();
        }

        m_CloseButton.Hide();
        m_PlayAgainButton.Hide();
        m_NextLevelButton.Hide();
        m_SmallPanel.Hide();
        m_LevelIndicator.Hide();
        m_LineText.Hide();
        m_WellDoneText.Hide();
        m_EmbostStars.Hide();
        m_LineTextLabel.Hide();
        m_BronzeStar.Hide();
        m_SilverStar.Hide();
        m_GoldStar.Hide();
        m_PackIcon.Hide();
        m_NextText.Hide();
        m_PlayAgainText.Hide();
        m_WorldBestText.Hide();
        m_MonthlyBestText.Hide();
        m_PanelCover.Hide();
        m_Fairy.Hide();
        m_FairySpeechBubble.Hide();
        m_FacebookIcon.Hide();
        m_FacebookLogin.Hide();
        m_Flower1.Hide();
        m_Flower2.Hide();
        m_Flower3.Hide();

        HideHighscores();

        m_PanelGroup.Hide();
        m_PanelGroup.Reset();
    }

    /// <summary>
    /// Fills the panel for the level that just ended and starts the slide-on. Grid.CheckLines runs
    /// before any read of TotalLines, and the score tables are written last, after the message
    /// logic.
    /// </summary>
    public void Show()
    {
        // PreviousPanel is cleared to None, and the advert flag on the map is reset.
        CParse.Instance.ProcessPerformanceUploadData();
        Game.Instance.Main.m_Map.m_AreWeShowingAdvert = false;
        Game.Instance.GamePanels.PreviousPanel = CGame_Panels._PanelType.None;

        // The group is reset, updated once and set to SlidingOn; it is reset again further down
        // after the pieces are shown.
        m_PanelGroup.Reset();
        m_PanelGroup.FixedUpdate();
        m_PanelGroup.State = CGroup._AnimState.SlidingOn;

        // Restarts the 3 s wait before FixedUpdate plays the ambient sound, alongside the
        // level-complete sound.
        m_AudioStart = 3f;
        CAudioManager.Instance.Add("audio/levelcomplete", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);

        Game.Instance.Main.Grid.CheckLines();

        // The icon is loaded from Resources by pack id; pack 42, for example, loads
        // "data/packicons/42". Nothing is loaded when the complete pack list is empty or no pack
        // is selected.
        if (CParse.Instance.m_CompletePackList.Count > 0)
        {
            if (Game.Instance.Main.m_Map.SelectedPack != null)
            {
                m_Texture = (Texture2D)Resources.Load("data/packicons/" + Game.Instance.Main.m_Map.SelectedPack.m_PackID);
                m_PackIcon.MaterialPtr.mainTexture = m_Texture;
            }
        }

        // The large panel is built only when Hide has released it or it was never built, so
        // repeated Show calls do not add it twice.
        if (m_PanelMaterial == null)
        {
            m_PanelMaterial = (Material)Resources.Load("materials/PostGamePanel");
            m_LargePanel = Util.BuildUniqueQuad(m_PanelMaterial, ref m_Panel, -101, new Vector3(768, 716, 0), enums._ORIGIN.Center);
            m_PanelGroup.Add(m_LargePanel);
        }
        
        // At the gold-star line count the label shows the time. A time of 41.237 s, for example,
        // replaces [@1] with "41.24", and that time is kept for InsertTime.
        if (Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForGoldStar)
        {
            float timeused = Game.Instance.Main.CalculateTotalTimeUsed();

            string text = CLocalizedStrings.Instance.Get("STRING_12_LINES_IN");
            text = text.Replace("[@1]", timeused.ToString("0.00"));

            m_LineTextLabel.Text(text, true);

            m_StoredLevelTime = timeused;
        }
        else
        {
            // Below the gold-star count the line count is shown: exactly 1 uses the singular
            // string, and any other count, such as 7, uses STRING_YOU_GOT with "7".
            if (Game.Instance.Main.Grid.TotalLines == 1)
            {
                string text = CLocalizedStrings.Instance.Get("STRING_YOU_GOT_1_LINE");
                text = text.Replace("[@1]", Game.Instance.Main.Grid.TotalLines.ToString());
                m_LineTextLabel.Text(text, true);
            }
            else
            {
                string text = CLocalizedStrings.Instance.Get("STRING_YOU_GOT");
                text = text.Replace("[@1]", Game.Instance.Main.Grid.TotalLines.ToString());
                m_LineTextLabel.Text(text, true);
            }
        }

        m_CloseButton.Show();
        m_PlayAgainButton.Show();
        m_NextLevelButton.Show();
        m_SmallPanel.Show();
        m_LevelIndicator.Show();
        m_LineText.Show();
        m_WellDoneText.Show();
        m_EmbostStars.Show();
        m_LineTextLabel.Show();
        m_PackIcon.Show();
        m_NextText.Show();
        m_PlayAgainText.Show();
        m_WorldBestText.Show();
        m_MonthlyBestText.Show();

        // These are hidden here as well as on every FixedUpdate tick.
        m_PanelCover.Hide();
        m_Fairy.Hide();
        m_FairySpeechBubble.Hide();
        
        m_FacebookIcon.Hide();
        m_FacebookLogin.Hide();

        m_Flower1.Show();
        m_Flower2.Show();
        m_Flower3.Show();

        ShowHighscores();

        // All stars start hidden with bounces off; only the branches below turn them back on.
        m_BronzeStar.Hide();
        m_SilverStar.Hide();
        m_GoldStar.Hide();
        m_BronzeStarBounce.Enabled = false;
        m_SilverStarBounce.Enabled = false;
        m_GoldStarBounce.Enabled = false;

        // When all three star flags are already set, all three stars show and 3Stars plays
        // whatever the line count.
        if (Game.Instance.Main.BronzeStarFlag == true &&
            Game.Instance.Main.SilverStarFlag == true &&
            Game.Instance.Main.GoldStarFlag == true)
        {
            m_BronzeStar.Show();
            m_BronzeStarBounce.Enabled = true;
            m_BronzeStarBounce.Reset(0);

            m_SilverStar.Show();
            m_SilverStarBounce.Enabled = true;
            m_SilverStarBounce.Reset(0.15f);

            m_GoldStar.Show();
            m_GoldStarBounce.Enabled = true;
            m_GoldStarBounce.Reset(0.3f);

            CAudioManager.Instance.Add("audio/ingame/3Stars", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
        }
        else
        {
            // Otherwise each star depends only on this run's TotalLines against its threshold. The
            // sound is then picked from which bounces ended up enabled, so bronze and silver
            // without gold plays 2Stars.
            if (Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForBronzeStar)
            {
                m_BronzeStar.Show();
                m_BronzeStarBounce.Enabled = true;
                m_BronzeStarBounce.Reset(0);
            }

            if (Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForSilverStar)
            {
                m_SilverStar.Show();
                m_SilverStarBounce.Enabled = true;
                m_SilverStarBounce.Reset(0.15f);
            }

            if (Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForGoldStar)
            {
                m_GoldStar.Show();
                m_GoldStarBounce.Enabled = true;
                m_GoldStarBounce.Reset(0.3f);
            }

            if (m_BronzeStarBounce.Enabled == false && m_SilverStarBounce.Enabled == false && m_GoldStarBounce.Enabled == false)
            {
                CAudioManager.Instance.Add("audio/ingame/0Stars", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            }
            else if (m_BronzeStarBounce.Enabled == true && m_SilverStarBounce.Enabled == false && m_GoldStarBounce.Enabled == false)
            {
                CAudioManager.Instance.Add("audio/ingame/1Stars", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            }
            else if (m_BronzeStarBounce.Enabled == true && m_SilverStarBounce.Enabled == true && m_GoldStarBounce.Enabled == false)
            {
                CAudioManager.Instance.Add("audio/ingame/2Stars", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            }
            else if (m_BronzeStarBounce.Enabled == true && m_SilverStarBounce.Enabled == true && m_GoldStarBounce.Enabled == true)
            {
                CAudioManager.Instance.Add("audio/ingame/3Stars", false, true, 1f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            }
        }

        // Next starts dimmed to 0.25 and returns to full alpha under the same test Update uses to
        // allow continuing.
        m_NextLevelButton.Alpha = 0.25f;
        m_NextText.SetAlpha(0.25f);
        if (Game.Instance.Main.SilverStarFlag == true || Game.Instance.Main.GoldStarFlag == true || Game.Instance.Main.Grid.TotalLines >= CMetaData.Instance.LinesForSilverStar)
        {
            m_NextLevelButton.Alpha = 1f;
            m_NextText.SetAlpha(1f);
        }

        // The click timer restarts so Next and Replay ignore presses during the first second of
        // the slide-on.
        m_ClickTimer = 1f;
        // A change left pending when the panel was left another way (the back key) is dropped.
        m_ModifyPanel = false;

        m_UpdatedHighscores = false;

        m_PanelGroup.Reset();

        // Every row goes back to "-" and "---.--" before the tables are filled, so rows left over
        // from an earlier Show are cleared.
        for (int x = 0; x < 5; x++)
        {
            m_WorldsBestName[x].Name.ZOverride = -310;
            m_WorldsBestName[x].Name.Text("-", true);
            m_WorldsBestName[x].Name.ForceUpdate(true);

            m_WorldsBestName[x].Time.ZOverride = -310;
            m_WorldsBestName[x].Time.Text("---.--", true);
            m_WorldsBestName[x].Time.ForceUpdate(true);

            m_MonthlyBestName[x].Name.ZOverride = -310;
            m_MonthlyBestName[x].Name.Text("-", true);
            m_MonthlyBestName[x].Name.ForceUpdate(true);

            m_MonthlyBestName[x].Time.ZOverride = -310;
            m_MonthlyBestName[x].Time.Text("---.--", true);
            m_MonthlyBestName[x].Time.ForceUpdate(true);
        }

        // The message is set through Game.Instance.GamePanels.PostGamePanel rather than the
        // m_WellDoneText field.
        Game.Instance.GamePanels.PostGamePanel.WellDoneText.Text(CLocalizedStrings.Instance.Get("STRING_WELL_DONE"), true);

        // Packs 1000 and above get the STRING_MAP label at full alpha, which overrides the dimming
        // above.
        if (Game.Instance.Main.m_Map.SelectedPack.m_PackID < 1000)
        {
            m_NextText.Text(CLocalizedStrings.Instance.Get("STRING_NEXT_LEVEL"), true);
        }
        else
        {
            m_NextText.Text(CLocalizedStrings.Instance.Get("STRING_MAP"), true);
            m_NextLevelButton.Alpha = 1f;
            m_NextText.SetAlpha(1f);
        }

        ProcessAcievements();

        // Both tests below require GoldStarFlag to be false and between them cover every line
        // count, so this ends up equal to GoldStarFlag. For example, 15 lines without the flag
        // trips the first test and 3 lines the second.
        bool b_IsDefaultColour = true;

        if (Game.Instance.Main.Grid.TotalLines >= 12 && Game.Instance.Main.GoldStarFlag == false)
        {
            b_IsDefaultColour = false;
        }

        if (Game.Instance.Main.Grid.TotalLines < 12 && Game.Instance.Main.GoldStarFlag == false)
        {
            b_IsDefaultColour = false;
        }

        // When FB.IsLoggedIn and the gold flag is set, a message is chosen only if there is a
        // FriendAboveYou whose time has not been beaten. A faster time than
        // UserPreviousPerformance with at least 12 lines gives STRING_PERSONALBEST; anything else
        // goes to ShowBadLuckMessage.
        if (FB.IsLoggedIn)
        {
            if (b_IsDefaultColour)
            {
                if (Game.Instance.Main.FriendAboveYou != null)
                {
                    if (Game.Instance.Main.m_HaveWeBeatenFriendsTime == false)
                    {
                        float time = Game.Instance.Main.CalculateTotalTimeUsed();
                        float lines = Game.Instance.Main.Grid.TotalLines;

                        if (Game.Instance.Main.UserPreviousPerformance != null && time < Game.Instance.Main.UserPreviousPerformance.Time && lines >= 12)
                        {
                            Game.Instance.GamePanels.PostGamePanel.WellDoneText.Text(CLocalizedStrings.Instance.Get("STRING_PERSONALBEST"), true);
                        }
                        else
                        {
                            ShowBadLuckMessage();
                        }
                    }
                }
            }
            else
            {
                float time = Game.Instance.Main.CalculateTotalTimeUsed();
                float lines = Game.Instance.Main.Grid.TotalLines;

                // Without the gold flag, a gold flag paired with a time at or above StartLevelTime
                // calls ShowBadLuckMessage here, and the threshold chain below can call it again
                // in the same Show.
                if (Game.Instance.Main.GoldStarFlag == true && time >= Game.Instance.Main.StartLevelTime)
                {
                    ShowBadLuckMessage();
                }                   

                // The chain tests the first star not yet flagged. With the bronze flag set and no
                // silver flag, for example, ending below LinesForSilverStar goes to
                // ShowBadLuckMessage.
                if (lines < CMetaData.Instance.LinesForBronzeStar && Game.Instance.Main.BronzeStarFlag == false)
                {
                    ShowBadLuckMessage();
                }
                else if (lines < CMetaData.Instance.LinesForSilverStar && Game.Instance.Main.BronzeStarFlag == true && Game.Instance.Main.SilverStarFlag == false)
                {
                    ShowBadLuckMessage();
                }
                else if (lines < CMetaData.Instance.LinesForGoldStar && Game.Instance.Main.SilverStarFlag == true && Game.Instance.Main.GoldStarFlag == false)
                {
                    ShowBadLuckMessage();
                }
            }    
        }
        else
        {
            // When not logged in, with the gold flag set, a time under StartLevelTime shows
            // STRING_PERSONALBEST. The gold and threshold checks then run just as on the logged-in
            // path.
            float time = Game.Instance.Main.CalculateTotalTimeUsed();
            float lines = Game.Instance.Main.Grid.TotalLines;

            if (b_IsDefaultColour)
            {
                if (time < Game.Instance.Main.StartLevelTime)
                {
                    Game.Instance.GamePanels.PostGamePanel.WellDoneText.Text(CLocalizedStrings.Instance.Get("STRING_PERSONALBEST"), true);
                }
            }

            if (Game.Instance.Main.GoldStarFlag == true  && time >= Game.Instance.Main.StartLevelTime)
            {
                ShowBadLuckMessage();
            }

            if (lines < CMetaData.Instance.LinesForBronzeStar && Game.Instance.Main.BronzeStarFlag == false)
            {
                ShowBadLuckMessage();
            }
            else if (lines < CMetaData.Instance.LinesForSilverStar && Game.Instance.Main.BronzeStarFlag == true && Game.Instance.Main.SilverStarFlag == false)
            {
                ShowBadLuckMessage();
            }
            else if (lines < CMetaData.Instance.LinesForGoldStar && Game.Instance.Main.SilverStarFlag == true && Game.Instance.Main.GoldStarFlag == false)
            {
                ShowBadLuckMessage();
            }
        }

        // The player's time is merged into the lists first, so both displays can include it; the
        // monthly table is filled before the world table.
        if (m_UpdatedHighscores == false)
        {
            InsertTime(m_StoredLevelTime);
            DisplayMonthlyBest();
            DisplayWorldsBest();
            m_UpdatedHighscores = true;
        }
    }

    /// <summary>
    /// Deducts one life unless DidWeDeductLife is true, and with InfiniteLives skips only the
    /// decrement. It clamps Lives to 0..MaxLives+1, so 0 lives minus one stays 0, and saves the
    /// value under "lives". It then clears DidWeDeductLife, shows STRING_BADLUCK, and when no lives
    /// remain stores the pack title for CLocalNotificationManager.
    /// </summary>
    public void ShowBadLuckMessage()
    {
        if (Game.Instance.Main.DidWeDeductLife == false)
        {
            if (CMetaData.Instance.InfiniteLives == false)
            {
                CMetaData.Instance.Lives -= 1;
            }
            CMetaData.Instance.Lives = Mathf.Clamp(CMetaData.Instance.Lives, 0, CMetaData.Instance.MaxLives + 1);
            Game.Instance.PlayerPrefsClass.SetValue("lives", CPlayerPrefs._Type.eString, CMetaData.Instance.Lives.ToString());
            Game.Instance.PlayerPrefsClass.Save();
        }
        Game.Instance.Main.DidWeDeductLife = false;
        Game.Instance.GamePanels.PostGamePanel.WellDoneText.Text(CLocalizedStrings.Instance.Get("STRING_BADLUCK"), true);

        if (CMetaData.Instance.Lives <= 0)
        {
            CLocalNotificationManager.Instance.m_PackTitle = Game.Instance.Main.m_Map.SelectedPack.GetCorrectTitleFromLanguage();
        }
    }

    private void ChangeTimeDisplay()
    {
    }

    /// <summary>
    /// Fills the monthly table from CParse.Instance.WorldsMonthlyBest. The heading is an English
    /// month name from the system clock plus "'s Records"; it does not go through
    /// CLocalizedStrings.
    /// </summary>
    private void DisplayMonthlyBest()
    {
        int month = System.DateTime.Now.Month;
        string monthlyrecords = "January";
        if (month == 1)
        {
            monthlyrecords = "January";
        }
        if (month == 2)
        {
            monthlyrecords = "February";
        }
        if (month == 3)
        {
            monthlyrecords = "March";
        }
        if (month == 4)
        {
            monthlyrecords = "April";
        }
        if (month == 5)
        {
            monthlyrecords = "May";
        }
        if (month == 6)
        {
            monthlyrecords = "June";
        }
        if (month == 7)
        {
            monthlyrecords = "July";
        }
        if (month == 8)
        {
            monthlyrecords = "August";
        }
        if (month == 9)
        {
            monthlyrecords = "September";
        }
        if (month == 10)
        {
            monthlyrecords = "October";
        }
        if (month == 11)
        {
            monthlyrecords = "November";
        }
        if (month == 12)
        {
            monthlyrecords = "December";
        }

        m_MonthlyBestText.Text(monthlyrecords + "'s Records", true);

        // The rows are cleared here too, so any rows not filled below keep their placeholders.
        for (int i = 0; i < 5; i++)
        {
            m_MonthlyBestName[i].Name.ZOverride = -310;
            m_MonthlyBestName[i].Name.Text("-", true);
            m_MonthlyBestName[i].Name.ForceUpdate(true);

            m_MonthlyBestName[i].Time.ZOverride = -310;
            m_MonthlyBestName[i].Time.Text("---.--", true);
            m_MonthlyBestName[i].Time.ForceUpdate(true);
        }

        int height = 0;
        string displayName = string.Empty;
        bool truncated = false;
        int nameLength = 0;
        // UpdateMonthlyBest runs before WorldsMonthlyBest is read.
        CParse.Instance.UpdateMonthlyBest();

        // Entries are skipped when FirstName is null or Lines is below LinesForGoldStar. Names
        // over 16 characters are cut to 16 with "..." added, so a 20-character name shows as 19
        // characters. The loop stops after 5 rows.
        for (int j = 0; j < CParse.Instance.WorldsMonthlyBest.Count; j++)
        {
            if (CParse.Instance.WorldsMonthlyBest[j].FirstName != null)
            {
                truncated = false;
                if (CParse.Instance.WorldsMonthlyBest[j].Lines >= CMetaData.Instance.LinesForGoldStar)
                {
                    nameLength = CParse.Instance.WorldsMonthlyBest[j].Name.Length;
                    if (nameLength > 0x10)
                    {
                        nameLength = 0x10;
                        truncated = true;
                    }
                    displayName = CParse.Instance.WorldsMonthlyBest[j].Name.Substring(0, nameLength);
                    if (truncated)
                    {
                        displayName = displayName + "...";
                    }
                    m_MonthlyBestName[height].Name.Text(displayName, true);
                    m_MonthlyBestName[height].Name.ForceUpdate(true);
                    m_MonthlyBestName[height].Time.Text(CParse.Instance.WorldsMonthlyBest[j].Time.ToString("0.00"), true);
                    m_MonthlyBestName[height].Time.ForceUpdate(true);
                    height++;
                    if (height >= 5)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fills the world table the same way from CParse.Instance.WorldsBest. It does not clear rows
    /// itself and relies on Show's reset for any rows it leaves unfilled.
    /// </summary>
    private void DisplayWorldsBest()
    {
        m_WorldBestText.Text(CLocalizedStrings.Instance.Get("STRING_WORLDS_GREATEST"), true);
        
        int height = 0;
        string displayName = string.Empty;
        bool truncated = false;
        int nameLength = 0;
        for (int i = 0; i < CParse.Instance.WorldsBest.Count; i++)
        {
            if (CParse.Instance.WorldsBest[i].FirstName != null)
            {
                truncated = false;
                if (CParse.Instance.WorldsBest[i].Lines >= CMetaData.Instance.LinesForGoldStar)
                {
                    nameLength = CParse.Instance.WorldsBest[i].Name.Length;
                    if (nameLength > 0x10)
                    {
                        nameLength = 0x10;
                        truncated = true;
                    }
                    displayName = CParse.Instance.WorldsBest[i].Name.Substring(0, nameLength);
                    if (truncated)
                    {
                        displayName = displayName + "...";
                    }
                    m_WorldsBestName[height].Name.Text(displayName, true);
                    m_WorldsBestName[height].Name.ZOverride = -310;
                    m_WorldsBestName[height].Name.ForceUpdate(true);
                    m_WorldsBestName[height].Time.Text(CParse.Instance.WorldsBest[i].Time.ToString("0.00"), true);
                    m_WorldsBestName[height].Time.ZOverride = -310;
                    m_WorldsBestName[height].Time.ForceUpdate(true);
                    height++;
                    if (height >= 5)
                    {
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs only for 12 or more lines and merges the player's result into WorldsBest, and into
    /// FastestFriends when FB.IsLoggedIn. The result is first appended at the end; a second copy is
    /// then inserted before the first entry with a strictly greater time. Because the test is
    /// strict, the appended copy never matches itself.
    /// </summary>
    private void InsertTime(float _leveltime)
    {
        int totalLines = Game.Instance.Main.Grid.TotalLines;
        if (totalLines >= 12)
        {
            if (FB.IsLoggedIn == true)
            {
                CPerformance performance = new CPerformance();
                performance.FaceBookID = CParse.Instance.UserData.FacebookID;
                performance.FirstName = CParse.Instance.UserData.FirstName;
                performance.LastName = CParse.Instance.UserData.LastName;
                performance.Name = CParse.Instance.UserData.Name;
                performance.Time = _leveltime;
                performance.Lines = totalLines;
                performance.DateCreated = System.DateTime.Now.ToString();

                CParse.Instance.FastestFriends.Add(performance);
            }

            CPerformance worldBest = new CPerformance();
            worldBest.FaceBookID = CParse.Instance.UserData.FacebookID;
            worldBest.FirstName = CParse.Instance.UserData.FirstName;
            worldBest.LastName = CParse.Instance.UserData.LastName;
            worldBest.Name = CParse.Instance.UserData.Name;
            worldBest.Time = _leveltime;
            worldBest.Lines = totalLines;
            worldBest.DateCreated = System.DateTime.Now.ToString();
            // Example: from [A 30, B 50] with a player time of 40, the append gives [A30, B50,
            // P40] and the insert gives [A30, P40, B50, P40]. The duplicate pass below then
            // removes the trailing P40.
            CParse.Instance.WorldsBest.Add(worldBest);

            // This insertion loop runs whether or not FB.IsLoggedIn, comparing against whatever
            // FastestFriends already holds.
            float storedTime = 0f;
            for (int i = 0; i < CParse.Instance.FastestFriends.Count; i++)
            {
                storedTime = (float)CParse.Instance.FastestFriends[i].Time;
                if (_leveltime < storedTime)
                {
                    CPerformance FastestFriendsPerf = new CPerformance();
                    FastestFriendsPerf.FaceBookID = CParse.Instance.UserData.FacebookID;
                    FastestFriendsPerf.FirstName = CParse.Instance.UserData.FirstName;
                    FastestFriendsPerf.LastName = CParse.Instance.UserData.LastName;
                    FastestFriendsPerf.Name = CParse.Instance.UserData.Name;
                    FastestFriendsPerf.Time = _leveltime;
                    FastestFriendsPerf.Lines = totalLines;
                    FastestFriendsPerf.DateCreated = System.DateTime.Now.ToString();
                    CParse.Instance.FastestFriends.Insert(i, FastestFriendsPerf);
                    break;
                }
            }

            storedTime = 0f;
            for (int i = 0; i < CParse.Instance.WorldsBest.Count; i++)
            {
                storedTime = (float)CParse.Instance.WorldsBest[i].Time;
                if (_leveltime < storedTime)
                {
                    CPerformance WorldBestPerf = new CPerformance();
                    WorldBestPerf.FaceBookID = CParse.Instance.UserData.FacebookID;
                    WorldBestPerf.FirstName = CParse.Instance.UserData.FirstName;
                    WorldBestPerf.LastName = CParse.Instance.UserData.LastName;
                    WorldBestPerf.Name = CParse.Instance.UserData.Name;
                    WorldBestPerf.Time = _leveltime;
                    WorldBestPerf.Lines = totalLines;
                    WorldBestPerf.DateCreated = System.DateTime.Now.ToString();
                    CParse.Instance.WorldsBest.Insert(i, WorldBestPerf);
                    break;
                }
            }

            // Across each list, only the first entry whose Name equals the player's Name is kept,
            // and later ones are flagged m_Delete. If the list already held P35 ahead of a new 40,
            // for example, P35 stays and both new copies go.
            int personalbest = 0;
            for (int i = 0; i < CParse.Instance.FastestFriends.Count; i++)
            {
                if (CParse.Instance.FastestFriends[i].Name == CParse.Instance.UserData.Name)
                {
                    CParse.Instance.FastestFriends[i].m_Delete = false;

                    personalbest++;
                    if (personalbest >= 2)
                    {
                        CParse.Instance.FastestFriends[i].m_Delete = true;
                    }
                }
            }

            personalbest = 0;
            for (int i = 0; i < CParse.Instance.WorldsBest.Count; i++)
            {
                if (CParse.Instance.WorldsBest[i].Name == CParse.Instance.UserData.Name)
                {
                    CParse.Instance.WorldsBest[i].m_Delete = false;

                    personalbest++;
                    if (personalbest >= 2)
                    {
                        CParse.Instance.WorldsBest[i].m_Delete = true;
                    }
                }
            }

            // Removal walks backwards so RemoveAt does not shift entries the loop has yet to
            // visit.
            for (int i = CParse.Instance.FastestFriends.Count - 1; i >= 0; i--)
            {
                if (CParse.Instance.FastestFriends[i].m_Delete)
                {
                    CParse.Instance.FastestFriends.RemoveAt(i);
                }
            }

            for (int i = CParse.Instance.WorldsBest.Count - 1; i >= 0; i--)
            {
                if (CParse.Instance.WorldsBest[i].m_Delete)
                {
                    CParse.Instance.WorldsBest.RemoveAt(i);
                }
            }
        }
    }

    private void ProcessAcievements()
    {
        if (Game.Instance.Main.Grid.TotalLines >= 12)
        {
            if (Game.Instance.Main.m_Map.SelectedPack.m_PackID == 11)
            {
            }
            if (Game.Instance.Main.m_Map.SelectedPack.m_PackID == 149)
            {
                float timeused = Game.Instance.Main.CalculateTotalTimeUsed();
                if (timeused < 30)
                {
                }
            }
        }

        bool b_Result1 = CParse.Instance.UserData.DoWeHaveGoldPack(300);
        bool b_Result2 = CParse.Instance.UserData.DoWeHaveGoldPack(303);
        bool b_Result3 = CParse.Instance.UserData.DoWeHaveGoldPack(304);
        if (b_Result1 == true && b_Result2 == true && b_Result3 == true)
        {
        }
    }

    /// <summary>
    /// One table row: a name label and a time label. Hide and Show skip a label that is still null,
    /// so they can run before the Create methods assign the labels. Destroy passes both labels to
    /// Util.Destroy by ref.
    /// </summary>
    private class CHighScores
    {
        private CLargeBitmapFont m_Name;

        private CLargeBitmapFont m_Time;

        public CHighScores()
        {
        }

        public CLargeBitmapFont Name
        {
            get
            {
                return this.m_Name;
            }
            set
            {
                this.m_Name = value;
            }
        }

        public CLargeBitmapFont Time
        {
            get
            {
                return this.m_Time;
            }
            set
            {
                this.m_Time = value;
            }
        }

        public void Hide()
        {
            if (this.m_Name != null)
            {
                this.m_Name.Hide();
            }

            if (this.m_Time != null)
            {
                this.m_Time.Hide();
            }
        }

        public void Show()
        {
            if (this.m_Name != null)
            {
                this.m_Name.Show();
            }

            if (this.m_Time != null)
            {
                this.m_Time.Show();
            }
        }

        public void Destroy()
        {
            Util.Destroy(ref m_Name);
            Util.Destroy(ref m_Time);
        }
    }
}
