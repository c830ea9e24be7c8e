/*
 * Client for the document server. Each public method builds a query with escaped parameters and
 * hands it to Call, and Read turns the XML answer into the requested type. Call sends a GET when
 * there is no body and a POST carrying the file's bytes when there is one, each through a new
 * WebClient. NullWhen turns exactly one HTTP status into a null result, and every other failure
 * propagates to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;
using FentaVikAPI.Domain.Behaviors;
using FentaVikAPI.Domain.Office;

namespace FentaVikAPI.Helpers
{
    /// <summary>
    /// The document server's client: HTTP to ConfigHelper.ServerAddress, XML bodies written by
    /// XmlSerializer. Failures other than the documented null answers throw.
    /// </summary>
    public static class ApiHelper
    {
        /// <summary>
        /// The user's info with a new id, or null when the server refuses the login.
        /// </summary>
        public static UserInfo Login(string login, string password)
        {
            // A 401 answer becomes null, and the Authentication dialog then reports a failed
            // login.
            return NullWhen(HttpStatusCode.Unauthorized, () => Get<UserInfo>("users/login?login=" + Uri.EscapeDataString(login) + "&password=" + Uri.EscapeDataString(password)));
        }

        /// <summary>
        /// The user's info, or null when the server no longer accepts the id.
        /// </summary>
        public static UserInfo CheckUserId(string userId)
        {
            return NullWhen(HttpStatusCode.Unauthorized, () => Get<UserInfo>("users/check?uid=" + Uri.EscapeDataString(userId)));
        }

        public static List<Notebook> GetNotebooks(string userId)
        {
            return Get<List<Notebook>>("notebooks?uid=" + Uri.EscapeDataString(userId));
        }

        public static List<LevelNode> GetTreeLevel(string userId, string notebookId, string parentId)
        {
            // A null parent is sent as an empty value, the same as the "" the Browser passes for
            // the top level.
            return Get<List<LevelNode>>("tree?uid=" + Uri.EscapeDataString(userId) + "&nbid=" + Uri.EscapeDataString(notebookId) + "&parent=" + Uri.EscapeDataString(parentId ?? ""));
        }

        public static List<Entry> GetEntries(string userId, string notebookId, string treeId)
        {
            // Unlike GetTreeLevel, the ids here have no null fallback, and Uri.EscapeDataString
            // throws ArgumentNullException on null.
            return Get<List<Entry>>("entries?uid=" + Uri.EscapeDataString(userId) + "&nbid=" + Uri.EscapeDataString(notebookId) + "&treeid=" + Uri.EscapeDataString(treeId));
        }

        /// <summary>
        /// The entry, or null when it is gone from the server.
        /// </summary>
        public static Entry GetEntryInfo(string userId, string entryId)
        {
            return NullWhen(HttpStatusCode.NotFound, () => Get<Entry>("entries/info?uid=" + Uri.EscapeDataString(userId) + "&eid=" + Uri.EscapeDataString(entryId)));
        }

        public static MemoryStream GetEntryAttachment(string userId, string entryId)
        {
            // The whole attachment is held in memory before the caller gets the stream.
            return new MemoryStream(Call("entries/attachment?uid=" + Uri.EscapeDataString(userId) + "&eid=" + Uri.EscapeDataString(entryId), null));
        }

        public static Entry AddAttachment(string userId, string fileName, string parentId, string notebookId, byte[] contents)
        {
            // The file's bytes are the POST body, and the server's answer is read back as the new
            // Entry.
            return Read<Entry>(Call("entries/add?uid=" + Uri.EscapeDataString(userId) + "&filename=" + Uri.EscapeDataString(fileName) + "&parent=" + Uri.EscapeDataString(parentId) + "&nbid=" + Uri.EscapeDataString(notebookId), contents));
        }

        public static Entry UpdateAttachment(string userId, string fileName, string entryId, byte[] contents)
        {
            return Read<Entry>(Call("entries/update?uid=" + Uri.EscapeDataString(userId) + "&filename=" + Uri.EscapeDataString(fileName) + "&eid=" + Uri.EscapeDataString(entryId), contents));
        }

        private static T Get<T>(string query)
        {
            return Read<T>(Call(query, null));
        }

        /// <summary>
        /// A GET without a body, a POST with one.
        /// </summary>
        private static byte[] Call(string query, byte[] body)
        {
            using (var client = new WebClient())
            {
                var uri = new Uri(new Uri(ConfigHelper.ServerAddress), query);
                // UploadData sends a POST by default.
                return body == null ? client.DownloadData(uri) : client.UploadData(uri, body);
            }
        }

        private static T Read<T>(byte[] data)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new MemoryStream(data));
        }

        private static T NullWhen<T>(HttpStatusCode statusCode, Func<T> call) where T : class
        {
            try
            {
                return call();
            }
            catch (WebException ex) when ((ex.Response as HttpWebResponse)?.StatusCode == statusCode)
            {
                return null;
            }
        }
    }
}
