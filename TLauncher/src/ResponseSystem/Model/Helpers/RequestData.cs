/*
 * Two call results: RequestData pairs an HTTP status with a parsed XML document, and
 * RequestByteData pairs a status with raw bytes.
 */
using System.Net;
using System.Xml.Linq;

namespace ResponseSystem.Model.Helpers
{
    public class RequestData
    {
        private HttpStatusCode _returnStatus;
        public HttpStatusCode ReturnStatus
        {
            get { return _returnStatus; }
            set { _returnStatus = value; }
        }

        /// <summary>
        /// Nothing here guarantees a body. It stays null unless assigned.
        /// </summary>
        private XDocument _returnBody;
        public XDocument ReturnBody
        {
            get { return _returnBody; }
            set { _returnBody = value; }
        }
    }

    public class RequestByteData
    {
        private HttpStatusCode _returnStatus;
        public HttpStatusCode ReturnStatus
        {
            get { return _returnStatus; }
            set { _returnStatus = value; }
        }

        /// <summary>
        /// Raw response bytes, for callers that need non-XML content.
        /// </summary>
        private byte[] _returnData;
        public byte[] Data
        {
            get { return _returnData; }
            set { _returnData = value; }
        }
    }
}
