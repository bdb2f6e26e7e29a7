/*
 * Maps error code strings to a process return code and a recommendation, using a static table that
 * Main consults for compiler errors.
 */
namespace BelveFen;

public class ExitCodesHandler
{
    [Serializable]
    public class ErrorInfo
    {
        public int ReturnErrorCode;
        public string ErrorCode;
        public string Recommendation;
    }

    #region Public Static Properties

    public static List<ErrorInfo> ErrorsInfo = new()
    {
        new ErrorInfo{ReturnErrorCode = -101, ErrorCode = ">ValidationManager.ValidationException: The blocked FormatJson API", Recommendation = "Remove the blocked FormatJson API"},
    };

    #endregion

    #region Public Static Methods

    /// <summary>
    /// Exact, case-sensitive match. Returns null when no entry matches, so callers must check for
    /// null.
    /// </summary>
    public static ErrorInfo GetErrorInfo(string errorCode)
    {
        return ErrorsInfo.FirstOrDefault(e => e.ErrorCode == errorCode);
    }

    #endregion
}
