using UnityEngine;

/// <summary>
/// Title step: every FixedUpdate looks up the loading text object and hides it.
/// </summary>
public class Game_Title
{
	public Game_Title()
	{
		
	}

	public void Initialise()
	{
		
	}
	private void HideLogo()
	{
		// GameObject.Find returns null when no active object has this name, as on every call after
		// the first has hidden it; SetActive is then skipped.
		Game.Instance.LoadingText = GameObject.Find("LoadingText");
		if(Game.Instance.LoadingText != null)
			Game.Instance.LoadingText.SetActive(false);
	}

	public void FixedUpdate()
	{
		HideLogo();
	}

	public void Destroy()
	{
	}
}
