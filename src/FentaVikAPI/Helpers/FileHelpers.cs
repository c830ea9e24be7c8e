/*
 * Maps each application type to the file extension it lists and saves, and reads a file's bytes
 * while another process may still have it open for writing.
 */
using System.IO;
using FentaVikAPI.Domain.Enums;

namespace FentaVikAPI.Helpers
{
    public static class FileTypesHelper
    {
        public static string GetExtension(ApplicationTypes applicationType)
        {
            switch (applicationType)
            {
                case ApplicationTypes.Excel:
                    return ".xlsx";
                case ApplicationTypes.PowerPoint:
                    return ".pptx";
                case ApplicationTypes.Outlook:
                    return ".msg";
                // Word, and any value not named above, gets ".docx".
                default:
                    return ".docx";
            }
        }
    }

    public static class DocumentHelper
    {
        /// <summary>
        /// Reads a file that Office may still hold open.
        /// </summary>
        public static byte[] ReadAllBytes(string path)
        {
            // FileShare.ReadWrite lets the open succeed while another handle on the file is open
            // for writing.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
