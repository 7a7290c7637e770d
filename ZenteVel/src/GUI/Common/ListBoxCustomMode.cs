/*
 * Whether a custom list box lets one item or several items be selected.
 */
namespace ZenteVel.GUI.Common
{
    public enum ListBoxCustomMode
    {
        SingleSelection,
        MultipleSelection
    }
}
