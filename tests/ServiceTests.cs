/*
 * Drives the running service end to end over HTTP and checks both its answers and the rows it
 * writes to ServiceLog. Each test uploads, searches or downloads through Post, which sends JSON
 * and parses the reply. It tags its requests with a fresh mark so it sees only its own documents
 * and log rows. LoggedCall then reads the newest log row carrying that mark.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using MySqlConnector;
using Xunit;

namespace BribeNia.Tests
{
    // Runs against the service, the OmniDocs stand-in and MariaDB that ./run.sh test starts.
    public class ServiceTests
    {
        static readonly HttpClient client = new HttpClient { BaseAddress = new Uri("http://localhost:8080/OmniDocs/Service1.svc/") };
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own 32-hex-digit mark, used
        /// as CategoryID and as the log search key.
        /// </summary>
        readonly string mark = Guid.NewGuid().ToString("N");

        static JsonNode Post(string operation, string json)
        {
            // Blocks on the task and parses the body whatever the status code, so error replies
            // are checked as JSON too.
            HttpResponseMessage response = client.PostAsync(operation, new StringContent(json, Encoding.UTF8, "application/json")).Result;
            return JsonNode.Parse(response.Content.ReadAsStringAsync().Result);
        }

        JsonArray Upload(string firstByteArray, string secondByteArray)
        {
            // The $$ raw string needs double braces for interpolation, leaving single braces as
            // literal JSON. Values A and B let a search pick out one of the two documents.
            return Post("uploadRequest", $$"""
                {"SourceSystemName":"CRM","UploadRequest":[
                  {"CategoryID":"{{mark}}","FileName":"a.txt","ByteArray":"{{firstByteArray}}","DataClassParam":[{"DocSearchParamId":"1","Value":"A"}]},
                  {"CategoryID":"{{mark}}","FileName":"b.txt","ByteArray":"{{secondByteArray}}","DataClassParam":[{"DocSearchParamId":"1","Value":"B"}]}]}
                """)["UploadResponse"].AsArray();
        }

        JsonArray Search(string value)
        {
            return Post("searchRequest", $$"""
                {"SourceSystemName":"CRM","SearchRequest":[{"CategoryID":"{{mark}}","DataClassParam":[{"DocSearchParamId":"1","Value":"{{value}}"}]}]}
                """)["SearchResponse"].AsArray();
        }

        JsonNode Download(string documentIndex)
        {
            return Post("downloadRequest", $$"""{"SourceSystemName":"CRM","DocumentIndex":"{{documentIndex}}"}""");
        }

        // The newest log row whose request holds this test's mark: RequestUri, RequestMessage, ResMessage.
        string[] LoggedCall()
        {
            using (MySqlConnection connection = new MySqlConnection("Server=localhost;Database=BribeNia;User ID=bribenia;Password=bribenia"))
            {
                connection.Open();
                MySqlCommand command = new MySqlCommand("SELECT RequestUri, RequestMessage, ResMessage FROM ServiceLog WHERE RequestMessage LIKE @mark ORDER BY Id DESC LIMIT 1", connection);
                // Matches the mark anywhere in the stored request text; ordering by Id descending
                // with LIMIT 1 picks the latest call.
                command.Parameters.AddWithValue("@mark", "%" + mark + "%");
                using (MySqlDataReader reader = command.ExecuteReader())
                {
                    // Fails the test if the call left no log row.
                    Assert.True(reader.Read());
                    // ResMessage may be NULL, which is returned as null.
                    return new[] { reader.GetString(0), reader.GetString(1), reader.IsDBNull(2) ? null : reader.GetString(2) };
                }
            }
        }

        [Fact]
        public void UploadGivesEachDocumentAnIndex()
        {
            JsonArray answer = Upload("aGVsbG8=", "d29ybGQ=");

            Assert.Equal(2, answer.Count);
            Assert.Equal("Success", (string)answer[0]["Status"]);
            Assert.Equal("Success", (string)answer[1]["Status"]);
            Assert.NotEqual((string)answer[0]["DocumentIndex"], (string)answer[1]["DocumentIndex"]);
        }

        [Fact]
        public void UploadWithEmptyFirstByteArrayIsRefusedAndNothingReachesTheApi()
        {
            JsonArray answer = Upload("", "d29ybGQ=");

            Assert.Equal("0", (string)answer[0]["Error"][0]["Code"]);
            Assert.Equal("Bytearray is null", (string)answer[0]["Error"][0]["Description"]);
            // An empty search for B shows the valid second document was not stored either, so the
            // whole request is refused.
            Assert.Empty(Search("B"));
        }

        [Fact]
        public void SearchFindsTheMatchingDocumentAndIsLogged()
        {
            JsonArray uploaded = Upload("aGVsbG8=", "d29ybGQ=");

            JsonArray found = Search("B");

            Assert.Single(found);
            // Only b.txt carries B, so the single hit must be the second upload's index.
            Assert.Equal((string)uploaded[1]["DocumentIndex"], (string)found[0]["DocumentIndex"]);
            string[] log = LoggedCall();
            Assert.EndsWith("/searchRequest", log[0]);
            Assert.Contains("\"Value\":\"B\"", log[1]);
            // The logged response is the JSON answer, so it parses back to the same index.
            Assert.Equal((string)found[0]["DocumentIndex"], (string)JsonNode.Parse(log[2])["SearchResponse"][0]["DocumentIndex"]);
        }

        [Fact]
        public void DownloadGivesBackTheUploadedByteArray()
        {
            JsonArray uploaded = Upload("aGVsbG8=", "d29ybGQ=");

            JsonNode answer = Download((string)uploaded[1]["DocumentIndex"]);

            Assert.Equal("d29ybGQ=", (string)answer["ByteArray"]);
            Assert.Equal("b.txt", (string)answer["FileName"]);
        }

        [Fact]
        public void DownloadOfUnknownIndexGivesTheApiErrorAndIsLogged()
        {
            // The mark was never issued as an index; the error text must quote it.
            JsonNode answer = Download(mark);

            Assert.Contains(mark, (string)answer["Error"][0]["Description"]);
            string[] log = LoggedCall();
            Assert.EndsWith("/downloadRequest", log[0]);
            Assert.Equal((string)answer["Error"][0]["Description"], (string)JsonNode.Parse(log[2])["Error"][0]["Description"]);
        }

        // ./run.sh test runs this one alone, after it has stopped the OmniDocs stand-in.
        [Fact]
        public void UnreachableApiGivesItsErrorAndIsLogged()
        {
            string searchError = (string)Search("A")[0]["Error"][0]["Description"];
            Assert.False(string.IsNullOrEmpty(searchError));
            // With the API down, the log holds the raw error text rather than JSON, so it is
            // compared directly.
            Assert.Equal(searchError, LoggedCall()[2]);

            JsonNode downloaded = Download(mark);
            Assert.Equal(searchError, (string)downloaded["Error"][0]["Description"]);
            Assert.Equal(searchError, LoggedCall()[2]);

            // Upload must fail with the same error; its log row is not checked.
            Assert.Equal(searchError, (string)Upload("aGVsbG8=", "d29ybGQ=")[0]["Error"][0]["Description"]);
        }
    }
}
