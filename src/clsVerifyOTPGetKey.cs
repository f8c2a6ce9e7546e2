/*
 * Holds a reply that carries a key, an error code and an error message as strings, plus a nested
 * Result whose only value is attemptsRemaining. Each property just stores what is set, and result
 * stays null until assigned.
 */
namespace JalroZo
{
    class clsVerifyOTPGetKey
    {
        public class Result
        {
            /// <summary>
            /// Reads 0 when never set, so an unset value looks the same as no attempts remaining.
            /// </summary>
            private int _attemptsRemaining;

            public int attemptsRemaining
            {
                get { return _attemptsRemaining; }
                set { _attemptsRemaining = value; }
            }
        }
        public class RootObject
        {
            private string _key;
            private string _errorCode;
            private string _errorMsg;
            private Result _result;

            public string key
            {
                get { return _key; }
                set { _key = value; }
            }
            public string errorCode
            {
                get { return _errorCode; }
                set { _errorCode = value; }
            }
            public string errorMsg
            {
                get { return _errorMsg; }
                set { _errorMsg = value; }
            }
            public Result result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }

}
