/*
 * Holds invoice data as a tree of plain property bags with no logic of their own. A RootObject
 * carries the top-level status, row count, message, error code and guid, plus a list of Result
 * entries. Each Result pairs one InvoiceSearchResponse with an array of SuccessPaymentDetailsDTO
 * entries and the invoice's totals. Every property only reads and writes its private backing
 * field, so nothing is validated, converted or defaulted beyond what the language gives: null for
 * strings, arrays and lists, and zero for ints. Callers own every check, including null checks
 * before walking result or successfulPaymentDetailsDTO.
 */
using System.Collections.Generic;

namespace JalroZo
{
    /// <summary>
    /// Serves only as a container for the nested types. It has no access modifier, so it is
    /// internal, and its public nested classes are reachable only inside this assembly.
    /// </summary>
    class clsInvoiceDetails
    {
        /// <summary>
        /// Describes one invoice. The amount and both dates are kept as strings, so any arithmetic
        /// or date comparison needs the caller to parse them first.
        /// </summary>
        public class InvoiceSearchResponse
        {
            private string _addedOn;
            private string _invoiceNumber;
            private string _invoiceDescription;
            private string _amount;
            private string _status;
            private string _shortenedUrl;
            private string _expiryDate;

            public string addedOn
            {
                get { return _addedOn; }
                set { _addedOn = value; }
            }
            public string invoiceNumber
            {
                get { return _invoiceNumber; }
                set { _invoiceNumber = value; }
            }
            public string invoiceDescription
            {
                get { return _invoiceDescription; }
                set { _invoiceDescription = value; }
            }
            public string amount
            {
                get { return _amount; }
                set { _amount = value; }
            }
            public string status
            {
                get { return _status; }
                set { _status = value; }
            }
            public string shortenedUrl
            {
                get { return _shortenedUrl; }
                set { _shortenedUrl = value; }
            }
            public string expiryDate
            {
                get { return _expiryDate; }
                set { _expiryDate = value; }
            }
        }
        /// <summary>
        /// One entry in Result.successfulPaymentDetailsDTO. All three values are raw strings with
        /// no parsing, so their format is whatever the setter was given.
        /// </summary>
        public class SuccessPaymentDetailsDTO
        {
            private string _succesfullTxnDates;
            private string _consumerEmailList;
            private string _paymentId;

            public string succesfullTxnDates
            {
                get { return _succesfullTxnDates; }
                set { _succesfullTxnDates = value; }
            }
            public string consumerEmailList
            {
                get { return _consumerEmailList; }
                set { _consumerEmailList = value; }
            }
            public string paymentId
            {
                get { return _paymentId; }
                set { _paymentId = value; }
            }
        }
        /// <summary>
        /// Entry for one invoice. invoiceSearchResponse and successfulPaymentDetailsDTO stay null
        /// until assigned, and an array that was set may still be empty, so code reading payments
        /// should handle both cases.
        /// </summary>
        public class Result
        {
            private string _errorMessage;
            /// <summary>
            /// This is an int that reads 0 when never set, unlike RootObject.errorCode, which is
            /// text and must be compared as a string.
            /// </summary>
            private int _errorCode;
            private InvoiceSearchResponse _invoiceSearchResponse;
            private string _amountCollected;
            private string _sharedOn;
            private SuccessPaymentDetailsDTO[] _successfulPaymentDetailsDTO;
            private string _customerName;
            private string _taxAmount;
            private string _shippingCharge;

            public string errorMessage
            {
                get { return _errorMessage; }
                set { _errorMessage = value; }
            }
            public int errorCode
            {
                get { return _errorCode; }
                set { _errorCode = value; }
            }
            public InvoiceSearchResponse invoiceSearchResponse
            {
                get { return _invoiceSearchResponse; }
                set { _invoiceSearchResponse = value; }
            }
            public string amountCollected
            {
                get { return _amountCollected; }
                set { _amountCollected = value; }
            }
            public string sharedOn
            {
                get { return _sharedOn; }
                set { _sharedOn = value; }
            }
            public SuccessPaymentDetailsDTO[] successfulPaymentDetailsDTO
            {
                get { return _successfulPaymentDetailsDTO; }
                set { _successfulPaymentDetailsDTO = value; }
            }
            public string customerName
            {
                get { return _customerName; }
                set { _customerName = value; }
            }
            public string taxAmount
            {
                get { return _taxAmount; }
                set { _taxAmount = value; }
            }
            public string shippingCharge
            {
                get { return _shippingCharge; }
                set { _shippingCharge = value; }
            }
        }
        /// <summary>
        /// Top-level wrapper. rows is a separate int and is not derived from result, so it can
        /// differ from result.Count when the two are set independently.
        /// </summary>
        public class RootObject
        {
            private int _status;
            private int _rows;
            private string _message;
            /// <summary>
            /// Null until assigned. A null list and an empty list are different states, and callers
            /// may meet either.
            /// </summary>
            private List<Result> _result;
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
            public List<Result> result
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
