/*
 * One SOAP call's outcome: HTTP status and reason phrase, raw reply text, error strings, and
 * return code.
 */
using System.Collections.Generic;
using System.Net;

namespace LpIRLib
{
    public struct WSReply
    {
        public int returnCode;
        public HttpStatusCode HttpStatusCode;
        public string HttpStatusMessage;
        public string payload;
        public List<string> DeliveryErrors;
    }
}
