/*
 * Fetches per diem tables from the GALVIVO HTTP service and hands back each response body as raw
 * JSON inside an APIReturn. Five public async methods follow one pattern. Each builds a URL from
 * one of two roots plus a path constant, sends a GET and reads the body. It then throws on a
 * non-success status and turns the status name or exception into Error, Message and Details in its
 * catch block, using ReadBadRequest for the server's error body. Three rates calls take a fiscal
 * year string, while GetLastUpdateDate and GetUSPS take none. The only shared state is the set of
 * readonly URL strings, and each call creates its own HttpClient.
 */
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace PerDiem
{
    /// <summary>
    /// Wraps the GALVIVO per diem endpoints. Each call returns an APIReturn whose Data holds the raw
    /// JSON on success. On failure, Error, Message and Details are filled instead, so callers test
    /// Data for null rather than catching exceptions.
    /// </summary>
    public static class PerDiemAPI
    {
        /// <summary>
        /// GALVIVO_SERVER, when set, replaces the scheme, host and port of both roots.
        /// The versioned rates endpoints are built as RootURL + table path + fiscal year +
        /// AccessKey. AccessKey must stay last because it begins the query string with "?".
        /// </summary>
        private static readonly string RootURL = (Environment.GetEnvironmentVariable("GALVIVO_SERVER") ?? "https://api.galvivo.gov") + "/travel/perdiem/v2/rates/";
        private static readonly string AccessKey = "?api_key=YOUR_API_KEY";
        /// <summary>
        /// Each table path ends with a slash, so the fiscal year passed to a rates call becomes the
        /// last path segment, directly before AccessKey.
        /// </summary>
        private static readonly string Lodging = "conus/lodging/";
        private static readonly string DestinationZIPCodes = "conus/zipcodes/";
        private static readonly string MealsAndIncidentals = "conus/mie/";
        /// <summary>
        /// Used only by GetLastUpdateDate and GetUSPS, which append their path constant with no
        /// fiscal year and no AccessKey. With GALVIVO_SERVER set, both roots share that host and
        /// differ only by path.
        /// </summary>
        private static readonly string GALVIVORootUrl = (Environment.GetEnvironmentVariable("GALVIVO_SERVER") ?? "https://www.galvivo.gov") + "/api/rs/perdiem/";
        private static readonly string DateLastUpdated = "latestfy";
        private static readonly string USZIPCodes = "usps";

        /// <summary>
        /// The server's error body, or null when there is none or it is not JSON.
        /// </summary>
        private static BadRequest ReadBadRequest(string json)
        {
            // The catch takes every parse failure, so the calling catch block cannot raise a
            // second exception from this step.
            try
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
            }
            catch
            {
                return null;
            }
        }

        //GALVIVO API CALLS
        public static async Task<APIReturn> GetLastUpdateDate()
        {
            // All four values start null, so each outcome fills only its own fields: success sets
            // Data alone, and a 204 sets Error alone.
            APIReturn _return = new APIReturn(null, null, null, null);
            HttpClient client = new HttpClient();
            // Declared outside the try so the catch can tell a request that never got a response
            // (response still null) from one that failed on its status, and can reach any body
            // already read.
            HttpResponseMessage response = null;
            string json = null;
            
            try
            {
                //CALL API
                response = await client.GetAsync(GALVIVORootUrl + DateLastUpdated);

                // A 204 is detected by its enum name and skips the body read. Its Error becomes
                // "No Content" and Data stays null, which callers treat as a failure.
                if (response.StatusCode.ToString() != "NoContent")
                {
                    // The body is read before the status check so that, when the next line throws,
                    // json already holds the server's error text for the catch to parse.
                    json = await response.Content.ReadAsStringAsync();

                    // Any status outside the 2xx range throws HttpRequestException here, so error
                    // statuses reach the catch with both response and json set. A 2xx status
                    // continues into the next branch.
                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        _return.Data = json;
                    }
                    else
                    {
                        BadRequest returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
                        // The pattern inserts a space wherever a lowercase letter is followed by
                        // an uppercase one, turning the enum name InternalServerError into
                        // Internal Server Error. Every Error assignment below uses the same
                        // conversion.
                        _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        _return.Message = returnObject.Message;
                        _return.Details = returnObject.Details;
                    }
                }
                else
                {
                    _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                }
            }
            catch (Exception ex)
            {
                // The body read above is parsed as a BadRequest so the server's message and
                // details reach the caller alongside the spaced status name. A request that got no
                // response reports the exception's message, and a body that is empty or not JSON
                // leaves Message and Details null.
                BadRequest returnObject = ReadBadRequest(json);
                _return.Error = response == null ? ex.Message : Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                _return.Message = returnObject?.Message;
                _return.Details = returnObject?.Details;
            }

            // Reached on every path because the catch absorbs all exceptions, so failures come
            // back as data and are not passed on to the caller.
            return _return;
        }

        /// <summary>
        /// Requests RootURL, then the lodging path, then fYear, then AccessKey. fYear is
        /// concatenated as given with no encoding, so it has to be a plain path segment such as a
        /// four-digit year string.
        /// </summary>
        public static async Task<APIReturn> GetLodging(string fYear)
        {
            APIReturn _return = new APIReturn(null, null, null, null);
            HttpClient client = new HttpClient();
            
            HttpResponseMessage response = null;
            string json = null;
            
            try
            {
                //CALL API
                response = await client.GetAsync(RootURL + Lodging + fYear + AccessKey);

                if (response.StatusCode.ToString() != "NoContent")
                {
                    json = await response.Content.ReadAsStringAsync();

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        _return.Data = json;
                    }
                    else
                    {
                        BadRequest returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
                        _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        _return.Message = returnObject.Message;
                        _return.Details = returnObject.Details;
                    }
                }
                else
                {
                    _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                }
            }
            catch (Exception ex)
            {
                // Same error mapping as GetLastUpdateDate: the spaced status name or the exception
                // message goes in Error, and Message and Details are filled only when the body
                // parses.
                BadRequest returnObject = ReadBadRequest(json);
                _return.Error = response == null ? ex.Message : Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                _return.Message = returnObject?.Message;
                _return.Details = returnObject?.Details;
            }

            return _return;
        }

        /// <summary>
        /// Builds RootURL with the zip code table path, fYear and AccessKey, and otherwise handles
        /// the response exactly like GetLodging. UpdateZIPSByFY later left-pads each returned ZIP
        /// to five characters.
        /// </summary>
        public static async Task<APIReturn> GetDestinationZIPs(string fYear)
        {
            APIReturn _return = new APIReturn(null, null, null, null);
            HttpClient client = new HttpClient();
            HttpResponseMessage response = null;
            string json = null;
            
            try
            {
                //CALL API
                response = await client.GetAsync(RootURL + DestinationZIPCodes + fYear + AccessKey);

                if (response.StatusCode.ToString() != "NoContent")
                {
                    json = await response.Content.ReadAsStringAsync();

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        _return.Data = json;
                    }
                    else
                    {
                        BadRequest returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
                        _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        _return.Message = returnObject.Message;
                        _return.Details = returnObject.Details;
                    }
                }
                else
                {
                    _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                }
            }
            catch (Exception ex)
            {
                BadRequest returnObject = ReadBadRequest(json);
                _return.Error = response == null ? ex.Message : Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                _return.Message = returnObject?.Message;
                _return.Details = returnObject?.Details;
            }

            return _return;
        }

        /// <summary>
        /// Returns the meals-and-incidentals table for fYear as the unchanged body. Any key
        /// cleanup, such as the trailing space UpdateMIEByFY trims from FirstLastDay, is left to
        /// the caller.
        /// </summary>
        public static async Task<APIReturn> GetMIE(string fYear)
        {
            APIReturn _return = new APIReturn(null, null, null, null);
            HttpClient client = new HttpClient();
            
            HttpResponseMessage response = null;
            string json = null;
            
            try
            {
                //CALL API
                response = await client.GetAsync(RootURL + MealsAndIncidentals + fYear + AccessKey);

                if (response.StatusCode.ToString() != "NoContent")
                {
                    json = await response.Content.ReadAsStringAsync();

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        _return.Data = json;
                    }
                    else
                    {
                        BadRequest returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
                        _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        _return.Message = returnObject.Message;
                        _return.Details = returnObject.Details;
                    }
                }
                else
                {
                    _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                }
            }
            catch (Exception ex)
            {
                BadRequest returnObject = ReadBadRequest(json);
                _return.Error = response == null ? ex.Message : Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                _return.Message = returnObject?.Message;
                _return.Details = returnObject?.Details;
            }

            return _return;
        }

        /// <summary>
        /// Takes no fiscal year: it requests the usps path under GALVIVORootUrl without AccessKey,
        /// in the same URL form as GetLastUpdateDate.
        /// </summary>
        public static async Task<APIReturn> GetUSPS()
        {
            APIReturn _return = new APIReturn(null, null, null, null);
            HttpClient client = new HttpClient();
            HttpResponseMessage response = null;
            string json = null;
            
            try
            {
                //CALL API
                response = await client.GetAsync(GALVIVORootUrl + USZIPCodes);

                if (response.StatusCode.ToString() != "NoContent")
                {
                    json = await response.Content.ReadAsStringAsync();

                    response.EnsureSuccessStatusCode();

                    if (response.IsSuccessStatusCode)
                    {
                        _return.Data = json;
                    }
                    else
                    {
                        BadRequest returnObject = Newtonsoft.Json.JsonConvert.DeserializeObject<BadRequest>(json);
                        _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                        _return.Message = returnObject.Message;
                        _return.Details = returnObject.Details;
                    }
                }
                else
                {
                    _return.Error = Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                }
            }
            catch (Exception ex)
            {
                BadRequest returnObject = ReadBadRequest(json);
                _return.Error = response == null ? ex.Message : Regex.Replace(response.StatusCode.ToString(), "([a-z])([A-Z])", "$1 $2");
                _return.Message = returnObject?.Message;
                _return.Details = returnObject?.Details;
            }

            return _return;
        }
    }
}
