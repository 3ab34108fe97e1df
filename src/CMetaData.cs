/*
 * Holds inspector-editable game settings and player counters on one MonoBehaviour, reached through
 * the static Instance. Most values are public fields wrapped by plain get/set properties, so the
 * inspector value and the property always agree. The setters store any value without range checks,
 * so Lives can be set above MaxLives. The level timer override and the friend level list are
 * nested serializable data edited in the same inspector.
 */
using UnityEngine;
using System.Collections.Generic;

public class CMetaData : MonoBehaviour {
    /// <summary>
    /// Set in Start, so Instance is null for any code that reads it before this component's first
    /// Start has run.
    /// </summary>
    private static CMetaData m_Instance = null;

    public static CMetaData Instance
    {
        get { return m_Instance; }
    }

	// Use this for initialization
	void Start ()
    {
        m_Instance = this;
	}

    public int m_Lives = 0;
    public int m_MaxLives = 0;
    public int m_MaxLevelReached = 0;

    public int Lives
    {
        get { return m_Lives; }
        set { m_Lives = value; }
    }

    public int MaxLives
    {
        get { return m_MaxLives; }
        set { m_MaxLives = value; }
    }

    public int MaxLevelReached
    {
        get { return m_MaxLevelReached; }
        set { m_MaxLevelReached = value; }
    }

    public int m_PreviousOpenedLevel = -1;
    public int PreviousOpenedLevel
    {
        get { return m_PreviousOpenedLevel; }
        set { m_PreviousOpenedLevel = value; }
    }

    public int m_LinesForBronzeStar = 1;
    public int LinesForBronzeStar
    {
        get { return m_LinesForBronzeStar; }
        set { m_LinesForBronzeStar = value; }
    }

    public int m_LinesForSilverStar = 1;
    public int LinesForSilverStar
    {
        get { return m_LinesForSilverStar; }
        set { m_LinesForSilverStar = value; }
    }

    public int m_LinesForGoldStar = 1;
    public int LinesForGoldStar
    {
        get { return m_LinesForGoldStar; }
        set { m_LinesForGoldStar = value; }
    }

    /// <summary>
    /// This field is private and has no SerializeField attribute, so Unity does not serialize it;
    /// it starts as true on every run and changes only through the property.
    /// </summary>
    private bool m_EnableBoosterSelectionClearDown = true;
    public bool EnableBoosterSelectionClearDown
    {
        get { return m_EnableBoosterSelectionClearDown; }
        set { m_EnableBoosterSelectionClearDown = value; }
    }

    public int m_ForceFacebookLoginAtLevel = 9;
    public int ForceFacebookLoginAtLevel
    {
        get { return m_ForceFacebookLoginAtLevel;}
        set { m_ForceFacebookLoginAtLevel = value;}
    }

    public int m_PackIDAtStart = 300;
    public int PackIDAtStart
    {
        get { return m_PackIDAtStart; }
        set { m_PackIDAtStart = value; }
    }

    public int m_WhenToStartCheckingCompletedLevels = 15;
    public int WhenToStartCheckingCompletedLevels
    {
        get { return m_WhenToStartCheckingCompletedLevels; }
        set { m_WhenToStartCheckingCompletedLevels = value; }
    }

    public int m_LevelsCompletedCheckEvery = 10;
    public int LevelsCompletedCheckEvery
    {
        get { return m_LevelsCompletedCheckEvery; }
        set { m_LevelsCompletedCheckEvery = value; }
    }

    /// <summary>
    /// Not serialized, like the booster clear-down flag, so it starts as false on every run.
    /// </summary>
    private bool m_FreeBooster = false;
    public bool FreeBooster
    {
        get { return m_FreeBooster; }
        set { m_FreeBooster = value; }
    }

    public bool m_EnjoyingPanelAllowMultiShow = false;

    public int m_EnjoyingPictureBingoLevel = 10;

    public bool m_ScrollToMax = false;

    public float m_DistanceBeforeSideMap = 75;
    public bool m_AllowSideMap = false;
    public bool m_AllowInvitePanel = false;

    public bool m_InfiniteLives = false;
    public bool InfiniteLives
    {
        get { return m_InfiniteLives; }
        set { m_InfiniteLives = value; }
    }

    public List<CFriendLevelCheck> m_FriendLevels = new List<CFriendLevelCheck>();
    public CLevelTimerOverride m_LevelTimerOverride = new CLevelTimerOverride();
}
