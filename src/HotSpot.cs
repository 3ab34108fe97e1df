/*
 * Stores one hit area, either a rectangle or a circle, with its y flipped against the screen
 * height, and tests points against it; polygon areas never report a hit.
 */
using UnityEngine;

public class HotSpot {
  public enum _TYPE{
    eRect,
    eCircle,
    ePolygon
  }; 

  private Rect	m_Area;
  private Vector3 m_Circle;
  private _TYPE m_Type;

  public Rect Area { get { return m_Area; } }  
  public Vector3 Circle { get { return m_Circle; } }  
  public _TYPE Type { get { return m_Type; } set { m_Type = value; } }

	public void AddArea(Rect _rect,bool _ignorescale)
	{
    Type = _TYPE.eRect;
		float temp = _rect.height;
		// Flips the rectangle vertically; for example, on a 1000-high screen, y 100 with height 50
		// becomes y 850 to 900.
		_rect.yMin = Screen.height - _rect.yMax;
		_rect.yMax = _rect.yMin + temp;
		m_Area 		 = _rect;
	}

  public void AddCircle(float _x,float _y,float _radius)
  {
    Type = _TYPE.eCircle;
		m_Circle.x = _x;
		m_Circle.y = Screen.height - _y;
		// The radius is kept in z.
		m_Circle.z = _radius;
	}

	public bool Check(float _x,float _y,bool _pressed)
	{
    switch (Type)
    {
      case _TYPE.eRect:
        {
          // Edges count as inside, both for the rectangle and on the circle's rim.
          if (_x >= m_Area.x && _x <= m_Area.x+m_Area.width && _y >= m_Area.y && _y <= m_Area.y+m_Area.height)
            return true;
        }break;

      case _TYPE.eCircle:
        {
        Vector2 v1 = new Vector2(Circle.x,Circle.y);
        Vector2 v2 = new Vector2(_x,_y);

        float dist = Vector2.Distance(v1,v2);
        if (dist <= Circle.z)
          return true;
        }break;
      case _TYPE.ePolygon:
        {
			// Not implemented.
        }break;
      default:
      {
      }break;
    }

		return false;
	}
}
