/*
 * Kind of memory item; Mem is the zero, default value.
 */
namespace ZenteVel.Memory
{
    public enum EMemType
    {
        Mem = 0,
        ScPSideEffect
    }
}
