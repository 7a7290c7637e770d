/*
 * Takes data frames through Add and gives its view as text.
 */
namespace ZenteVel.DataMon
{
    public interface IDataMonSource
    {
        bool Add(DataFrame Frame);

        string GetViewAsString();
    }
}
