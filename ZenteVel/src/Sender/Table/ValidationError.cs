namespace ZenteVel.Sender.Table
{
    /// <summary>
    /// Why a sender table is not valid.
    /// </summary>
    public enum ValidationError
    {
        NoError,
        EmptyTable,
        OnlyOneDatumPair,
        InputNotGreaterThanZero,
        InputNotUnique,
        ResistorNotNumber,
        ResistorTooSmall,
        ResistorTooLarge,
        NotEnoughInputToFitIn,
        OutputTooSmall,
        OutputTooLarge
    }
}
