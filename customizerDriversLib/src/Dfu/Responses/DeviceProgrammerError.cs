/*
 * Error codes for DFU programming. One set is per image set, one per device-programmer step, and
 * one per single image. In DeviceProgrammerError, zero is ImageSetInvalid, so a default value of
 * that type reads as that error rather than as no error.
 */
namespace customizerDriversLib.Dfu.Responses
{
    public enum DfuImageSetProgramError
    {
        NoError = 0,
        NoImageFound = 1,
        ProgramError = 2
    }

    public enum DeviceProgrammerError
    {
        ImageSetInvalid = 0,
        NoDevice,
        NoAppInCurrentSpec,
        NoAppInImageSet,
        ReadAppHeaderFail,
        ImageSetIncompatible,
        ErrorEnteringDfuMode,
        MultipleDevices,
    }

    public enum DfuImageProgramError
    {
        NoError = 0,
        InvalidImage,
        ProgNotConnected,
        UnknownFlashLayoutProtection,
        WriteRequiredRead,
        Write,
        VerifyRead,
        Verify
    }
}
