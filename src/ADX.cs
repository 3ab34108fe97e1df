/*
 * Reports an app open to AdX tracking when the component wakes.
 */
using UnityEngine;

public class ADX : MonoBehaviour {

	void Start()
	{

	}

	void Awake()
	{
		AdXTracking.reportAppOpen( "", "YOUR_ADX_APP_ID", "" ); 
	} 
	
	void Update()
	{

	}

	
}
