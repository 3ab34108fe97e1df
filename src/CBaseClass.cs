/// <summary>
/// Base of every panel and sub-system; Game and Util drive these four calls, and subclasses
/// override them and call the base.
/// </summary>
public class CBaseClass
{
    public virtual void Initialise()
    {
    }

    public virtual void Update()
    {
    }

    public virtual void FixedUpdate()
    {
    }

    public virtual void Destroy()
    {
    }
}

namespace fenrolio
{
    /// <summary>
    /// The same base under the fenrolio name, so a panel derived from it still goes through Util's
    /// CBaseClass calls.
    /// </summary>
    public class CBaseClass : global::CBaseClass
    {
    }
}
