/// <summary>
/// Facebook scores; the game keeps its times on Parse, so Get only logs.
/// </summary>
public class CFacebook_Scores
{
	private bool
		m_IsInitialised = false;

	public bool
		IsInitialised
	{
		get { return m_IsInitialised; }
	}

	public void
		Initialise()
	{
		m_IsInitialised = true;
	}

	public void
		Get()
	{
		Util.Log( this, "Facebook scores: none kept on Facebook" );
	}
}
