/*
 * Posts a request object as JSON to a REST endpoint and deserialises the JSON reply into the
 * caller's type. Each call builds its own client with a five-second timeout and headers carrying a
 * fresh GUID and a key derived from it. Every failure path returns the type's default and records
 * a message in one shared static field, which callers read through xCallWebServiceLastError after
 * the call; calls running at the same time overwrite each other's message. The nested classes are
 * the error reply shape and request descriptors.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace RalmeTia
{
    public class RestApiClient
	{
        private static string lastError;

        internal static string xCallWebServiceLastError { get { return lastError; } }

        internal static async Task<T> xCallWebService<T>(string url, object requestDescriptor, bool console = false)
        {
            // Reset first, so a message left by an earlier call never describes this one.
            lastError = null;
            HttpClient client = new HttpClient();
            client.Timeout = new TimeSpan(0, 0, 5);
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            string guid = MercatorApi.Api.GetGuid();
            client.DefaultRequestHeaders.Add("Guid", guid);
            // The character code of the GUID's first character picks which 32 characters of the
            // hash string become the key. An even code takes offset 0 and an odd code takes offset
            // 32; a GUID starting with 'a' (code 97) takes offset 32.
            int k = (guid[0] % 2 == 0) ? 0 : 32;
            string key = MercatorApi.Api.Xsha256("<KEY_SALT_PREFIX>" + guid + "<KEY_SALT_SUFFIX>", System.Text.Encoding.UTF8).Substring(k, 32);
            client.DefaultRequestHeaders.Add("Key", key);
            client.DefaultRequestHeaders.Add("ClientVersion", "100");

            HttpResponseMessage response = null;
            try
            {
                var requestContent = new StringContent(MercatorApi.Api.JsonConvertSerializeObject(requestDescriptor), System.Text.Encoding.UTF8, "application/json");

                // In console mode the post blocks the calling thread instead of being awaited;
                // reading the body below is still awaited.
                if (console)
                    response = client.PostAsync(url, requestContent).GetAwaiter().GetResult();
                else
                    response = await client.PostAsync(url, requestContent);

                if (response.IsSuccessStatusCode)
                {
                    string json = await response.Content.ReadAsStringAsync();
                    if (json == null)
                    {
                        throw new Exception("Content.ReadAsStringAsync has returned a null Json string!");
                    }
                    else
                    {
                        // Any reply containing a {"Message":" fragment is treated as an error
                        // object, and its Message becomes lastError.
                        if (json.Contains("{\"Message\":\""))
                        {
                            lastError = MercatorApi.Api.JsonConvertDeserializeObject<Error>(json).Message;
                            return default(T);
                        }
                        T ret = MercatorApi.Api.JsonConvertDeserializeObject<T>(json);
                        // Looks up a property named Error on the result by reflection; a non-blank
                        // string there turns the result into a failure.
                        PropertyInfo piError = ret.GetType().GetProperty("Error");
                        if (piError != null)
                        {
                            string val = piError.GetValue(ret, null) as string;
                            if (val != null && !String.IsNullOrWhiteSpace(val))
                            {
                                lastError = val;
                                return default(T);
                            }
                        }
                        return ret;
                    }
                }
                else
                {
                    // For example a 404 reply gives "HttpStatusCode=NotFound", followed by a line
                    // break and the body when the body is not blank.
                    lastError = "HttpStatusCode=" + response.StatusCode.ToString() ;
                    string json;
                    try
                    {
                        // A failed body read is swallowed, so the status code message still
                        // stands.
                        json = response.Content.ReadAsStringAsync().Result;
                    }
                    catch
                    {
                        json = null;
                    }
                    if (!String.IsNullOrWhiteSpace(json))
                        lastError = lastError + "\r\n" + json;
                    return default(T);
                }
            }
            catch (Exception error)
            {
                // Timeouts, connection failures and serialisation failures all end here, and only
                // the exception message is kept.
                lastError = error.Message;
                return default(T);
            }
            finally
            {
                if (response != null)
                    response.Dispose();
                client.Dispose();
            }
        }

        /// <summary>
        /// Shape of the error reply detected by the Message check.
        /// </summary>
        public class Error
        {
            public string Message
            {
                get;
                set;
            }
        }

        public class TestLicenceDescriptor
        {
            public string Util
            {
                get;
                set;
            }

            public string Site
            {
                get;
                set;
            }

            public string Appl
            {
                get;
                set;
            }

            public string Sha1
            {
                get;
                set;
            }
        }

        public class LogUpdateDescriptor
        {
            public string Id
            {
                get;
                set;
            }

            public string V1
            {
                get;
                set;
            }

            public string V2
            {
                get;
                set;
            }

            public string Mod
            {
                get;
                set;
            }

            public string Zips
            {
                get;
                set;
            }

            public string Dir
            {
                get;
                set;
            }

            public string Server
            {
                get;
                set;
            }

            public string Idt
            {
                get;
                set;
            }

            public string Sha1
            {
                get;
                set;
            }
        }
    }
}
