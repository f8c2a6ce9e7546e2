/*
 * Nested property-only classes shape a response, where RootObject holds top-level status fields
 * and a Result with its own error details.
 */
namespace JalroZo
{
    class clsInvoiceResendResponse
    {
        public class Result
        {
            public int errorCode { get; set; }

            public string errorMsg { get; set; }

            public string status { get; set; }
        }

        public class RootObject
        {
            public int status { get; set; }

            public int rows { get; set; }

            public string message { get; set; }

            public Result result { get; set; }

            /// <summary>
            /// This is a string here, while Result.errorCode is an int.
            /// </summary>
            public string errorCode { get; set; }

            public string guid { get; set; }
        }
    }
}
