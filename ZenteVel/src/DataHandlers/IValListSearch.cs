namespace ZenteVel.DataHandlers
{
    /// <summary>
    /// A Val holding a list that can be searched for the items of another Val of the same type.
    /// </summary>
    public interface IValListSearch
    {
        bool EqualToAny(Val desiredItems);
        bool NotEqualToAny(Val desiredItems);
    }
}
