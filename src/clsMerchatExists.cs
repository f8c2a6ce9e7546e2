namespace JalroZo
{
    /// <summary>
    /// Shape of the reply to the merchant look-up by email; qualify Result and RootObject through
    /// this class.
    /// </summary>
    class clsMerchatExists
    {
        public class Result
        {
            /// <summary>
            /// 1 when a merchant with that email exists.
            /// </summary>
            private int _isExists;

            public int isExists
            {
                get { return _isExists; }
                set { _isExists = value; }
            }
        }
        public class RootObject
        {
            /// <summary>
            /// -1 marks an error described by message.
            /// </summary>
            private int _status;
            private string _message;
            private Result _result;

            public int status
            {
                get { return _status; }
                set { _status = value; }
            }
            public string message
            {
                get { return _message; }
                set { _message = value; }
            }
            public Result result
            {
                get { return _result; }
                set { _result = value; }
            }
        }
    }

}
