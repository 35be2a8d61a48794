/*
 * Sends JSON POST requests to the backend in one of two ways, each attaching the static account
 * credentials as headers. Query uses Unity's WWW and returns it at once, so callers yield on or
 * poll it. QueryBlocking uses HttpWebRequest, waits for the reply and wraps the outcome in a
 * Result. In that Result, Succeed tells whether Value holds the response body or the error text.
 */
using Syranex.LearningAPI.Util;
using UnityEngine;
using System.Collections;
using System.Text;
using System.Collections.Generic;
using System.Net;
using System.IO;



namespace Syranex.LearningAPI.Network
{
    /// <summary>
    /// Authorization and Account headers are filled from SyranexAccount and SyranexPassword, so
    /// both statics must be set before either query is sent.
    /// </summary>
    class Backend
    {
        public static string SyranexAccount;
        public static string SyranexPassword;



        public Backend() { }


        /// <summary>
        /// Encodes requestBody as JSON and logs it at INFO before sending. The WWW begins the
        /// request when it is constructed, and giving it a byte body makes it a POST. The
        /// ICollection constraint limits bodies to collections such as lists or dictionaries.
        /// </summary>
        internal static WWW Query<T>(string url, T requestBody) where T : ICollection
        {
            var encoding = new UTF8Encoding();
            var headers = new Dictionary<string, string>();

            string json = Json.JsonEncode(requestBody);
            Log.write(json, Log.LOG_TYPE.INFO);

            headers.Add("Content-Type", "application/json");
            headers.Add("Authorization", SyranexPassword);
            headers.Add("Account", SyranexAccount);

            return new WWW(url, encoding.GetBytes(json), headers);

        }

        /// <summary>
        /// Blocks the calling thread until the server answers or the request fails. Unlike Query,
        /// it accepts any object as the body. Every path returns a Result, so callers check Succeed
        /// rather than catching exceptions.
        /// </summary>
        internal static Result QueryBlocking(string url, object requestBody)
        {
            Result result = new Result() { };

            var request = (HttpWebRequest)WebRequest.Create(url);

            request.Method = "POST";
            request.ContentType = "application/json";
            request.Headers.Add("Authorization", SyranexPassword);
            request.Headers.Add("Account", SyranexAccount);

            var json = Json.JsonEncode(requestBody);
            // The body is encoded as ASCII here, while Query uses UTF-8. ContentLength has to be
            // set from these bytes before the request stream is opened.
            var postData = System.Text.Encoding.ASCII.GetBytes(json);
            request.ContentLength = postData.Length;

            try
            {
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(postData, 0, postData.Length);


                }

                // An error HTTP status makes GetResponse throw a WebException, which sends control
                // to the catch block below.
                var response = request.GetResponse();


                using (var responseStream = response.GetResponseStream())
                {
                    var streamReader = new StreamReader(responseStream, Encoding.UTF8);
                    var responseBody = streamReader.ReadToEnd();
                    result.Succeed = true;
                    result.Value = responseBody;
                }

            }
            catch (WebException webEx)
            {
                string responseBody;
                // Error statuses carry a response whose body is returned. Failures with no
                // response at all fall back to the exception message.
                if (webEx.Response != null)
                {
                    using (webEx.Response)
                    using (var streamReader = new StreamReader(webEx.Response.GetResponseStream()))
                        responseBody = streamReader.ReadToEnd();
                }
                else
                    responseBody = webEx.Message;

                result.Succeed = false;
                result.Value = responseBody;


            }

            catch (System.TimeoutException timeEx)
            {
                result.Succeed = false;
                result.Value = timeEx.Message;

            }

            return result;
        }

    }
    /// <summary>
    /// Outcome of QueryBlocking. Value is the response body when Succeed is true, and the error
    /// body or message when it is false.
    /// </summary>
    class Result
    {
        public string Value;
        public bool Succeed;
    }



}
