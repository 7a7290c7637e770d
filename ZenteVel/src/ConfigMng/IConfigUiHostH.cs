namespace ZenteVel.ConfigMng
{
    /// <summary>
    /// The scope hierarchy of hosts, used to tell whether two items share a scope.
    /// </summary>
    public interface IConfigUiHostH
    {
        IConfigUiHostH GetHostH(IConfigUiHost Host);
        bool IsMatch(IConfigUiHostH Other);
        IConfigUiHostH GetParent();
    }
}
