/*
 * Static predicates over nulls, application types, entries and the sign-in state, plus one helper
 * that sets a button's Enabled. None of them keeps state.
 */
using System.Windows.Forms;
using FentaVikAPI.Domain.Behaviors;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;

namespace FentaVikAPI.Helpers
{
    public static class CheckingHelper
    {
        public static bool IsNull(object value)
        {
            return value == null;
        }

        public static bool IsNotNull(object value)
        {
            return value != null;
        }

        public static bool IsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// For Office's late-bound objects, which come in as dynamic.
        /// </summary>
        public static bool IsNullDynamic(object value)
        {
            return value == null;
        }

        public static bool IsExcel(ApplicationTypes applicationType)
        {
            return applicationType == ApplicationTypes.Excel;
        }

        public static bool IsPowerPoint(ApplicationTypes applicationType)
        {
            return applicationType == ApplicationTypes.PowerPoint;
        }

        public static bool IsReadOnly(Entry entry)
        {
            // A null entry counts as writable.
            return entry != null && entry.IsReadOnly;
        }

        public static bool HasOpenedDocument(Entry entry)
        {
            // A new Entry, such as the one from CheckIsAppEntryIsNullAndCreate, has no EId and so
            // does not count.
            return entry != null && !string.IsNullOrEmpty(entry.EId);
        }

        public static Entry CheckIsAppEntryIsNullAndCreate(Entry entry)
        {
            return entry ?? new Entry();
        }

        public static bool Islogged(LA_AppContext appContext)
        {
            // Only the context's UserInfo counts here; a user id stored in the settings does not.
            return appContext.UserInfo != null;
        }

        /// <summary>
        /// Saving needs a selected folder and a name that is not blank.
        /// </summary>
        public static void CheckIfCanSave(LevelNode levelNode, Button button, string name)
        {
            // A name of spaces only, such as "  ", disables the button, as does having no folder
            // selected.
            button.Enabled = levelNode != null && !string.IsNullOrWhiteSpace(name);
        }
    }
}
