/*
 * Exception for failing REST responses that keeps the response body and HTTP status, carrying both
 * through binary serialization.
 */
#region Using Directives

using System;
using System.Net;
using System.Runtime.Serialization;

#endregion

namespace TelroTo.Modules.Core.Proxies.SecurityCenterProxy.RestDataProvider.Exceptions
{
    [Serializable]
    public class ApiException : Exception
    {
        public string ResponseBody { get; set; }

        public HttpStatusCode StatusCode { get; set; }

        public ApiException()
        {
        }

        public ApiException(string message)
            : base(message)
        {
        }

        public ApiException(string message, Exception inner)
            : base(message, inner)
        {
        }

        /// <summary>
        /// Reads the two extra values under the same names that GetObjectData stores them under;
        /// renaming either side breaks round-tripping.
        /// </summary>
        protected ApiException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            ResponseBody = info.GetString("ResponseBody");
            StatusCode = (HttpStatusCode)info.GetValue("StatusCode", typeof(HttpStatusCode));
        }

        /// <summary>
        /// Rejects a null info up front, then adds the body and status before the base exception
        /// data.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            info.AddValue("ResponseBody", ResponseBody);
            info.AddValue("StatusCode", StatusCode);
            base.GetObjectData(info, context);
        }
    }
}
