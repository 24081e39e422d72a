/*
 * Singleton that signs and sends HTTP calls to the service's API and holds the relative path
 * templates used to build requests. Each Make* method joins a base address with a relative path.
 * It then computes an HMAC-SHA256 signature over the method name, the path without its query
 * string and the facilitator token. Finally it passes these, together with this instance, to
 * CallExtension.MakeCall. The instance also exposes ProxyAuthenticationRequired and
 * ProxyEventHasHandler for raising and testing its proxy-authentication event.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Xml.Linq;
using System.Security.Cryptography;
using System.Collections.Specialized;
using ResponseSystem.Model.Data;
using log4net;

namespace ResponseSystem.Model.Helpers
{
    public class APIHelper
    {
        /// <summary>
        /// HTTP_VERB's for RequestMethods.
        /// </summary>    
        public enum RequestMethod
        {
            /// <summary>
            /// The member names, not these numbers, go into the signature, because GetSignature
            /// uses method.ToString().
            /// </summary>
            GET = 0,
            POST = 1,
            PUT = 2,
            DELETE = 3,
        }

        // Note: This string should be synced on the app and in the API.
        private const string BASE_TAGLESS_API_URL = "/v1/";

        //CLIENT URL_CONSTS.
        public const string CLIENT_URL = "q.example/";

        // BASE URLS
        public const string BASE_UPDATE_URL = "https://updates.example";
        public const string FACILITATOR_CLIENT_URL = "https://qf.example";

        //API URL_CONSTS.
        public const string ACTIVITIES_LAUNCH = "institutions/{0}/activities/launch.xml";
        public const string ACTIVITIES_SPECIFIC_ID_LAUNCH = "activities/{0}/launch.xml";
        public const string ACTIVITIES_ASK = "activities/{0}/questions/ask/{1}.xml";
        public const string ACTIVITIES_INFO = "activities/{0}.xml";
        public const string ACTIVITIES_GET_ALL_PARTICIPANTS = "activities/{0}/participatables.xml";
        public const string ACTIVITIES_EXPORT_RESULTS = "activities/{0}/report.xml";        
        public const string ACTIVITIES_FINISH = "activities/finish.xml";
        public const string ACTIVITIES_FACILITATORS_PAGEINATE_PREPARED_ACTIVITES = "facilitators/{0}/institutions/{1}/activities/prepared/paginate.xml";
        public const string ACTIVITIES_CURRENT_BATCH = "activities/{0}/current.xml";
        public const string ACTIVITIES_ALL_BATCHES_AND_QUESTIONS_INFO = "activities/{0}/questions.xml";
        public const string ACTIVITIES_CANCEL_CURRENT_BATCH_TIMER = "activities/cancel_current_batch_timer.xml";
        public const string ACTIVITIES_UPDATE = "activities/{0}/changes.xml";

        public const string QUESTION_RESULTS = "questions/{0}/results.xml";
        /// <summary>
        /// The paginated templates keep their ?after= query in the request URL, but GetSignature
        /// strips it before signing.
        /// </summary>
        public const string QUESTION_RESULTS_FROM = "questions/{0}/results/paginate.xml?after={1}";
        public const string QUESTION_UPDATE_SCORE = "activities/{0}/questions/{1}/update_score.xml";

        // New Batch Result
        public const string BATCH_RESULTS = "batches/{0}/results.xml";
        public const string BATCH_RESULTS_FROM = "batches/{0}/results/paginate.xml?after={1}";

        // Reask
        public const string REASK_BATCH = "batches/{0}/reask.xml";

        public const string FACILITATOR_FREEUSER_REMAIN_QUESTION = "free_user/can_ask/{0}.xml";
        public const string FACILITATOR_LOGIN = "facilitators/login.xml";
        public const string FACILITATOR_REQUEST_NEW_TOKEN = "facilitators/request_new_token.xml";
        public const string FACILITATOR_INFO = "facilitators/{0}.xml";
        public const string FACILITATOR_LOGIN_WEB = "facilitators/login_web.xml";

        public const string PARTICIPANT_GET_RESPONSE_STATUS = "participatable/{0}/status.xml";
        public const string PARTICIPANTS_GET_RESPONSE_STATUS = "participatable/status.xml";

        public const string FACILITATOR_GROUPS = "facilitators/{0}/institutions/{1}/groups.xml";

        // Misc
        public const string SCREENSHOT_UPLOAD = "screenshots.xml";

        public const string FACILITATOR_PREFERENCES = "facilitators/{0}/facilitator_preferences/launcher.xml";
        public const string SET_FACILITATOR_PREFERENCES = "facilitators/{0}/facilitator_preferences.xml";

        public event System.EventHandler ProxyAuthenticationRequiredEvent;

        public const string UPDATE_CHECK = "applications/1/update_check/{0}.xml"; // Windows
        public const string UPDATE_DOWNLOAD_LATEST = "applications/1/download"; // Windows

        public const string QUESTION_IMAGE = "questions/{0}/question_image_file";

        //APIKeys.
        public readonly string API_URL = "https://staging.example/";
        private readonly string APP_SECRET = "<APP_SECRET>";

        //make it singleton and threadsafe
        private static readonly Lazy<APIHelper> _instance = new Lazy<APIHelper>(() => new APIHelper());

        //then make the constructor private
        private APIHelper() { }

        /// <summary>
        /// Lazy&lt;T&gt; in its default mode builds the single instance on first access, and only
        /// once even when several threads access it at the same time.
        /// </summary>
        public static APIHelper Instance
        {
            get { return _instance.Value; }
        }

        /// <summary>
        /// Makes the API call based on the provided parameters.
        /// </summary> 
        public RequestData MakeCall(RequestMethod method, string path, XElement parameters, string facilitatorToken)
        {
            // All four members share one branch. The default case returns null and is reachable
            // only for a value cast outside the enum.
            switch (method)
            {
                case RequestMethod.GET:
                case RequestMethod.POST:
                case RequestMethod.PUT:
                case RequestMethod.DELETE:
                    // Only the relative path is signed, never the base address. For example, a GET
                    // on "activities/7.xml" signs "GET\nactivities/7.xml\n" followed by the token.
                    return CallExtension.MakeCall(method, API_URL + path, parameters, GetSignature(method, path, facilitatorToken), facilitatorToken, Instance);
                default:
                    return null;
            }
        }  

        public RequestByteData MakeAPIGETCallWithData(string path, string facilitatorToken)
        {
            // Byte-returning variant, always signed as GET.
            return CallExtension.MakeCall(API_URL + path, GetSignature(RequestMethod.GET, path, facilitatorToken), facilitatorToken, Instance);
        }

        public RequestData MakeBaseUpdateCall(RequestMethod method, string path, XElement parameters, string facilitatorToken)
        {
            switch (method)
            {
                case RequestMethod.GET:
                case RequestMethod.POST:
                case RequestMethod.PUT:
                case RequestMethod.DELETE:
                    // The update host is joined with an added slash, while API_URL already ends in
                    // one and is joined directly.
                    return CallExtension.MakeCall(method, BASE_UPDATE_URL + "/" + path, parameters, GetSignature(method, path, facilitatorToken), facilitatorToken, Instance);
                default:
                    return null;
            }
        }      

        public RequestData MakeMultiPartCallPOST(string path, string facilitatorToken, NameValueCollection parameters, byte[] fileToSend, string fileParameterName, string fileName, string applicationType)
        {
            // A multipart upload is always signed as POST, with the form fields and file bytes
            // passed through unchanged.
            return CallExtension.MakeCall(API_URL + path, parameters, GetSignature(RequestMethod.POST, path, facilitatorToken), facilitatorToken, Instance, fileToSend, fileParameterName, fileName, applicationType);
        }

        /// <summary>
        /// Retrieves the signature of given input using the Sha algorithm.
        /// </summary> 
        private string GetSignature(RequestMethod method, string urlPath, string facilitatorToken)
        {
            // Everything from the first '?' on is dropped. For example,
            // "questions/5/results/paginate.xml?after=20" is signed as
            // "questions/5/results/paginate.xml". A null token adds nothing, because string.Concat
            // treats null as empty.
            string strHMAC = string.Concat(method.ToString(),
                                           "\n",
                                           urlPath.Contains("?") ? urlPath.Substring(0, urlPath.IndexOf('?')) : urlPath, // Remove any parameters in GET
                                           "\n",
                                           facilitatorToken);

            // The app key constant, UTF-8 encoded, is the HMAC key for every signature, so
            // changing it changes every signature.
            HMACSHA256 sha = new HMACSHA256(System.Text.Encoding.UTF8.GetBytes(APP_SECRET));

            byte[] computedHash = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(strHMAC));

            // The 32-byte SHA-256 digest becomes a 44-character Base64 string.
            return Convert.ToBase64String(computedHash);
        }
        public bool ProxyEventHasHandler { get { return (ProxyAuthenticationRequiredEvent != null); } }

        /// <summary>
        /// Handlers receive this instance as the sender and null as EventArgs. With no subscriber,
        /// the call does nothing.
        /// </summary>
        public void ProxyAuthenticationRequired()
        {
            if (ProxyAuthenticationRequiredEvent != null)
                ProxyAuthenticationRequiredEvent(this,null);
        }

        /// <summary>
        /// Only 503, 502, 504 and 408 count as connection errors. Any other status, including 500
        /// and 404, returns false.
        /// </summary>
        public static bool checkIfConnectionError(HttpStatusCode code)
        {
            HttpStatusCode[] errorCodes =
            {
                HttpStatusCode.ServiceUnavailable,
                HttpStatusCode.BadGateway,
                HttpStatusCode.GatewayTimeout,
                HttpStatusCode.RequestTimeout,
            };

            return Array.Exists(errorCodes, c => c == code);
        }
    }
}
