/*
 * Holds an atlas image and an index for a component, and can replace the image with the atlas
 * manager's entry at a given filename position, using a full-length, case-insensitive name match.
 */
using UnityEngine;
using fenrolio;

public class AtlasGraphicImage : MonoBehaviour {

	[SerializeField]
	Atlas_Image m_ImageData;
	[SerializeField]
	int m_Index;



	public Atlas_Image ImageData {
		get {
			return m_ImageData;
		} set {
			m_ImageData = value;
		}
	}

	public int Index { 
		get {
			return m_Index;
		} set {
			m_Index = value;
		}
	}
	
	public void UpdateData(int _id)
	{
		// Ids outside the filename list, including negative ones, leave the current image
		// unchanged.
		if( _id >= 0 && _id < CAtlasManager.Instance.Filenames.Count )
		{
			m_ImageData = CAtlasManager.Instance.Image( CAtlasManager.Instance.Filenames[_id],false);
		}
	}
}
