/*
 * Tracks up to ten pointer slots for a Unity scene and advances their press, swipe and release
 * state once per frame. Start fills ten CTouch slots and subscribes the controller's Pressing,
 * PressingWithDirection and Released handlers to a TouchInput source. Each Update clears error
 * flags and lets the created input sources write raw events into the shared slot list through
 * those handlers. It then advances every slot, so Pressing becomes Swiping and Released becomes
 * None, with PrevState holding the frame's event. Finally the first active slot is published as
 * Touch, with its screen position and a world-space conversion, all read through the static
 * Instance, which stays null until Start runs.
 */
using System.Collections;

using UnityEngine;

public class CGame_Controller : MonoBehaviour
{
    /// <summary>
    /// Handlers take the slot by ref so an input source can pass in the ArrayList entry it picked;
    /// the controller's handlers only change fields on the passed object.
    /// </summary>
    public delegate void PressingDelegate (ref CTouch touch, int x, int y, bool allowswipe);
	public delegate void PressingWithDirectionDelegate(ref CTouch touch, Vector2 direction, int x, int y);
    public delegate void ReleasedDelegate (ref CTouch touch, int tapcount);

    /// <summary>
    /// Throughout the controller a slot counts as active when it is Pressing or Swiping; Released
    /// and None count as inactive.
    /// </summary>
    public enum _STATE
    {
        Pressing = 0,
        Released,
        Started,
		Swiping,
		None
    }

    private static CGame_Controller					m_Instance = null;

    /// <summary>
    /// One pointer slot; the controller keeps ten of them, indexed by ID, and mouse input and
    /// finger 0 both write slot 0.
    /// </summary>
    public class CTouch
    {
        public int									m_iID;   
        public float								m_fLife;
        public bool								    m_bError;
        /// <summary>
        /// Seconds held while the touch source reports movement; Pressing and Released reset it to
        /// zero.
        /// </summary>
        public float								m_fHeldFor;
        public int									m_iTapCount;

        /// <summary>
        /// x and y hold the latest screen pixel position; width is used as a size value, set to 80
        /// on each press and grown up to 200 while a finger is held.
        /// </summary>
        public Rect									m_vPosition = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        public Rect									m_vOffsetPosition = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        public Rect                                 m_vSwipePosition = new Rect(0.0f, 0.0f, 0.0f, 0.0f);
        public _STATE							    m_State = _STATE.None;
        /// <summary>
        /// State as it was just before Update's end-of-frame advance, so a one-frame Released or
        /// Pressing event stays visible here after State has moved on.
        /// </summary>
        public _STATE							    m_PrevState = _STATE.None;
        public Vector2                              m_vDirection = new Vector2(0.0f, 0.0f);

        /// <summary>
        /// Resets both states straight to None, so unlike ClearTouch no Released value ever shows
        /// up in PrevState.
        /// </summary>
        public void Clear()
        {
            m_State = _STATE.None;
            m_PrevState = m_State;
        }

        public void Position(ref Vector2 _position)
        {
            _position.x = m_vPosition.x;
            _position.y = m_vPosition.y;
        }
    };

    public static CGame_Controller Instance
    {
        get { return m_Instance; }
    }

    int m_iTouchCount;
    MouseInput m_pMouseInput;
    TouchInput m_pTouchInput;

    CTouch m_Touch;

    public int TouchCount { get { return m_iTouchCount; } }

    private bool m_AllowSwipe = true;
    public bool AllowSwipe { get { return m_AllowSwipe; } set { m_AllowSwipe = value; } }

    private Vector3 m_ConvertedPos = Vector3.zero;
    public Vector3 ConvertedPos { get { return m_ConvertedPos; } }

    /// <summary>
    /// Stored as a Vector2; the property widens it to a Vector3 with z equal to 0.
    /// </summary>
    Vector2	m_ClickedPosition = Vector3.zero;
    public Vector3 ClickedPosition { get { return m_ClickedPosition; } }

    public CTouch Touch
    {
        get { return m_Touch; }
        set { m_Touch = value; }
    }

    /// <summary>
    /// Ten CTouch slots created in Start; input sources index it by finger ID, so list order must
    /// match the IDs.
    /// </summary>
    private ArrayList m_BaseTouch = new ArrayList();

    /// <summary>
    /// A press on a slot that is already Pressing or Swiping turns it into Swiping; otherwise it
    /// starts as Pressing. Each call also resets hold time and sets width to 80, so a held mouse
    /// button reports width 80 every frame.
    /// </summary>
    public void Pressing(ref CTouch touch, int x, int y, bool allowswipe)
    {
        if (touch.m_State == _STATE.Pressing || touch.m_State == _STATE.Swiping)
        {
			touch.m_State = _STATE.Swiping;
        }
        else
        {
            touch.m_State = _STATE.Pressing;
        }

	    touch.m_fHeldFor					    = 0.0f;
	    touch.m_vPosition.width				    = 80.0f;
        touch.m_vPosition.x					    = x;
        touch.m_vPosition.y					    = y;
    }

	/// <summary>
	/// Called each frame a finger moves or stays put. Width grows at 225 per second and is clamped
	/// at 200; from 80 it reaches the cap after about 0.53 s (120 / 225). The touch source
	/// overwrites the Pressing set here with Swiping.
	/// </summary>
	public void PressingWithDirection(ref CTouch touch, Vector2 direction, int x, int y)
    {
        touch.m_State						    = _STATE.Pressing;
        touch.m_vPosition.width				    += Time.deltaTime * 225.0f;
        touch.m_fHeldFor					    += Time.deltaTime;
		touch.m_vDirection					    = direction;
        touch.m_vPosition.x					    = x;
        touch.m_vPosition.y					    = y;

        if(touch.m_vPosition.width >= 200.0f)
        {
            touch.m_vPosition.width				= 200.0f;
        }
    }

    /// <summary>
    /// Released lasts only for the rest of this Update; the end-of-frame loop turns it into None
    /// and leaves Released in PrevState.
    /// </summary>
    public void Released(ref CTouch touch, int tapcount)
    {
        touch.m_State						    = _STATE.Released;
        touch.m_fHeldFor					    = 0.0f;
        touch.m_iTapCount					    = tapcount;
    }

    /// <summary>
    /// The slots must exist before the input source is created, because its first CheckForInput
    /// indexes into them.
    /// </summary>
    void Start()
    {
        m_Instance                              = this;

        // Ten slots to match the fingerId < 10 filter in TouchInput.CheckForInput; each slot's ID
        // equals its list index.
        for(int index = 0; index < 10; index++)
        {
            CTouch tempTouch                    = new CTouch();

            tempTouch.m_iID						= index;
            tempTouch.m_vPosition.Set(0.0f, 0.0f, 80.0f, 80.0f);
            tempTouch.m_vOffsetPosition.Set(0.0f, 0.0f, 80.0f, 80.0f);

            m_BaseTouch.Add(tempTouch);
        }

        TouchInput();

        return;
    }

    /// <summary>
    /// Creates the touch source and subscribes the controller's three handlers, which apply the
    /// source's events to the slots.
    /// </summary>
    void TouchInput()
    {
        m_pTouchInput							= new TouchInput();

        if (m_pTouchInput != null)
        {
            m_pTouchInput.pressDelegate			+= Pressing;
			m_pTouchInput.pressWithDirectionDelegate += PressingWithDirection;
            m_pTouchInput.releasedDelegate		+= Released;
        }

        return;
    }

	/// <summary>
	/// Same wiring as TouchInput, but for the mouse source, which reports everything through slot
	/// 0.
	/// </summary>
	void MouseInput()
	{
		m_pMouseInput							= new MouseInput();

		if (m_pMouseInput != null)
		{
			m_pMouseInput.pressDelegate			+= Pressing;
			m_pMouseInput.pressWithDirectionDelegate += PressingWithDirection;
			m_pMouseInput.releasedDelegate		+= Released;
		}

        return;
	}

    void Update()
    {      
        // Receives the slot an input source was working on; a source sets it back to null on
        // success and leaves it on the flagged slot on failure.
        CTouch tempTouch						= null;

        // Error flags are cleared before polling, so m_bError reflects only failures from this
        // frame's CheckForInput calls.
        for (int index = 0; index < m_BaseTouch.Count; index++)
        {
            if (m_BaseTouch != null && m_BaseTouch[index] != null)
            {
		         (m_BaseTouch[index] as CTouch).m_bError = false;
            }
        }

        // Each source is polled only if it was created, mouse before touch, so when both write
        // slot 0 in one frame the touch source's changes land last.
        if (m_pMouseInput != null)
        {
            m_pMouseInput.CheckForInput(ref tempTouch, ref m_BaseTouch, AllowSwipe);
        }

        if (m_pTouchInput != null)
        {
            m_pTouchInput.CheckForInput(ref tempTouch, ref m_BaseTouch, AllowSwipe);
        }

        // Counted after both sources have run and before the advance below.
        m_iTouchCount						= HowManyTouches();

        foreach (CTouch touch in m_BaseTouch)
        {
            // PrevState records this frame's input result before State advances; a slot released
            // this frame ends with PrevState Released and State None.
            touch.m_PrevState				= touch.m_State;

            if (touch.m_State == _STATE.Pressing || touch.m_State == _STATE.Swiping)
            {
                if (m_iTouchCount == 0)
                {
                    touch.m_State				= _STATE.None;
                    continue;
                }
            }

            // Released is cleared and Pressing is promoted to Swiping, so code running outside
            // Update sees Pressing only in PrevState, on the first frame of a press.
            if (touch.m_State == _STATE.Released)
            {
                touch.m_State				= _STATE.None;                    
            }
            else if (touch.m_State == _STATE.Pressing)
            {
                touch.m_State				= _STATE.Swiping;
            }
        }

        // Picks the lowest-indexed active slot; when no slot is active Touch becomes null, and
        // ClickedPosition and ConvertedPos keep their last values.
        m_Touch									= GetFirstTouch();
        if(m_Touch != null)
        {
            // Instance.Touch is the slot just stored in m_Touch; its x and y go into
            // m_ClickedPosition and then through the game's 2D camera component into world space.
            Instance.Touch.Position(ref m_ClickedPosition);
            m_ConvertedPos = Game.Instance.Camera2DComponent.ScreenToWorldPoint(m_ClickedPosition);
        }

        return;
    }

    /// <summary>
    /// _id is a slot index from 0 to 9; ArrayList throws ArgumentOutOfRangeException for any other
    /// value.
    /// </summary>
    public void GetPosition(int _id, ref Vector2 _position)
    {
        _position.x								= (m_BaseTouch[_id] as CTouch).m_vPosition.x;
        _position.y								= (m_BaseTouch[_id] as CTouch).m_vPosition.y;
    }

     public CTouch TouchData(int _id)
    {
        return m_BaseTouch[_id] as CTouch;
    }

    // Clears the touch data
    public void ClearTouch(CTouch touch)
    {
        // Sets Released rather than None, so the next Update turns it into None with PrevState
        // Released and the cleared slot looks like a normal release.
        touch.m_State = _STATE.Released;
    }
    // Clears the touch data
    public void ClearTouch()
    {
        // Marks every slot Released, so on the next Update all of them report a release through
        // PrevState.
        foreach (CTouch touch in m_BaseTouch)
        {
            touch.m_State = _STATE.Released;
        }
    }

    // Returns first touch reporting as an active touch
    public CTouch GetFirstTouch()
    {
        // Scans in index order, so slot 0, shared by the mouse and finger 0, wins when several
        // slots are active.
        foreach (CTouch touch in m_BaseTouch)
        {
            if (touch.m_State == _STATE.Pressing || touch.m_State == _STATE.Swiping)
            {
                return touch;
            }
        }
        return null;
    }

    /// <summary>
    /// Counts Pressing and Swiping slots, giving a value from 0 to 10.
    /// </summary>
    public int HowManyTouches()
    {
        int _touchcount = 0;
        foreach (CTouch touch in m_BaseTouch)
        {
            if (touch.m_State == _STATE.Pressing || touch.m_State == _STATE.Swiping)
            {
                _touchcount += 1;
            }
        }
        return _touchcount;
    }

    /// <summary>
    /// Same test as HowManyTouches, but it stops at the first active slot.
    /// </summary>
    public bool HaveWeAnyTouches()
    {
        foreach (CTouch touch in m_BaseTouch)
        {
            if (touch.m_State == _STATE.Pressing || touch.m_State == _STATE.Swiping)
            {
                return true;
            }
        }
        return false;
    }
}

/// <summary>
/// Turns the left mouse button into events on slot 0: each frame the button is down raises a press,
/// and the frame it goes up raises a release with a tap count of 0. No direction events are raised.
/// </summary>
public class MouseInput															// Base class to handle mouse input
{
    public event CGame_Controller.PressingDelegate pressDelegate;
    public event CGame_Controller.PressingWithDirectionDelegate pressWithDirectionDelegate;
    public event CGame_Controller.ReleasedDelegate releasedDelegate;

    /// <summary>
    /// If raising an event throws, slot 0 is flagged through m_bError and touchcheck is left
    /// pointing at it instead of being reset to null.
    /// </summary>
    public void CheckForInput(ref CGame_Controller.CTouch touchcheck, ref ArrayList touches, bool allowswipe)
    {
        try
        {
            touchcheck							= touches[0] as CGame_Controller.CTouch;

            if (Input.GetMouseButton(0))
            {
                pressDelegate(ref touchcheck, (int)Input.mousePosition.x, (int)Input.mousePosition.y, allowswipe);
            }

            if (Input.GetMouseButtonUp(0))
            {
                touchcheck						= touches[0] as CGame_Controller.CTouch;
                releasedDelegate(ref touchcheck, 0);
            }
        }
        catch
        {
            if (touchcheck != null)
            {
                touchcheck.m_bError				= true;
            }

            return;
        }

        touchcheck								= null;

        return;
    }

    /// <summary>
    /// MouseInput does not derive from MonoBehaviour, so Unity does not call this Update.
    /// </summary>
    void Update()
    {
        return;
    }
}

/// <summary>
/// Maps Unity touches to slots by fingerId; fingers with an ID of 10 or more are ignored.
/// </summary>
public class TouchInput                                                         // Base class to handle touch input
{
    public event CGame_Controller.PressingDelegate pressDelegate;
	public event CGame_Controller.PressingWithDirectionDelegate pressWithDirectionDelegate;

    public event CGame_Controller.ReleasedDelegate releasedDelegate;

    public void CheckForInput(ref CGame_Controller.CTouch touchcheck, ref ArrayList touches, bool allowswipe)
    {
        try
        {
            int iTouchID = -1;
            // One touch can pass several of the checks below in the same frame, in the order
            // begin, move, end.
            foreach (Touch touch in Input.touches)
            {
                iTouchID = touch.fingerId;
                if (iTouchID < 10)
                {
                    touchcheck = touches[iTouchID] as CGame_Controller.CTouch;

                    if (touch.phase == TouchPhase.Began)
                    {
                        // A Began phase starts a press only on an idle slot, so a slot that is
                        // already Pressing or Swiping is not restarted.
                        if (touchcheck.m_State == CGame_Controller._STATE.None || touchcheck.m_State == CGame_Controller._STATE.Released)
                        {
                            pressDelegate(ref touchcheck, (int)touch.position.x, (int)touch.position.y, allowswipe);
                        }
                    }

                    // With swiping disallowed, a moving finger sends nothing, and the slot stays
                    // as Update left it until the finger ends.
                    if (allowswipe)
                    {
                        if (touch.phase == TouchPhase.Moved || touch.phase == TouchPhase.Stationary)
                        {
                            if (touchcheck.m_State == CGame_Controller._STATE.Pressing || touchcheck.m_State == CGame_Controller._STATE.Swiping)
                            {
                                pressWithDirectionDelegate(ref touchcheck, touch.deltaPosition, (int)touch.position.x, (int)touch.position.y);
                                // Replaces the Pressing set by PressingWithDirection, so a moving
                                // active finger is Swiping after this call.
                                touchcheck.m_State = CGame_Controller._STATE.Swiping;
                            }
                        }
                    }

                    // Canceled is treated like Ended; only an active slot is released, and it gets
                    // Unity's tap count.
                    if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                    {
                        if (touchcheck.m_State == CGame_Controller._STATE.Pressing || touchcheck.m_State == CGame_Controller._STATE.Swiping)
                        {
                            releasedDelegate(ref touchcheck, touch.tapCount);
                        }
                    }
                }
            }
        }
        catch
        {
            // The slot being processed is flagged, and any touches not yet handled this frame are
            // skipped.
            touchcheck.m_bError = true;

            return;
        }

        touchcheck = null;

        return;
    }
}
