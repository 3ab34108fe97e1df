/*
 * Turns a touch drag into a clamped offset that other code reads through OffsetPosition, with
 * per-axis locking, optional inversion and inertia after release. Update drives the drag state
 * machine: a press moves None or CalcInertia to Started, Dragging then follows the game
 * controller's pointer each frame until the touch ends, and Released hands over to CalcInertia.
 * FixedUpdate carries the offset along the release direction with a decaying factor until that
 * factor falls below a threshold. Both loops clamp the offset to the configured bounds, and the
 * most recently started instance becomes the static Instance.
 */
using UnityEngine;

public class CSwiper : MonoBehaviour {
  public enum _DragState
  {
    None,
    Started,
    Dragging,
    Released,
    CalcInertia,
    Off
  };

  private static CSwiper m_Instance = null;

  public Vector3 m_StartPosition = Vector3.zero;
  /// <summary>
  /// Bounds for the offset; x and z are clamped only when a bound on that axis is non-zero, and y
  /// follows the rules in CheckMovementClamp.
  /// </summary>
  public Vector3 m_MinPosition   = Vector3.zero;
  public Vector3 m_MaxPosition   = Vector3.zero;
  private Vector3 m_CurrentPosition   = Vector2.zero;
  private Vector3 m_PreviousPosition  = Vector3.zero;
  private Vector3 m_OffsetStartPosition  = Vector3.zero;
  private Vector3 m_OffsetPosition  = Vector3.zero;

  private _DragState m_DragState = _DragState.None;
  public bool m_LockX = false;
  public bool m_LockY = false;
  public bool m_LockZ = false;

  /// <summary>
  /// Unit vector from the drag start to the release point, used to continue the motion during
  /// inertia.
  /// </summary>
  private Vector3 m_Direction = Vector3.zero;
  public float m_InertiaDamping=0.0f;
  /// <summary>
  /// Pointer distance covered in the last dragging frame, reused as the per-tick step during
  /// inertia.
  /// </summary>
  private float m_CurrentSpeed=0.0f;
  /// <summary>
  /// Inertia multiplier: set to 1 on release, then lowered by damping times delta time on each
  /// fixed tick.
  /// </summary>
  private float m_SlowDown=0.0f;
  public bool m_AllowMovementDamping = false;

  public bool  m_Invert    = false;
 
  public _DragState DragState { get { return m_DragState; } }
  public Vector3 OffsetStartPosition { get { return m_OffsetStartPosition; } }
  public Vector3 OffsetPosition { get { return m_OffsetPosition; } set { m_OffsetPosition = value; } }
  public float SlowDown { get { return m_SlowDown; }  }

  public static CSwiper Instance { get { return m_Instance; } }

  private float m_TotalMoved;
  public float TotalMoved { get { return m_TotalMoved; } }

	private void Start () 
  {
    m_Instance = this;
	}

  /// <summary>
  /// Pointer travel between the last two samples, in the controller's converted coordinates.
  /// </summary>
  public float DistanceMoved()
  {
    return Vector3.Magnitude(m_CurrentPosition - m_PreviousPosition);
  }

  void FixedUpdate()
  {
    switch (m_DragState)
    {
      case _DragState.CalcInertia:
        {
          m_PreviousPosition  = m_CurrentPosition;
          // Example: with speed 10, damping 2 and a 0.02 s step, the first tick moves 10 units and
          // the factor drops to 0.96, so the next tick moves 9.6; the factor reaches 0 on about
          // the 25th tick. With zero damping the factor never falls and the inertia runs until a
          // new press.
          m_CurrentPosition  += m_Direction * m_CurrentSpeed * m_SlowDown;
          m_SlowDown -= (Time.deltaTime * m_InertiaDamping);
          // When inverted, the offset moves opposite to the pointer, as it does while dragging.
          if (m_Invert == false)
            m_OffsetPosition  += (m_CurrentPosition - m_PreviousPosition);
          else
            m_OffsetPosition += (m_PreviousPosition - m_CurrentPosition);

          // Once the factor falls to 0.025 or below, motion stops and the running travel total is
          // reset.
          if (m_SlowDown <= 0.025f) {
            m_DragState = _DragState.None;
            m_TotalMoved = 0;
          }
        }break;

      default:
        {

        }break;
    }

    CheckMovementClamp();
  }

	/// <summary>
	/// Clears the pointer samples and stops any drag or inertia, but keeps the current offset.
	/// </summary>
	public void Reset()
	{
    m_CurrentPosition  = Vector2.zero;
    m_PreviousPosition = Vector3.zero;

    m_DragState	= _DragState.None;
  }
	
	private void Update () 
  {
    switch(m_DragState)
    {
      case _DragState.Started:
        {
          // Started lasts a single frame; travel is counted from the first Dragging frame.
          m_TotalMoved = 0;
          m_DragState = _DragState.Dragging;
        }break;
        

      case _DragState.Dragging:
        {
          // We need to make sure the person is still holding down
          // as they could have came off the screen.
          m_PreviousPosition = m_CurrentPosition;
          m_CurrentPosition  = CGame_Controller.Instance.ConvertedPos;
          m_TotalMoved      += Mathf.Abs(Vector3.Magnitude(m_CurrentPosition - m_PreviousPosition));

          // A null touch means the finger has lifted; locked axes are zeroed on both the start and
          // end points so they add nothing to the release direction.
          if (CGame_Controller.Instance.Touch == null)
          {
            if (m_LockX == true) {
              m_CurrentPosition.x = 0.0f;
              m_StartPosition.x = 0.0f;
            }

            if (m_LockY == true) {
              m_CurrentPosition.y = 0.0f;
              m_StartPosition.y = 0.0f;
            }

            if (m_LockZ == true) {
              m_CurrentPosition.z = 0.0f;
              m_StartPosition.z = 0.0f;
            }

            m_SlowDown = 1.0f;
            // If the pointer ends where it started, Unity's Normalize returns a zero vector, so
            // inertia adds no movement.
            m_Direction = Vector3.Normalize(m_CurrentPosition - m_StartPosition);
            m_DragState = _DragState.Released;
          }
          else
          {
            m_CurrentSpeed = Vector3.Magnitude(m_CurrentPosition - m_PreviousPosition);
            if (m_Invert == false)
              m_OffsetPosition = m_OffsetStartPosition + (m_CurrentPosition - m_StartPosition);
            else
              m_OffsetPosition = m_OffsetStartPosition + (m_StartPosition - m_CurrentPosition);

            if (m_LockX == true)
              m_OffsetPosition.x = m_OffsetStartPosition.x;

            if (m_LockY == true)
              m_OffsetPosition.y = m_OffsetStartPosition.y;

            if (m_LockZ == true)
              m_OffsetPosition.z = m_OffsetStartPosition.z;

            CheckMovementClamp();
            m_DragState = _DragState.Dragging;
          }
        }break;

      case _DragState.Released:
        {
          m_DragState = _DragState.CalcInertia;
        } break;
    }

    if(CGame_Controller.Instance != null) 
    {
      // A press is taken only when idle or coasting, so a new touch interrupts inertia; it records
      // the pointer and saves the current offset as the base for the new drag.
      if (CGame_Controller.Instance.Touch != null && CGame_Controller.Instance.Touch.m_PrevState == CGame_Controller._STATE.Pressing)
      {
        if (m_DragState == _DragState.None || m_DragState == _DragState.CalcInertia) {
          m_StartPosition = CGame_Controller.Instance.ConvertedPos;
          m_CurrentPosition = m_StartPosition;
          m_DragState = _DragState.Started;
          m_OffsetStartPosition = m_OffsetPosition;

          // Locked axes of the start point are zeroed, which matches how the release direction is
          // computed.
          if (m_LockX == true)
            m_StartPosition.x = 0.0f;

          if (m_LockY == true)
            m_StartPosition.y = 0.0f;

          if (m_LockZ == true)
            m_StartPosition.z = 0.0f;
        }
      }
    }
    CheckMovementClamp();
	}

  private void CheckMovementClamp()
  {
    if (m_MinPosition.x != 0.0f)
      m_OffsetPosition.x = Mathf.Clamp(m_OffsetPosition.x, m_MinPosition.x, m_MaxPosition.x);

    if (m_MinPosition.y != 0.0f)
      m_OffsetPosition.y = Mathf.Clamp(m_OffsetPosition.y, m_MinPosition.y, m_MaxPosition.y);

    if (m_MaxPosition.x != 0.0f)
      m_OffsetPosition.x = Mathf.Clamp(m_OffsetPosition.x, m_MinPosition.x, m_MaxPosition.x);

    // The y upper bound is lowered by how much taller the camera is than the designed height; for
    // example, max 500 with camera 1200 and designed 1000 gives 300. This runs after the min.y
    // clamp and only when Game.Instance exists.
    if (m_MaxPosition.y != 0.0f && Game.Instance!=null) 
    {
      float scaleDiff = Game.Instance.CameraHeight - Game.Instance.m_fDesignedHeight;

      m_OffsetPosition.y = Mathf.Clamp(m_OffsetPosition.y, m_MinPosition.y, m_MaxPosition.y - scaleDiff);
    }

    if (m_MinPosition.z != 0.0f || m_MaxPosition.z != 0.0f)
      m_OffsetPosition.z = Mathf.Clamp(m_OffsetPosition.z, m_MinPosition.z, m_MaxPosition.z);
  }

  public bool isDragging()
  {
    if (m_DragState == _DragState.Dragging)
      return true;

    return false;
  }
}
