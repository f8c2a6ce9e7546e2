namespace JalroZo
{
    /// <summary>
    /// Shape of the reply to a one-time-code request; qualify RootObject through this class.
    /// </summary>
    class clsSendOtp
    {
        public class RootObject
        {
            /// <summary>
            /// -1 marks an error described by message; any negative status means no code was sent.
            /// </summary>
            private int _status;
            private string _message;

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
        }
    }

}
