/// <summary>
/// Helpers for Facebook graph requests.
/// </summary>
public static class CFacebook_Util
{
	public static string
		GetPictureURL( string _facebookid, int _width, int _height )
	{
		return "https://graph.facebook.com/" + _facebookid + "/picture?width=" + _width + "&height=" + _height + "&redirect=false";
	}
}
