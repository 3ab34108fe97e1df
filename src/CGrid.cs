/*
 * Runs a 5 by 5 picture grid: the player taps cells to match the current picture, matched cells
 * are marked and animated, and completed lines are detected, drawn and sounded. Initialise builds
 * the 25 cells and 12 line quads once, and LoadPicturesForGrid fills the cells for each round.
 * Update handles at most one tap per frame, applies booster and tutorial rules, then calls
 * CheckLines, which reads line definitions from the boosters and sets the flags that
 * UpdateLineData draws. Name matches everywhere require equal length plus a case-insensitive
 * substring hit, which amounts to case-insensitive equality.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CGrid : CBaseClass
{
    const int ROW_COUNT = 5;
    const int COLUMN_COUNT = 5;

    public List<CImage> Images
    {
        get { return m_Images; }
    }

    /// <summary>
    /// Counted afresh on each read. IsGridFull does the same count and compares it against the cell
    /// total.
    /// </summary>
    public int SelectedCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < m_Images.Count; ++i)
            {
                if (m_Images[i].Selected)
                {
                    count++;
                }
            }
            return count;
        }
    }

    private List<CImage> m_Images;

    private fenrolio.CQuadBatch m_OverlayBatch;

    /// <summary>
    /// Set by a wrong tap in Update and cleared in LoadPicturesForGrid. While it is set, the daub
    /// sound is suppressed. The next matching tap outside the tutorial then adds nothing to the
    /// charger and clears the flag.
    /// </summary>
    private bool m_IncorrectSelection = false;

    public CGrid()
    {
        // Twelve line quads: five rows, five columns and two diagonals, indexed in that order.
        // CreateLineGraphics fills m_LineData to match.
        m_Lines = new UIQuadObject[12];
        m_LineData = new List<bool>();
        m_Images = new List<CImage>();
    }

    public override void Initialise()
    {
        base.Initialise();

        m_OverlayBatch = fenrolio.UIQuadBatcher.Instance.Add("SelectedOverlay", Util.UIMaterial(false));
        m_OverlayBatch.Show(false);

        CreateLineGraphics();

        float xpos = 284.0f;
        float ypos = 602.0f;

        // Cells advance 240 units in x from 284 and wrap at 1350, so x runs 284, 524, 764, 1004,
        // 1244 and each row holds five cells. Cell i lands in column i % 5 and row i / 5, with
        // rows at y 602, 842, 1082, 1322 and 1562.
        for (int i = 0; i < (ROW_COUNT * COLUMN_COUNT); ++i)
        {
            CImage image = new CImage();
            image.Create(-70.0f, new Vector2(xpos, ypos));
            m_Images.Add(image);
            
            xpos += 240.0f;
            if(xpos >= 1350.0f)
            {
                xpos = 284.0f;
                ypos += 240.0f;
            }
        }
    }

    public void DeleteGridImages()
    {
    }

    /// <summary>
    /// Fills cells 0 to _amount - 1 from CParse picture data, using the same layout as Initialise,
    /// so _amount must not exceed 25. Cells past _amount keep their earlier contents. Resetting
    /// m_PrevLine to 0 lets the first line of the round register as a change.
    /// </summary>
    public void LoadPicturesForGrid(int _amount)
    {       
        m_IncorrectSelection = false;
        m_PrevLine = 0;
        float xpos = 284.0f;
        float ypos = 602.0f;

        int missing = 0;
        for (int i = 0; i < _amount; ++i)
        {
            m_Images[i].Load(CParse.Instance.GetPictureData(i), -70.0f, new Vector2(xpos, ypos));

            // Null data marks a missing picture. In that case Load keeps the cell's earlier name
            // and texture.
            if (m_Images[i].PictureData != null)
            {
                m_Images[i].PictureData.Used = false;
            }

            xpos += 240.0f;
            if (xpos >= 1350.0f)
            {
                xpos = 284.0f;
                ypos += 240.0f;                
            }
        }      
    }

    public override void Destroy()
    {
        base.Destroy();

        DestroyLineGraphics();

        for (int i = 0; i < m_Images.Count; ++i)
        {
            m_Images[i].Delete();
        }

        fenrolio.UIQuadBatcher.Instance.Destroy(m_OverlayBatch, true);
    }

    /// <summary>
    /// With either of these boosters, a tap can act on an already selected cell and counts as a
    /// match whatever the cell's name.
    /// </summary>
    bool AllowedByPassUsingBooster()
    {
        if (Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.ChooseItOrLooseIt ||
            Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.RingOfFire)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Marks one cell as found without a tap, so _image must have picture data. This method resets
    /// nothing before reading m_DidWeCreateALine, so the daub sound depends on whatever the last
    /// line check left there.
    /// </summary>
    public void ClickSpecificImage(CImage _image, bool _newnewpicture, bool _allowAudio)
    {
        _image.Selected = true;
        _image.PictureData.Used = true;
        _image.Show();
        // A full grid triggers line checking, then the panel check, then saving of performance
        // data, in that order.
        if (IsGridFull())
        {
            Game.Instance.Main.Grid.CheckLines();
            Game.Instance.Main.CheckPanelDisplay();
            Game.Instance.Main.SavePerformanceData();
        }

        if (m_DidWeCreateALine == false && _allowAudio)
        {
            CAudioManager.Instance.Add("audio/ingame/Daub_positive v2", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
        }

        if (_newnewpicture)
        {
            Game.Instance.Main.SelectCurrentPicture();
        }
    }

    /// <summary>
    /// Returns the cell showing the current picture, or null if there is none.
    /// Game.Instance.Main.CurrentPicture must not be null.
    /// </summary>
    public CGrid.CImage GetActualPictureData()
    {
        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i].Name.Length == Game.Instance.Main.CurrentPicture.Name.Length && m_Images[i].Name.IndexOf(Game.Instance.Main.CurrentPicture.Name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                return m_Images[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Behaves like ClickSpecificImage with audio and a new picture, but applies to every matching
    /// cell. The loop does not stop at a match, so duplicates each trigger SelectCurrentPicture.
    /// </summary>
    public void ClickPicture()
    {
        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i].Name.Length == Game.Instance.Main.CurrentPicture.Name.Length && m_Images[i].Name.IndexOf(Game.Instance.Main.CurrentPicture.Name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                m_Images[i].Selected = true;
                m_Images[i].PictureData.Used = true;
                m_Images[i].Show();
                if (IsGridFull())
                {
                    Game.Instance.Main.Grid.CheckLines();
                    Game.Instance.Main.CheckPanelDisplay();
                    Game.Instance.Main.SavePerformanceData();
                }

                if (m_DidWeCreateALine == false)
                {
                    CAudioManager.Instance.Add("audio/ingame/Daub_positive v2", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
                }

                Game.Instance.Main.SelectCurrentPicture();
            }
        }
    } 

    public override void Update()
    {
        base.Update();

        bool playsound = true;

        // Taps are ignored while autopilot runs. Only the first cell under a touch whose previous
        // state was Pressing is handled, because the loop breaks after it.
        if (Util.AllowedTouchCheck() == true && !Game.Instance.Main.Boosters.IsAutoPilotEnabled)
        {
            for (int i = 0; i < m_Images.Count; ++i)
            {
                if (m_Images[i].Picture.IsClickWithinArea(CGame_Controller.Instance.ConvertedPos) &&
                    CGame_Controller.Instance.Touch.m_PrevState == CGame_Controller._STATE.Pressing)
                {
                    // An already selected cell goes further only when a bypass booster is
                    // selected. Otherwise the tap still falls through to the line check and the
                    // sound below.
                    if (m_Images[i].Selected == false || AllowedByPassUsingBooster())
                    {
                        if (Game.Instance.Main.CurrentPicture != null)
                        {
                            // By operator precedence this reads ((same length or bypass) and
                            // contains) or bypass, so with a bypass booster any cell counts as a
                            // match.
                            if ((m_Images[i].Name.Length == Game.Instance.Main.CurrentPicture.Name.Length || AllowedByPassUsingBooster()) && m_Images[i].Name.IndexOf(Game.Instance.Main.CurrentPicture.Name, StringComparison.OrdinalIgnoreCase) != -1 || AllowedByPassUsingBooster())
                            {
                                // On tutorial page 4, a matching tap only advances the tutorial
                                // and returns. The cell stays unmarked and the line check is
                                // skipped.
                                if (Game.Instance.Main.Tutorial.PageID == 4 && Game.Instance.Main.Tutorial.isVisible == true)
                                {
                                    Game.Instance.Main.Tutorial.ModifyState();
                                    return;
                                }
                                // Ring of fire leaves the cell's flags as they were and passes the
                                // cell index to the booster.
                                if (Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.RingOfFire)
                                {
                                    if (m_Images[i].Selected == false)
                                    {
                                        m_Images[i].Selected = false;
                                        m_Images[i].PictureData.Used = false;
                                    }
                                    else
                                    {
                                        m_Images[i].Selected = true;
                                        m_Images[i].PictureData.Used = true;
                                    }
                                    Game.Instance.Main.Boosters.ProcessRingOfFire(i);
                                }
                                else if (Game.Instance.Main.Boosters.SelectedBooster == CBoosters._Booster.ChooseItOrLooseIt)
                                {
                                    // Choose it or lose it ignores cells that are already selected
                                    // and marks the tapped cell either way. A name that differs
                                    // from the localized title only clears playsound, so no next
                                    // picture is chosen below.
                                    if (m_Images[i].Selected == true)
                                    {
                                        return;
                                    }
                                    string currentname = Game.Instance.Main.CurrentPicture.GetCorrectTitleFromLanguage();
                                    if(m_Images[i].Name == currentname)
                                    {
                                        m_Images[i].Selected = true;
                                        m_Images[i].PictureData.Used = true;
                                        m_Images[i].Show();
                                    }
                                    else
                                    {
                                        playsound = false;
                                        m_Images[i].Selected = true;
                                        m_Images[i].PictureData.Used = true;
                                        m_Images[i].Show();                                        
                                    }
                                }
                                else
                                {
                                    m_Images[i].Selected = true;
                                    m_Images[i].PictureData.Used = true;
                                    m_Images[i].Show();                                 
                                }

                                if (Game.Instance.Main.Tutorial.isVisible)
                                {
                                    Game.Instance.Main.AddToCharger(Game.Instance.Main.AddToChargeAmount);
                                    Game.Instance.Main.Tutorial.ModifyState();
                                }

                                // Any booster except Freeze is used up by this tap.
                                if (Game.Instance.Main.Boosters.SelectedBooster != CBoosters._Booster.Freeze)
                                {
                                    Game.Instance.Main.Boosters.ClearBoosters();
                                }

                                if (IsGridFull())
                                {                                    
                                    Game.Instance.Main.Grid.CheckLines();
                                    Game.Instance.Main.CheckPanelDisplay();
                                    Game.Instance.Main.SavePerformanceData();
                                }
                                else
                                {
                                    // Outside the tutorial, the charger grows only if the previous
                                    // tap was not wrong. Inside the tutorial, the charger was
                                    // already fed above.
                                    if (Game.Instance.Main.Tutorial.isVisible == false)
                                    {
                                        if (m_IncorrectSelection == false)
                                        {
                                            Game.Instance.Main.AddToCharger(Game.Instance.Main.AddToChargeAmount);
                                        }
                                        m_IncorrectSelection = false;
                                    }                                   

                                    // A new current picture is chosen unless playsound was cleared
                                    // or the tutorial shows its tip screen.
                                    if(playsound && Game.Instance.Main.Tutorial.State != CTutorial._State.TipScreen)
                                    {
                                        Game.Instance.Main.SelectCurrentPicture();
                                    }


                                }                                                               
                            }
                            else
                            {
                                // On a wrong tap outside the tutorial, time is deducted, the
                                // charger is emptied and the flag that withholds the next charger
                                // gain is set. Inside the tutorial, the tutorial advances only in
                                // the listed states and only up to page 6.
                                if (Game.Instance.Main.Tutorial.isVisible == false)
                                {
                                    Game.Instance.Main.DeductTime(Game.Instance.Main.DeductTimeOnWrongAnswer);
                                    Game.Instance.Main.ClearCharger();
                                    m_IncorrectSelection = true;
                                }
                                else if (Game.Instance.Main.Tutorial.State != CTutorial._State.NextState && Game.Instance.Main.Tutorial.State != CTutorial._State.PictureState && Game.Instance.Main.Tutorial.State != CTutorial._State.NotNeeded &&
                                    Game.Instance.Main.Tutorial.State != CTutorial._State.Needed && Game.Instance.Main.Tutorial.PageID <= 6)
                                {
                                    Game.Instance.Main.Tutorial.ModifyState();
                                }
                            }
                        }
                    }

                    // Reset before CheckLines so that UpdateLineData can report whether this tap
                    // changed the line count. The daub sound plays only when it did not and the
                    // tap was not wrong.
                    m_DidWeCreateALine = false;

                    CheckLines();

                    if (m_DidWeCreateALine == false && m_IncorrectSelection == false)
                    {
                        CAudioManager.Instance.Add("audio/ingame/Daub_positive v2", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
                    }
                    break;
                }
            }
        }

        int totalselected = 0;
        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i].Selected == true)
            {
                totalselected++;
            }
        }
    }

    

    /// <summary>
    /// True when every cell is selected. With no cells, both counts are 0, so it also returns true.
    /// </summary>
    public bool IsGridFull()
    {
        int count = 0;

        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i].Selected == true)
            {
                count++;
            }
        }

        if (count == m_Images.Count)
        {
            return true;
        }

        return false;
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();

        for (int i = 0; i < m_Images.Count; ++i)
        {
            m_Images[i].FixedUpdate();
        }
    }

    /// <summary>
    /// Also clears the line flags through HideLines.
    /// </summary>
    public void Hide()
    {
        for (int i = 0; i < m_Images.Count; ++i)
        {
            m_Images[i].Picture.Hide();
            m_Images[i].Overlay.Hide();
        }

        HideLines();
    }

    /// <summary>
    /// Unhides every picture and clears every selection, so all overlays end up hidden. Lines are
    /// hidden, but unlike HideLines, their flags are kept until the next CheckLines.
    /// </summary>
    public void Show()
    {
        for (int i = 0; i < m_Images.Count; ++i)
        {
            m_Images[i].Picture.Show();
            m_Images[i].Selected = false;
            if (m_Images[i].Selected)
            {
                m_Images[i].Show();
            }
            else
            {
                m_Images[i].Overlay.Hide();
            }
        }

        for (int i = 0; i < m_Lines.Length; ++i)
        {
            m_Lines[i].Hide();
        }
    }

    /// <summary>
    /// A null picture returns false. Otherwise this uses the same case-insensitive name equality as
    /// the tap check.
    /// </summary>
    public bool DoesPictureExistInGrid(CPictureData _picture)
    {
        if (_picture == null)
        {
            return false;
        }

        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i] != null && m_Images[i].Name.Length == _picture.Name.Length && m_Images[i].Name.IndexOf(_picture.Name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                return true;
            }
        }


        return false;

    }

    /// <summary>
    /// Returns the column of the first matching cell, which is i % 5 for indices 0 to 24; for
    /// example, cell 13 gives 3. When no cell matches, it also returns 0, the same as column 0.
    /// </summary>
    public int GetPictureColumn(CPictureData _picture)
    {
        for (int i = 0; i < m_Images.Count; ++i)
        {
            if (m_Images[i].Name.Length == _picture.Name.Length && m_Images[i].Name.IndexOf(_picture.Name, StringComparison.OrdinalIgnoreCase) != -1)
            {
                if (i == 0 || i == 5 || i == 10 || i == 15 || i == 20)
                {
                    return 0;
                }
                if (i == 1 || i == 6 || i == 11 || i == 16 || i == 21)
                {
                    return 1;
                }
                if (i == 2 || i == 7 || i == 12 || i == 17 || i == 22)
                {
                    return 2;
                }
                if (i == 3 || i == 8 || i == 13 || i == 18 || i == 23)
                {
                    return 3;
                }
                if (i == 4 || i == 9 || i == 14 || i == 19 || i == 24)
                {
                    return 4;
                }
            }
        }

        return 0;
    }

    //LINES
    public int TotalLines
    {
        get
        {
            int total = 0;
            for (int i = 0; i < m_LineData.Count; ++i)
            {
                if (m_LineData[i] == true)
                {
                    total++;
                }
            }
            return total;
        }        
    }

    public bool DidWeCreateALine
    {
        get { return m_DidWeCreateALine; }
    }

    public bool WasCurrentImagePartOfLine
    {
        get { return m_WasCurrentImagePartOfLine; }
    }

    /// <summary>
    /// Line count seen by the last UpdateLineData; LoadPicturesForGrid resets it to 0.
    /// </summary>
    private int m_PrevLine = 0;

    /// <summary>
    /// Set to true only by UpdateLineData when the line count changes, and reset only in Update
    /// before its CheckLines.
    /// </summary>
    private bool m_DidWeCreateALine = false;

    /// <summary>
    /// Each quad gets its own depth, -90 plus its index, and appends one false flag to m_LineData.
    /// After a single call, the flag list matches m_Lines at 12 entries.
    /// </summary>
    private void CreateLineGraphics()
    {
        for (int i = 0; i < m_Lines.Length; ++i)
        {
            m_Lines[i] = Util.BuildQuad("screens/picture_line_complete.png", -90.0f + (i), null, new Vector3(768, 1024.0f, 0.0f), enums._ORIGIN.Center);
            m_Lines[i].Hide();
            m_LineData.Add(false);
        }

        for(int i = 0; i < ROW_COUNT; ++i)
        {
            // Rows sit at the cell row heights, 602 plus 240 per row, centred on x 768.
            m_Lines[i].Position  =new Vector3(768.0f, 602.0f + (i * 240.0f), 0.0f);
            m_Lines[i].RotationAngle = 0.0f;
            m_Lines[i].Hide();
        }

        for (int i = 0; i < COLUMN_COUNT; ++i)
        {
            // Columns reuse the cell column x values and are turned 90 degrees about y 1077.
            m_Lines[i + ROW_COUNT].Position = new Vector3(284 + (i * 240.0f), 1077.0f, 0.0f);
            m_Lines[i + ROW_COUNT].RotationAngle = 90.0f;
            m_Lines[i + ROW_COUNT].Hide();
        }

        // Both diagonals are centred on the grid, stretched to 1340 by 60, and turned -45 and 45
        // degrees.
        m_Lines[10].Position = new Vector3(768.0f, 1077.0f, 0.0f);
        m_Lines[10].SetSize(new Vector2(1340, 60));
        m_Lines[10].RotationAngle = -45.0f;
        m_Lines[10].Hide();
        m_Lines[11].Position = new Vector3(768.0f, 1077.0f, 0.0f);
        m_Lines[11].SetSize(new Vector2(1340, 60));
        m_Lines[11].RotationAngle = 45.0f;
        m_Lines[11].Hide();
    }

    private void DestroyLineGraphics()
    {
        for (int i = 0; i < m_Lines.Length; ++i)
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Lines[i].QuadBatch, true);
        }
    }

    public void HideLines()
    {
        for (int i = 0; i < m_Lines.Length; ++i)
        {              
            m_Lines[i].Hide();
            m_LineData[i] = false;
        }
    }

    /// <summary>
    /// Shows exactly the flagged quads. A change in the line count in either direction plays the
    /// line sound and sets m_DidWeCreateALine: going from 1 line to 2 does, while staying at 2 does
    /// not.
    /// </summary>
    private void UpdateLineData()
    {
        for (int i = 0; i < m_Lines.Length; ++i)
        {
            if (m_LineData[i] == true)
            {
                m_Lines[i].Show();
            }
            else
            {
                m_Lines[i].Hide();
            }
        }

        if (m_PrevLine != TotalLines)
        {
            CAudioManager.Instance.Add("audio/ingame/Line_completed", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
            m_DidWeCreateALine = true;
        }

        m_PrevLine = TotalLines;
    }

    /// <summary>
    /// Rebuilds all line flags from scratch on each call, so no line carries over from an earlier
    /// check.
    /// </summary>
    public void CheckLines()
    {
        if (m_Images.Count == 0 || m_LineData.Count == 0)
        {
            return;
        }

        m_WasCurrentImagePartOfLine = false;
        for (int i = 0; i < m_Lines.Length; ++i)
        {
            m_LineData[i] = false;
        }

        // Each booster line is a comma-separated list of cell indices, such as "0,1,2,3,4". The
        // entry at position n sets flag n and lights quad n, so the list can hold at most 12
        // entries. int.Parse throws on text that is not a number, and every index must lie between
        // 0 and 24.
        for (int count = 0; count < Game.Instance.Main.Boosters.BoosterLines.Count; ++count)
        {
            string[] numbers = Game.Instance.Main.Boosters.BoosterLines[count].Split(',');

            int[] imagenum = new int[numbers.Length];

            int totalchecked = 0;
            for (int i = 0; i < numbers.Length; ++i)
            {
                imagenum[i] = int.Parse(numbers[i]);
                if (m_Images[imagenum[i]].Selected == true)
                {
                    totalchecked++;
                }
            }

            // Five or more selected cells complete the line. Its selected cells are marked as used
            // and as part of a line, and m_WasCurrentImagePartOfLine records whether the current
            // picture was among them.
            if (totalchecked >= 5)
            {
                for (int i = 0; i < numbers.Length; ++i)
                {
                    imagenum[i] = int.Parse(numbers[i]);
                    if (m_Images[imagenum[i]].Selected == true)
                    {
                        m_Images[imagenum[i]].PictureData.Used = true;
                        m_Images[imagenum[i]].IsPartOfLine = true;

                        if (Game.Instance.Main.CurrentPicture != null && m_Images[imagenum[i]].Name.Length == Game.Instance.Main.CurrentPicture.Name.Length && m_Images[imagenum[i]].Name.IndexOf(Game.Instance.Main.CurrentPicture.Name, StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            m_WasCurrentImagePartOfLine = true;
                        }
                    }
                }

                m_LineData[count] = true;
            }                       
        }

        UpdateLineData();
    }

    #region CLASSES

    /// <summary>
    /// One grid cell: a picture quad on its own 64 by 64 texture, a found overlay with a bounce
    /// animation, and the cell's name, data and flags. Create must run before Load, because Load
    /// reuses the texture and quads that Create builds.
    /// </summary>
    public class CImage
    {
        public string Name
        {
            get { return m_Name; }
            set { m_Name = value; }
        }

        public CPictureData PictureData
        {
            get { return m_PictureData; }
        }

        public UIQuadObject Picture
        {
            get { return m_Picture; }
        }

        public UIQuadObject Overlay
        {
            get { return m_Overlay; }
        }

        public bool Selected
        {
            get { return m_Selected; }
            set { m_Selected = value; }
        }

        public bool IsPartOfLine
        {
            get { return m_IsPartOfLine; }
            set { m_IsPartOfLine = value; }
        }

        public Vector3 Position
        {
            get { return m_Position; }
            set { m_Position = value; }
        }

        public CImage()
        {
            
        }

        /// <summary>
        /// The overlay sits 5 units below the picture's z. Its bounce starts disabled and only runs
        /// once Show enables it.
        /// </summary>
        public void Create(float _zorder, Vector2 _position)
        {
            m_Position = _position;
            m_Texture = new Texture2D(64, 64, TextureFormat.RGB24, false);
            m_Texture.wrapMode = TextureWrapMode.Clamp;
            Util.BuildUniqueQuad(ref m_Picture, m_Texture, _zorder, _position, enums._ORIGIN.Center);
            m_Picture.Offset = Vector2.zero;
            m_Picture.SetSize(new Vector2(227.0f, 227.0f));

            m_Overlay = Util.BuildQuad("screens/picture_found.png", _zorder-5.0f, null, _position, enums._ORIGIN.Center);
            m_Overlay.Hide();

            m_Bounce = new CBounce();
            m_Bounce.Initialise(ref m_Overlay, 10.0f, 0.6f, 0.85f, 0.0f, CBounce._ScaleType._EqualAxis);
            m_Bounce.Enabled = false;
            m_Bounce.UnhideOnStart = true;
        }

        /// <summary>
        /// Texture2D.LoadImage replaces the texture's contents and size with the decoded image.
        /// Loading hides the picture and clears IsPartOfLine but leaves Selected unchanged.
        /// </summary>
        public void Load(CPictureData _data, float _zorder, Vector2 _position)
        {
            m_Position = _position;
            m_PictureData = _data;

            if (_data != null) //NOT MISSING
            {
                m_Name = _data.Name;
                m_Texture.LoadImage(_data.PictureData);
            }
            m_Picture.QuadBatch.ObjectPtr.GetComponent<Renderer>().material.mainTexture = m_Texture;
            m_Picture.Offset = Vector2.zero;
            if (_data != null)
            {
                m_Picture.QuadBatch.ObjectPtr.name = "QuadBatch_" + _data.Name + "_Button";
            }
            else
            {
                m_Picture.QuadBatch.ObjectPtr.name = "QuadBatch_Missing_Button";
            }
            m_Picture.SetSize(new Vector2(227.0f, 227.0f));
            m_Picture.Hide();
            m_Picture.QuadBatch.Rebuild();
            m_IsPartOfLine = false;
        }

        /// <summary>
        /// Steps the bounce on each fixed frame, starting from the first Show and stopping once the
        /// bounce finishes.
        /// </summary>
        public void FixedUpdate()
        {
            if (m_StartAnim == true && m_Bounce.Finished == false)
            {
                m_Bounce.Update();
            }
        }

        public void Hide()
        {
            m_Picture.Hide();
            m_Overlay.Hide();
        }

        /// <summary>
        /// Restarts the bounce from 0 on every call, so showing an already shown cell replays the
        /// animation.
        /// </summary>
        public void Show()
        {
            m_Picture.Show();
            m_Overlay.Show();
            m_StartAnim = true;
            m_Bounce.Enabled = true;
            m_Bounce.Reset(0.0f);
        }

        public void Delete()
        {
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Picture.QuadBatch, true);
            fenrolio.UIQuadBatcher.Instance.Destroy(m_Overlay.QuadBatch, true);
        }

        private CPictureData m_PictureData;
        private UIQuadObject m_Picture;
        private UIQuadObject m_Overlay;
        private bool m_Selected = false;
        private bool m_IsPartOfLine = false;

        private bool m_StartAnim = false;
        private Texture2D m_Texture;

        private CBounce m_Bounce;

        private string m_Name = string.Empty;
        private Vector3 m_Position = Vector3.zero;

    }

    #endregion

    private bool m_WasCurrentImagePartOfLine = false;


    private UIQuadObject[] m_Lines;
    private List<bool> m_LineData;


}
