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
		// GameObject.Find returns null when no active object has this name, so SetActive would
		// then throw.
		Game.Instance.LoadingText = GameObject.Find("LoadingText");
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
