/*
 * What a request asks of the unit: read segments, write them, or reset it.
 */
namespace RapidCoreDriver.Main.Entry_Point
{
    public enum RequestTypeEnum
    {
        ReadMem,
        WriteMem,
        Reset
    }
}
