/*
 * Lists the result codes that shader initialization reports as integers.
 */
namespace LANNOLIX.CardShaders
{
    public class ErrorCodes
    {
        public enum ErrorCode
        {
            Success,
            MissingBundle,
            MissingKeyObject
        }
    }
}
