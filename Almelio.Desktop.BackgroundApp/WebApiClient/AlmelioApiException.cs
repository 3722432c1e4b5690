/*
 * Carries an HTTP status code and message from the API client. The base constructor gets no
 * message, so these details appear only through ToString.
 */
using System;
using System.Net;

namespace Almelio.Desktop.BackgroundApp.WebApiClient
{
    public class AlmelioApiException : Exception
    {
        private HttpStatusCode _retCode;
        private string _retMsg;

        public AlmelioApiException(HttpStatusCode code, string msg)
            : base()
        {
            _retCode = code;
            _retMsg = msg;
        }

        public override string ToString()
        {
            return String.Format("Almelio client HTTP exception: code: {0}, msg: {1}",
                _retCode, _retMsg);
        }
    }
}
