/// <summary>
/// Facebook invitations; nothing is held, so Destroy has nothing to free.
/// </summary>
public class CInvitation
{
	public void
		Destroy()
	{
	}
}
