/*
 * Common base for every reply, carrying Message, an optional ErrorCode, DetailMessage and IsError.
 * The two-argument constructor sets IsError from whether an error code was given, so errorCode 0
 * still marks an error. Extension helpers test that flag.
 */
namespace JalsaLix.ApiContracts
{

    public class BaseApiResponse
    {
        public BaseApiResponse()
        {
        }

        public BaseApiResponse(string msg, int? errorCode, string details = null) :
            this()
        {
            Message = msg;
            IsError = errorCode != null;
            ErrorCode = errorCode;
            DetailMessage = details;
        }

        public string Message { get; set; }
        public bool IsError { get; set; }
        public int? ErrorCode { get; set; }

        /// <summary>
        /// set only for IsError responses
        /// </summary>
        public string DetailMessage { get; set; }
    }

    public static class BaseApiResponseHelper
    {
        public static bool IsNotOk(this BaseApiResponse apiResponse)
        {
            // A null response yields false here, so IsOk treats a missing response as success.
            return apiResponse?.IsError == true;
        }

        public static bool IsOk(this BaseApiResponse apiResponse)
        {
            return !apiResponse.IsNotOk();
        }

    }
}
