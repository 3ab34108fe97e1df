/*
 * Moves a set of UI quads and bitmap fonts together as one group that slides in from, and back out
 * to, the left of the screen. Callers add elements, then call Reset to park them off-screen and
 * start sliding on. FixedUpdate advances one shared horizontal offset and pushes it to every
 * element each tick. Setting State to SlidingOff sends the group back until it reaches Finished.
 * Show, Hide and the destroy methods act on all elements at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class CGroup : CBaseClass
{
  public enum _AnimState		
  { 
    StaticOff,
    SlidingOn,
    StaticOn,
    SlidingOff,
    Finished,
		CountingDownToAppear
	};

  /// <summary>
  /// Slide speed in units per second; crossing the full 1800-unit distance takes about 0.45
  /// seconds.
  /// </summary>
  private const float ANIMSPEED = 4000.0f;
  private const float OFFSCREENPOSITION = -1800.0f;
	private _AnimState m_AnimState;
	private bool				m_Visible;
	private Vector3			m_AnimPosition = new Vector3(OFFSCREENPOSITION,0.0f,0.0f);

  private List<UIQuadObject> m_Quads = new List<UIQuadObject>();
	private List<CLargeBitmapFont>	m_Fonts = new List<CLargeBitmapFont>();
	private int							m_QuadCount=0;
	private int							m_FontCount=0;
  private bool m_SlidingOnAudioPlayed = false;

  public _AnimState State { get { return m_AnimState; } set { m_AnimState = value; } }
	public bool isVisible { get { return m_Visible; } }

  /// <summary>
  /// Every state other than the two static ones counts as animating, including Finished and
  /// CountingDownToAppear.
  /// </summary>
  public bool isAnimating {
    get {
      if (m_AnimState == _AnimState.StaticOff || m_AnimState == CGroup._AnimState.StaticOn)
        return false;

      return true;
    }
  }

	public void Add(UIQuadObject _quad)
	{
		m_Quads.Add(_quad);
	}

	public void Add(CLargeBitmapFont _font)
	{
		m_Fonts.Add(_font);
	}

	public void Remove(UIQuadObject _quad)
	{
		if (_quad == null)
			return ;

		// Only the first matching occurrence is removed, so a quad added twice stays in the list
		// once.
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			if (m_Quads[i] == _quad) {
				m_Quads.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Restarts the slide-on from the far left and applies that position straight away, so elements
	/// don't show at their old offset before the next FixedUpdate.
	/// </summary>
	public void Reset()
	{
		m_AnimPosition.x = OFFSCREENPOSITION;
		m_AnimState	= _AnimState.SlidingOn;
		SetOffScreenPosition();
	}

	public void SetOffScreenPosition()
	{
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			m_Quads[i].Offset = m_AnimPosition;
		}

		m_FontCount = m_Fonts.Count;
		for (int i=0; i<m_FontCount; i++) {
			m_Fonts[i].Offset(m_AnimPosition);
		}
	}

	public override void FixedUpdate()
	{
		base.FixedUpdate();

		if (m_AnimState == _AnimState.SlidingOn)
		{
      // The transition sound plays once per slide-on; the flag is cleared only while sliding off.
      if (m_SlidingOnAudioPlayed == false) {
        CAudioManager.Instance.Add("audio/ingame/Screen_Transition", false, true, 1.0f, CAudioManager._AudioType.SFX, CAudioManager._TimesLoaded.Multiple);
        m_SlidingOnAudioPlayed = true;
      }
			// Example: with a 0.02 s step, x moves from -1800 to -1720; the clamp keeps it within
			// [-1800, 0], so a long frame cannot overshoot.
			m_AnimPosition.x += Time.deltaTime * ANIMSPEED;
			m_AnimPosition.x = Mathf.Clamp(m_AnimPosition.x,OFFSCREENPOSITION,0.0f);

			if (m_AnimPosition.x >= 0.0f)
			{
				m_AnimPosition.x = 0.0f;
				m_AnimState = _AnimState.StaticOn;
			}
		}
		else if (m_AnimState == _AnimState.SlidingOff)
		{
      m_SlidingOnAudioPlayed = false;
			m_AnimPosition.x -= Time.deltaTime * ANIMSPEED;
			m_AnimPosition.x = Mathf.Clamp(m_AnimPosition.x,OFFSCREENPOSITION,0.0f);

			if (m_AnimPosition.x <= OFFSCREENPOSITION)
			{
				m_AnimPosition.x = OFFSCREENPOSITION;
				m_AnimState 		 = _AnimState.Finished;
			}
		}

		// The offset is applied in every state, so quads and fonts follow the group even while it
		// is static.
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			m_Quads[i].Offset = m_AnimPosition;
		}

		m_FontCount = m_Fonts.Count;
		for (int i=0; i<m_FontCount; i++) {
			m_Fonts[i].Offset(m_AnimPosition);
		}
	}

	public void Hide()
	{
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			if (m_Quads[i] != null)
				m_Quads[i].Hide();
		}

		m_FontCount = m_Fonts.Count;
		for (int i=0; i<m_FontCount; i++) {
			m_Fonts[i].Hide();
		}
		m_Visible = false;
	}

	public void Show()
	{
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			// Only quads whose own visible flag is already set are shown, so quads hidden on their
			// own stay hidden.
			if( m_Quads[i].isVisible == true )
				m_Quads[i].Show();
		}
		m_FontCount = m_Fonts.Count;
		for (int i=0; i<m_FontCount; i++) {
			m_Fonts[i].Show();
		}
		m_Visible=true;
	}

	public void DestroyGroupAssets()
	{
		m_QuadCount = m_Quads.Count;
		for (int i=0; i<m_QuadCount; i++) {
			// Frees each quad's batch through the shared batcher and each font through
			// Util.Destroy; the lists keep their entries until Destroy clears them.
			fenrolio.UIQuadBatcher.Instance.Destroy(m_Quads[i].QuadBatch,true);
		}

		CLargeBitmapFont pTempFont=null;
		m_FontCount = m_Fonts.Count;
		for (int i=0; i<m_FontCount; i++) {
			pTempFont = m_Fonts[i];
			Util.Destroy(ref pTempFont);
		}
	}

	public override void Destroy()
	{
		base.Destroy();
		m_Quads.Clear();
		m_Fonts.Clear();
	}
}
