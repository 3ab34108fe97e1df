/*
 * Lays out a long column of map button positions, scrolls the map swiper near the player's current
 * level, and preloads icon textures for a window of packs around that level. It then puts those
 * textures on the matching level buttons. Initialise must run before SetScrollPosition, because
 * SetScrollPosition indexes m_AllButtonPositions. SetScrollPosition must run before
 * UpdateButtonIcons, because UpdateButtonIcons only uses the icons that SetScrollPosition loaded.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

public class CButtonLoaderScroller
{
    /// <summary>
    /// Holds 880 positions after Initialise: 40 blocks of 22, ordered by rising y.
    /// SetScrollPosition indexes it by level.
    /// </summary>
    public List<Vector3> m_AllButtonPositions = new List<Vector3>();

    private List< CPackIcon > m_PackIcons = new List<CPackIcon>();

	public void Initialise ()
	{

        m_AllButtonPositions.Clear();

        // Each block repeats the same layout 6144 units higher; for example, block 1 starts at y
        // 188 + 6144 = 6332.
        for (int i = 0; i < 40; i++)
        {
            AddButtonPositions(i * 6144);
        }

    }

    /// <summary>
    /// Appends one block of 22 positions. Its y values rise from 188 to 5790, so each block ends
    /// below the start of the next one at _offset + 6144.
    /// </summary>
    void AddButtonPositions(float _offset)
    {
        m_AllButtonPositions.Add(new Vector3(384, 188 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-384, 310 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(160, 712 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-384, 1100 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(196, 1446 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-264, 1690 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(378, 2242 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-360, 2346 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(184, 2750 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-230, 2776 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-278, 3162 + _offset, 0f));

        m_AllButtonPositions.Add(new Vector3(204, 3288 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(284, 3614 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-284, 3756 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(380, 4296 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-344, 4376 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(272, 4750 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-250, 4846 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-290, 5280 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(152, 5396 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(386, 5660 + _offset, 0f));
        m_AllButtonPositions.Add(new Vector3(-290, 5790 + _offset, 0f));
    }

    public void SetScrollPosition()
    {
        // A recorded last opened level (any value other than -1) takes priority over the furthest
        // level reached.
        int targetpos = CMetaData.Instance.MaxLevelReached;

        if(CMetaData.Instance.PreviousOpenedLevel != -1)
        {
            targetpos = CMetaData.Instance.PreviousOpenedLevel;
        }

        targetpos = Mathf.Clamp(targetpos, 0, CParse.Instance.m_CompletePackList.Count);

        // Steps back three, floored at 0. For example, level 10 gives 7, so the swiper y becomes
        // 2346, the y of position 7. Levels 0 to 5 all end up at y 0.
        targetpos = targetpos - 3;
        if (targetpos <= 0)
        {
            targetpos = 0;
        }


        if (Game.Instance.Main.m_Map.m_EnableScrollToPack == true)
        {           
            Vector3 pos = m_AllButtonPositions[targetpos];
            Vector3 offset = CSwiper.Instance.OffsetPosition;
            offset.y = pos.y;
            if(targetpos < 3)
            {
                offset.y = 0;
            }
            CSwiper.Instance.OffsetPosition = offset;
        }

        int maxloadpackid = targetpos + 5;

        maxloadpackid = Mathf.Clamp(maxloadpackid, targetpos, CParse.Instance.m_CompletePackList.Count);

        CSwiper.Instance.m_MinPosition = new Vector3(0, 0, 0);
        CSwiper.Instance.m_MaxPosition = new Vector3(0, 300000, 0);

        m_PackIcons.Clear();

        // Icons cover up to 25 packs, starting 15 before the target. Target 7 loads packs 0 to 24
        // and target 30 loads packs 15 to 39; any pack past the end of the list is skipped.
        int offsetpack = targetpos - 15;

        if(offsetpack <= 0)
        {
            offsetpack = 0;
        }

        for (int i = 0; i < 15+5+5; ++i)
        {
            if (offsetpack + i < CParse.Instance.m_CompletePackList.Count)
            {
                CPackIcon icon = new CPackIcon();
                icon.PackID = CParse.Instance.m_CompletePackList[offsetpack + i].m_PackID;
                // Resources.Load returns null when no asset exists at the path, which leaves that
                // icon without a texture.
                icon.Texture = (Texture2D)Resources.Load("data/packicons/" + icon.PackID);
                m_PackIcons.Add(icon);
            }
        }

    }
    /// <summary>
    /// Every button whose pack ID matches a loaded icon gets that icon's texture on both of its
    /// pictures, with UVs reset to the full 0 to 1 range. Other buttons are left untouched. If two
    /// icons share an ID, the later icon wins.
    /// </summary>
    public void UpdateButtonIcons(List<CMap.CLevelButton> _buttons)
    {
        int totalpackids = m_PackIcons.Count;
        int totalbuttons = _buttons.Count;
        for (int packid = 0; packid < totalpackids; ++packid)
        {
            for (int button = 0; button < totalbuttons; ++button)
            {
                if (_buttons[button].m_PackID == m_PackIcons[packid].m_PackID)
                {
                    _buttons[button].m_Picture.MaterialPtr.mainTexture = m_PackIcons[packid].Texture;
                    _buttons[button].m_SmallButtonPicture.MaterialPtr.mainTexture = m_PackIcons[packid].Texture;

                    _buttons[button].m_Picture.SetUV(0, 0, 1.0f, 1.0f);
                    _buttons[button].m_SmallButtonPicture.SetUV(0, 0, 1.0f, 1.0f);
                }
            }
        }    
    }

    #region PACK ICONS CLASS

    /// <summary>
    /// PackID wraps the public m_PackID field, which UpdateButtonIcons reads directly.
    /// </summary>
    public class CPackIcon
    {
        


        public int PackID
        {
            get
            {
                return m_PackID;
            }

            set
            {
                m_PackID = value;
            }
        }


        public Texture2D Texture
        {
            get
            {
                return m_Texture;
            }

            set
            {
                m_Texture = value;
            }
        }

        public int m_PackID;
        Texture2D m_Texture;

    }

    #endregion
}
