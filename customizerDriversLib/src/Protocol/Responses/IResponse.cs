using customizerDriversLib.Protocol.Responses.Errors;

namespace customizerDriversLib.Protocol.Responses
{
    /// <summary>
    /// A reply or outcome handed back for a command; errors come back as responses, never thrown.
    /// </summary>
    public interface IResponse
    {
        ResponseType RType { get; }

        int? CmdId { get; }

        ResponseError Error { get; }

        /// <summary>
        /// The response as JSON text, read by the user interface.
        /// </summary>
        string Result { get; }
    }
}
