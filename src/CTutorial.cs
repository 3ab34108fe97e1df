using UnityEngine;

/// <summary>
/// The first level's tutorial: a text page at the foot of the game screen. It opens on the
/// welcome page when the level starts and is stepped by CGrid's taps (ModifyState) and by
/// Game_Main's picture picks (ShowTipScreen, ShowBlackTutorialPage, HideTutorial). The level
/// clock stops while it is visible.
///
/// Pages: 1 welcome (the picture waits), 2 find the picture, 3 find the next one, 4 lines (the
/// picture waits, a tap only turns the page), 5 and 6 find the picture, 7 tip, 8 and 9 blank
/// pages, then it closes on the next pick. 12 is the timer page, closed by any tap.
/// </summary>
public class CTutorial : CBaseClass
{
    public enum _State
    {
        WelcomeScreen,
        TimerState,
        TipScreen,
        NotNeeded,
        PictureState,
        NextState,
        Needed
    }

    private UIQuadObject m_Panel = null;
    private CLargeBitmapFont m_Text = null;
    private bool m_Shown = false;

    private _State m_State = _State.Needed;
    public _State State
    {
        get { return m_State; }
    }

    private int m_PageID = 0;
    public int PageID
    {
        get { return m_PageID; }
    }

    private bool m_isAllowed = false;
    public bool isAllowed
    {
        get { return m_isAllowed; }
        set { m_isAllowed = value; }
    }

    private bool m_isVisible = false;
    public bool isVisible
    {
        get { return m_isVisible; }
    }

    public CTutorial()
    {
    }

    public override void Initialise()
    {
        base.Initialise();

        m_Panel = Util.BuildQuad("popup/pregame/small_panel.png", -20.0f, null, new Vector3(768.0f, 1850.0f, 0.0f), enums._ORIGIN.Center);
        m_Panel.SetSize(new Vector2(1450.0f, 320.0f));

        m_Text = new CLargeBitmapFont();
        m_Text.Reference(CFontManager.Instance.Find("72TartineBlack"), false);
        m_Text.Colour = new Color(0.847f, 0.3215f, 0.545f, 1.0f);
        m_Text.SetDetails(" ", new Vector2(768.0f, 1790.0f), 1.0f, 0.0f, CLargeBitmapFont._Alignment.CENTER, -22.0f);
        m_Text.m_MaxWordWrapWidth = 1300.0f;
        m_Text.m_HeightGap = 64.0f;

        m_Shown = true;
        ShowGraphics(false);
    }

    /// <summary>
    /// Opens the welcome page once the first level is being played, and keeps the page drawn only
    /// while the game screen is up.
    /// </summary>
    public override void FixedUpdate()
    {
        base.FixedUpdate();

        bool playing = (Game.Instance.Main.PanelType == CGame_Panels._PanelType.None);

        if (m_isAllowed == true && m_State == _State.Needed && playing == true)
        {
            ShowPage(1);
        }

        ShowGraphics(m_isVisible == true && playing == true);
    }

    /// <summary>
    /// Turns the page on a tap: pages 1 to 5 go to the next page, the tip hands back to play, and
    /// the timer page closes.
    /// </summary>
    public void ModifyState()
    {
        if (m_State == _State.TimerState)
        {
            HideTutorial(true);
        }
        else if (m_State == _State.TipScreen)
        {
            m_State = _State.NextState;
        }
        else if (m_PageID >= 1 && m_PageID <= 5)
        {
            ShowPage(m_PageID + 1);
        }
    }

    public void ShowTipScreen()
    {
        ShowPage(7);
    }

    public void ShowBlackTutorialPage()
    {
        ShowPage(m_PageID + 1);
    }

    public void ShowTimerPage()
    {
        ShowPage(12);
    }

    /// <summary>
    /// True means the tutorial is done and will not open again.
    /// </summary>
    public void HideTutorial(bool _finished)
    {
        m_isVisible = false;
        ShowGraphics(false);

        if (_finished == true)
        {
            m_State = _State.NotNeeded;
            m_PageID = 0;
        }
    }

    /// <summary>
    /// Back to the start, to open again on the next level played while allowed.
    /// </summary>
    public void ResetTutorial()
    {
        m_isVisible = false;
        ShowGraphics(false);
        m_State = _State.Needed;
        m_PageID = 0;
    }

    public override void Destroy()
    {
        base.Destroy();

        if (m_Panel != null)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Panel.QuadBatch, true);
            m_Panel = null;
        }
        Util.Destroy(ref m_Text);
    }

    private void ShowPage(int _page)
    {
        string text = " ";
        _State state = _State.NextState;

        switch (_page)
        {
            case 1: state = _State.WelcomeScreen; text = "STRING_TUTORIAL_WELCOME"; break;
            case 2: state = _State.PictureState; text = "STRING_TUTORIAL_PICTURE"; break;
            case 3: text = "STRING_TUTORIAL_NEXT"; break;
            case 4: state = _State.WelcomeScreen; text = "STRING_TUTORIAL_LINES"; break;
            case 5:
            case 6: text = "STRING_TUTORIAL_FIND"; break;
            case 7: state = _State.TipScreen; text = "STRING_TUTORIAL_TIP"; break;
            case 12: state = _State.TimerState; text = "STRING_TUTORIAL_TIMER"; break;
            default: break;
        }

        if (text != " ")
        {
            text = CLocalizedStrings.Instance.Get(text);
        }

        m_PageID = _page;
        m_State = state;
        Util.Log(this, "Page " + _page + ": " + state);
        m_isVisible = true;
        m_Text.Text(text);
        m_Text.ForceUpdate();
        if (m_Shown == true)
        {
            m_Text.Show();
        }
    }

    private void ShowGraphics(bool _show)
    {
        if (_show == m_Shown)
        {
            return;
        }

        m_Shown = _show;
        if (_show == true)
        {
            m_Panel.Show();
            m_Text.Show();
        }
        else
        {
            m_Panel.Hide();
            m_Text.Hide();
        }
    }
}
