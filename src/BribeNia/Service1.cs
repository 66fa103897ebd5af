/*
 * Implements the three operations as a pass-through: each serializes its request, posts it with
 * callApi to a path appended to the OmniDocsApi app setting, and deserializes the reply. callApi
 * writes the reply body, or an exception message, into its ref string in both success and failure.
 * The operations therefore judge the outcome only by whether that text parses, wrapping
 * unparseable text with apiError. Search and download insert a log row through a stored procedure
 * before the call, then update that row by its returned id with the raw reply. Upload does no
 * logging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using System.Net.Http;
using System.Net.Http.Headers;

namespace BribeNia
{
    public class Service1 : IService1
    {
        public SearchReq_Resp searchRequest(SearchReq value)
        {

            DAL dal = new DAL();
            Hashtable htInsertLog = new Hashtable();
            htInsertLog.Clear();
            htInsertLog.Add("@RequestUri", "https://esb.example/OmniDocs/Service1.svc/searchRequest");
            htInsertLog.Add("@RequestMessage", JsonConvert.SerializeObject(value));
            // The insert must come first because the id it returns keys the update at the end of
            // the method.
            int id = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", htInsertLog);
            // The setting is concatenated without a separator, so it must end with a slash. For
            // example, a base ending in "/api/" gives ".../api/OmniDocsSearch".
            string url = System.Configuration.ConfigurationManager.AppSettings["OmniDocsApi"] + "OmniDocsSearch";
            System.ServiceModel.Web.IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            string username = "<USERNAME>";
            string password = "<PASSWORD>";

            SearchReq_Resp searchResp = new SearchReq_Resp();
            string status = string.Empty;
            // The boolean result plays no part in the response. Both success and failure leave
            // text in status, which is what gets parsed.
            bool flag = callApi(url, JsonConvert.SerializeObject(value), ref status, username, password);
            try
            {
                // Valid JSON of another shape, such as a JSON error body, does not throw. It
                // yields an object whose SearchResponse is null.
                searchResp = JsonConvert.DeserializeObject<SearchReq_Resp>(status);
            }
            catch (JsonException)
            {
                UploadResponse error = new UploadResponse();
                // Non-JSON text, such as an HTML error page or an exception message, becomes a
                // single item whose Error holds that text.
                error.Error = apiError(status);
                searchResp.SearchResponse = new List<UploadResponse>();
                searchResp.SearchResponse.Add(error);
            }
            // The table is cleared and reused so the update procedure receives only @Id and
            // @ResMessage.
            htInsertLog.Clear();
            htInsertLog.Add("@Id", id);
            // The raw text is stored even when it was an exception message rather than a reply.
            htInsertLog.Add("@ResMessage", status);
            dal.execute_sprc("SP_UpdateLogs", htInsertLog);
            return searchResp;
        }

        public DownloadResp downloadRequest(DownloadReq downloadReq)
        {

            DAL dal = new DAL();
            Hashtable htInsertLog = new Hashtable();
            string requestMessage = JsonConvert.SerializeObject(downloadReq);
            htInsertLog.Clear();
            htInsertLog.Add("@RequestUri", "https://esb.example/OmniDocs/Service1.svc/downloadRequest");
            htInsertLog.Add("@RequestMessage", JsonConvert.SerializeObject(downloadReq));
            int id = dal.execute_sprc_with_return("sp_TPA_InsertServiceLog", htInsertLog);
            string url = System.Configuration.ConfigurationManager.AppSettings["OmniDocsApi"] + "OmniDocsDownload";
            System.ServiceModel.Web.IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            string username = "<USERNAME>";
            string password = "<PASSWORD>";

            DownloadResp downloadResp = new DownloadResp();
            string status = string.Empty;
            bool flag = callApi(url, JsonConvert.SerializeObject(downloadReq), ref status, username, password);
            try
            {
                downloadResp = JsonConvert.DeserializeObject<DownloadResp>(status);
            }
            catch (JsonException)
            {
                // The failed assignment left downloadResp as the fresh instance, so only Error is
                // set and the other fields stay null.
                downloadResp.Error = apiError(status);
            }
            htInsertLog.Clear();
            htInsertLog.Add("@Id", id);
            htInsertLog.Add("@ResMessage", status);
            dal.execute_sprc("SP_UpdateLogs", htInsertLog);
            return downloadResp;
        }

        public UploadResp uploadRequest(UploadReq uploadReq)
        {
            string url = System.Configuration.ConfigurationManager.AppSettings["OmniDocsApi"] + "OmniUploadAPI";
            System.ServiceModel.Web.IncomingWebRequestContext request = WebOperationContext.Current.IncomingRequest;
            WebHeaderCollection headers = request.Headers;
            string username = "<USERNAME>";
            string password = "<PASSWORD>";

            UploadResp uploadResp = new UploadResp();
            string status = string.Empty;
            string requestMessage = JsonConvert.SerializeObject(uploadReq);
            bool callApiCheck = false;
            // Only the first item is checked. Later items with an empty ByteArray are still
            // forwarded.
            if (!string.IsNullOrEmpty(uploadReq.UploadRequest[0].ByteArray))
            {
                callApiCheck = true;
                bool flag = callApi(url, requestMessage, ref status, username, password);
            }
            if (callApiCheck == true)
            {
                try
                {
                    uploadResp = JsonConvert.DeserializeObject<UploadResp>(status);
                }
                catch (JsonException)
                {
                    UploadResponse error = new UploadResponse();
                    error.Error = apiError(status);
                    uploadResp.UploadResponse = new List<UploadResponse>();
                    uploadResp.UploadResponse.Add(error);
                }
            }
            else
            {
                // The result is built and returned locally without any remote call. Code "0" marks
                // this case, unlike parse errors, whose Code is null.
                UploadResponse error = new UploadResponse();
                Error_2 code = new Error_2();
                code.Code = "0";
                code.Description = "Bytearray is null";
                List<Error_2> error1 = new List<Error_2>();
                error1.Add(code);
                error.Error = error1;
                List<UploadResponse> UR = new List<UploadResponse>();
                UR.Add(error);
                UploadResp UP = new UploadResp();
                UP.UploadResponse = UR;
                return UP;
            }
            return uploadResp;
        }

        // The error that callApi's message stands for when it is not OmniDocs' own JSON answer.
        public static List<Error_2> apiError(string status)
        {
            // Code is left null. The caller only learns the failure from Description, which holds
            // the raw text.
            Error_2 code = new Error_2();
            code.Description = status;
            List<Error_2> error1 = new List<Error_2>();
            error1.Add(code);
            return error1;
        }

        public static bool callApi(string url, string requestJson, ref string responseJson, string username, string password)
        {
            // this will give you TLS protocol version 1.2
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
                httpWebRequest.Method = "POST";
                // Setting the proxy to null sends the request directly, bypassing any default
                // proxy.
                httpWebRequest.Proxy = null;
                httpWebRequest.ProtocolVersion = HttpVersion.Version11;
                httpWebRequest.ContentType = "application/json";
                byte[] bytes = Encoding.UTF8.GetBytes(requestJson);
                // The length is the UTF-8 byte count, not the string length. For example, "é"
                // counts as 2 bytes.
                httpWebRequest.ContentLength = bytes.Length;
                // 300 * 1000 ms is 5 minutes. The limit covers GetRequestStream and GetResponse.
                httpWebRequest.Timeout = (300 * 1000);
                // Credentials travel as custom headers named USERNAME and PASSWORD.
                httpWebRequest.Headers.Add("USERNAME", username);
                httpWebRequest.Headers.Add("PASSWORD", password);
                // The body must be written and the stream closed before GetResponse is called.
                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    if (requestStream == null)
                        return false;
                    requestStream.Write(bytes, 0, bytes.Length);
                }
                // A non-success HTTP status makes GetResponse throw a WebException, which is
                // handled below.
                using (HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse())
                {
                    using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                    {
                        responseJson = streamReader.ReadToEnd();
                    }
                }
                return true;
            }
            catch (WebException ex)
            {
                // An HTTP error status still carries a response, so the remote error body is
                // returned to the caller and may even parse as JSON.
                if (ex.Response != null)
                {
                    using (StreamReader streamReader = new StreamReader(ex.Response.GetResponseStream(), Encoding.UTF8))
                    {
                        responseJson = streamReader.ReadToEnd();
                    }
                }
                else
                {
                    // With no response, such as a timeout or a refused connection, the innermost
                    // available message is returned instead.
                    responseJson = (ex.InnerException ?? ex).Message;
                }
                return false;
            }
            catch (Exception ex)
            {

                // Other failures, such as a malformed URL from the app setting, are reported the
                // same way, as message text.
                responseJson = (ex.InnerException ?? ex).Message;
                return false;
            }
        }
    }
}
