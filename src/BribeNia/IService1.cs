/*
 * Declares the JSON-over-HTTP contract for three POST operations, search, download and upload, and
 * the classes their request and response bodies bind to. Service1 serializes each incoming request
 * object whole and forwards it, then deserializes the reply text into the matching response class.
 * The property names here are therefore the JSON field names on both sides. Several response
 * classes double as error carriers: when a reply is not parseable JSON, its text lands in an Error
 * entry.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Net.Http;
using System.Web;
using Newtonsoft.Json;
using System.ServiceModel.Web;
using System.Net.Http.Headers;
using Newtonsoft.Json.Linq;

namespace BribeNia
{
    /// <summary>
    /// WCF exposes these operations as REST endpoints. Each WebInvoke maps one UriTemplate path to
    /// one method.
    /// </summary>
    [ServiceContract]
    public interface IService1
    {
        /// <summary>
        /// The body style is left at its default, Bare, so the POSTed JSON is the SearchReq object
        /// itself rather than an object wrapping it.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/searchRequest", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        SearchReq_Resp searchRequest(SearchReq searchReq);
        [OperationContract]
        [WebInvoke(UriTemplate = "/downloadRequest", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        DownloadResp downloadRequest(DownloadReq downloadReq);
        /// <summary>
        /// Service1 forwards an upload only when the first item's ByteArray is non-empty. Otherwise
        /// it answers with a local error.
        /// </summary>
        [OperationContract]
        [WebInvoke(UriTemplate = "/uploadRequest", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json, Method = "POST")]
        UploadResp uploadRequest(UploadReq uploadReq);
    }

    /// <summary>
    /// This is one id/value search or index parameter attached to an upload item.
    /// </summary>
    public class DataClassParam_2
    {
        public string DocSearchParamId { get; set; }
        public string Value { get; set; }
    }

    public class UploadReq
    {
        /// <summary>
        /// uploadRequest reads element 0 before anything else, so a null or empty list makes the
        /// call throw instead of returning an error response.
        /// </summary>
        public List<UploadRequest> UploadRequest { get; set; }
        public string SourceSystemName { get; set; }
        public string Identifier { get; set; }
    }

    public class UploadRequest
    {
        public string CategoryID { get; set; }
        public string DocumentID { get; set; }
        public string ReferenceID { get; set; }
        public string SharedPath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Only emptiness is checked. The text is otherwise passed through unchanged inside the
        /// forwarded JSON.
        /// </summary>
        public string ByteArray { get; set; }
        public string Description { get; set; }
        public List<DataClassParam_2> DataClassParam { get; set; }
    }

    public class Error_2
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class UploadResp
    {
        public List<UploadResponse> UploadResponse { get; set; }
    }

    /// <summary>
    /// This type is also the item type of SearchReq_Resp.SearchResponse and the wrapper for errors.
    /// In the error case only Error is set and every other field stays null.
    /// </summary>
    public class UploadResponse
    {
        public string GlobalId { get; set; }
        public string CategoryId { get; set; }
        public string DocumentId { get; set; }
        public string ReferenceId { get; set; }
        public string FileName { get; set; }
        public string DocumentIndex { get; set; }
        public string ImageIndex { get; set; }
        public string Status { get; set; }
        /// <summary>
        /// Service1 fills this with one entry. Either Description holds the raw reply text and Code
        /// stays null, or Code is "0" when the upload has no byte array.
        /// </summary>
        public List<Error_2> Error { get; set; }
    }

    public class Utility_Download_Req
    {
    }

    public class DataClassParam_11
    {
        public string DocSearchParamId { get; set; }
        public string Value { get; set; }
    }

    public class Metadata
    {
        public Sender Sender { get; set; }
    }

    /// <summary>
    /// This has the same search fields as SearchReq, plus a Metadata block carrying sender details.
    /// </summary>
    public class Utility_SearchReq
    {
        public Metadata Metadata { get; set; }
        public List<SearchRequest> SearchRequest { get; set; }
        public string SourceSystemName { get; set; }
        public string SearchOperator { get; set; }
    }

    public class SearchRequest
    {
        public string CategoryID { get; set; }
        /// <summary>
        /// These are typed object so any JSON token, whether string, number or null, deserializes
        /// and is re-serialized as received.
        /// </summary>
        public object DocumentID { get; set; }
        public object ReferenceID { get; set; }
        public object FileName { get; set; }
        public object Description { get; set; }
        public List<DataClassParam_11> DataClassParam { get; set; }
    }

    public class Sender
    {
        public string LogicalID { get; set; }
        public string TaskID { get; set; }
        public string ReferenceID { get; set; }
        public string CreationDateTime { get; set; }
        public string TODID { get; set; }
    }

    public class DataClassParam_22
    {
        public string DocSearchParamId { get; set; }
        public string Value { get; set; }
    }

    public class Metadata_22
    {
        public Sender_22 Sender { get; set; }
    }

    /// <summary>
    /// This has the same shape as UploadReq, plus a Metadata block carrying sender details.
    /// </summary>
    public class Utility_UploadReq
    {
        public Metadata_22 Metadata { get; set; }
        public List<UploadRequest> UploadRequest { get; set; }
        public string SourceSystemName { get; set; }
        public string Identifier { get; set; }
    }

    public class Sender_22
    {
        public string LogicalID { get; set; }
        public string TaskID { get; set; }
        public string ReferenceID { get; set; }
        public string CreationDateTime { get; set; }
        public string TODID { get; set; }
    }

    public class UploadRequest_1
    {
        public string CategoryID { get; set; }
        public string DocumentID { get; set; }
        public string ReferenceID { get; set; }
        public string SharedPath { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// This differs from UploadRequest only in ByteArray being object, so it accepts a
        /// non-string JSON token there.
        /// </summary>
        public object ByteArray { get; set; }
        public string Description { get; set; }
        public List<DataClassParam_2> DataClassParam { get; set; }
    }

    /// <summary>
    /// searchRequest receives this and forwards it whole. SearchOperator passes through without
    /// being read locally.
    /// </summary>
    public class SearchReq
    {
        public List<SearchRequest> SearchRequest { get; set; }
        public string SourceSystemName { get; set; }
        public string SearchOperator { get; set; }
    }

    /// <summary>
    /// The property name must match the remote reply's field. Unknown fields are ignored on
    /// deserialization, so a mismatched reply yields a null list, not an exception.
    /// </summary>
    public class SearchReq_Resp
    {
        public List<UploadResponse> SearchResponse { get; set; }
    }

    /// <summary>
    /// The whole object is serialized as the download request body. Both fields are forwarded
    /// unchanged.
    /// </summary>
    public class DownloadReq
    {
        public string SourceSystemName { get; set; }
        public string DocumentIndex { get; set; }
    }

    /// <summary>
    /// This is filled straight from the remote reply. If that reply is not JSON, only Error is set.
    /// </summary>
    public class DownloadResp
    {
        public string DocumentIndex { get; set; }
        public string FileName { get; set; }
        public string ByteArray { get; set; }
        public string Status { get; set; }
        public List<Error_2> Error { get; set; }
    }
}
