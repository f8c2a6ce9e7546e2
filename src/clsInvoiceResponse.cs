/*
 * Holds the reply to a bulk invoice request as plain property bags. RootObject carries the status,
 * row count, message, error code and guid, and a single Result that groups a batchId with a list
 * of BulkInvoiceResponse entries. Properties only read and write their backing fields, so nothing
 * is checked or converted, and result and the list stay null until assigned.
 */
using System.Collections.Generic;

namespace JalroZo
{
    class clsInvoiceResponse
    {
        /// <summary>
        /// Each entry has its own errorCode and errorMsg, so success must be read entry by entry
        /// and not only from RootObject.status.
        /// </summary>
        public class BulkInvoiceResponse
        {
            private string _specialMsg;
            private string _data;
            private int _errorCode;
            private string _errorMsg;
            /// <summary>
            /// This is an int that reads 0 when unset, so a 0 cannot by itself tell an unset value
            /// from a real one.
            /// </summary>
            private int _sequenceId;
            private string _createdDate;
            private string _expiryDate;

            public string specialMsg
            {
                get { return _specialMsg; }
                set { _specialMsg = value; }
            }
            public string data
            {
                get { return _data; }
                set { _data = value; }
            }
            public int errorCode
            {
                get { return _errorCode; }
                set { _errorCode = value; }
            }
            public string errorMsg
            {
                get { return _errorMsg; }
                set { _errorMsg = value; }
            }
            public int sequenceId
            {
                get { return _sequenceId; }
                set { _sequenceId = value; }
            }
            public string createdDate
            {
                get { return _createdDate; }
                set { _createdDate = value; }
            }
            public string expiryDate
            {
                get { return _expiryDate; }
                set { _expiryDate = value; }
            }
        }
        public class Result
        {
            private List<BulkInvoiceResponse> _bulkInvoiceResponse;
            private string _batchId;

            public List<BulkInvoiceResponse> bulkInvoiceResponse
            {
                get { return _bulkInvoiceResponse; }
                set { _bulkInvoiceResponse = value; }
            }
            public string batchId
            {
                get { return _batchId; }
                set { _batchId = value; }
            }
        }
        public class RootObject
        {
            private int _status;
            private int _rows;
            private string _message;
            /// <summary>
            /// This holds one Result, unlike clsInvoiceDetails.RootObject, which holds a list. The
            /// list of items sits one level down in Result.bulkInvoiceResponse.
            /// </summary>
            private Result _result;
            private string _errorCode;
            private string _guid;

            public int status
            {
                get { return _status; }
                set { _status = value; }
            }
            public int rows
            {
                get { return _rows; }
                set { _rows = value; }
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
            public string errorCode
            {
                get { return _errorCode; }
                set { _errorCode = value; }
            }
            public string guid
            {
                get { return _guid; }
                set { _guid = value; }
            }
        }

    }

}
