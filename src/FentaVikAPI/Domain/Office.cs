using System;
using FentaVikAPI.Helpers;

namespace FentaVikAPI.Domain.Office
{
    /// <summary>
    /// An entry of the document server: one attached file with its version.
    /// </summary>
    public class Entry
    {
        public string EId { get; set; }
        public string AttachFileName { get; set; }
        public int Version { get; set; }
        public DateTime UpdatedAt { get; set; }
        public string NotebookId { get; set; }
        public string TreeId { get; set; }
        public bool IsReadOnly { get; set; }
    }

    public class UserInfo
    {
        public string Id { get; set; }
    }

    /// <summary>
    /// The add-in's state: the signed-in user and the one-shot flags of the document events.
    /// </summary>
    public class LA_AppContext
    {
        public UserInfo UserInfo { get; set; }
        public bool IsSilentOpen { get; set; }
        public bool IsFileSave { get; set; }
        public bool IsSilentSave { get; set; }
        public bool IsBeforeClose { get; set; }

        public string GetUserId()
        {
            string userId = ConfigHelper.ConfigUserId;
            return string.IsNullOrEmpty(userId) ? null : userId;
        }
    }
}
