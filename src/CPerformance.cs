using System.Xml.Serialization;
using UnityEngine;
using Parse;

/// <summary>
/// ScoreBoard Entry Class
/// Used by friend networks and popup ScoreBoard
/// </summary>
public class CPerformance
{
	#region PRIVATE_VARIABLES
	private string m_FirstName = string.Empty;
	private string m_LastName = string.Empty;
	private string m_Name = string.Empty;
	private string m_FaceBookID = string.Empty;
	public int m_AttemptNumber;
	public int m_Lines;
	public int m_Matches;
	private int m_PackID;
	public int m_Points;
	public double m_Time;
	public int m_PackLevel;
	public bool m_Delete;
	public string m_DateCreated = string.Empty;	
	public string m_PackTitle = string.Empty;
	#endregion

	#region PUBLIC_INTERFACE
	public CPerformance()
	{
	}

	/// <summary>
	/// ScoreBoard Facebook Accessor
	/// </summary>
	public string FaceBookID
	{
		get { return m_FaceBookID; }
		set
		{
			m_FaceBookID = value;			
		}
	}

	/// <summary>
	/// ScoreBoard Name Accessor
	/// </summary>
	public string Name
	{
		get { return m_Name; }
		set
		{
			m_Name = value;
		}
	}

	/// <summary>
	/// ScoreBoard First Name Accossor
	/// </summary>
	public string FirstName
	{
		get { return m_FirstName; }
		set
		{
			m_FirstName = value;
		}
	}

	/// <summary>
	/// ScoreBoard Last Name Accessor
	/// </summary>
	public string LastName
	{
		get { return m_LastName; }
		set
		{
			m_LastName = value;
		}
	}

	/// <summary>
	/// ScoreBoard AttemptNumber Accessor
	/// </summary>
	public int AttemptNumber
	{
		get { return m_AttemptNumber; }
		set
		{
			m_AttemptNumber = value;
		}
	}

	/// <summary>
	/// ScoreBoard Lines Accessor
	/// </summary>
	public int Lines
	{
		get { return m_Lines; }
		set
		{
			m_Lines = value;
		}
	}

	/// <summary>
	/// ScoreBoard Matches Accessors
	/// </summary>
	public int Matches
	{
		get { return m_Matches; }
		set
		{
			m_Matches = value;
		}
	}

	/// <summary>
	/// ScoreBoard PackID Accessor
	/// </summary>
	public int PackID
	{
		get { return m_PackID; }
		set
		{
			m_PackID = value;
		}
	}

	/// <summary>
	/// ScoreBoard Point Accessor
	/// </summary>
	public int Points
	{
		get { return m_Points; }
		set
		{
			m_Points = value;
		}
	}

	/// <summary>
	/// ScoreBoard Time Accessor
	/// </summary>
	public double Time
	{
		get { return m_Time; }
		set
		{
			m_Time = value;
		}
	}
	/// <summary>
	/// DateCreated is kept as text, not as a parsed date.
	/// </summary>
	public string DateCreated
	{
		get { return m_DateCreated; }
		set
		{
			m_DateCreated = value;
		}
	}
	public int PackLevel
	{
		get { return m_PackLevel; }
		set
		{
			m_PackLevel = value;
		}
	}
	public string PackTitle
	{
		get { return m_PackTitle; }
		set
		{
			m_PackTitle = value;
		}
	}
	#endregion
}
