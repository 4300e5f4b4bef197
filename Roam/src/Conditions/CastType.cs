namespace Roam.Conditions
{
    /// <summary>
    /// SQL type a value is cast to before it is compared. The lower-case name is the SQL type.
    /// </summary>
    public enum CastType
    {
        Int,
        Real
    }
}
