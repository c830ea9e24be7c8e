/*
 * Links Office documents, reached through late-bound dynamic objects, to server entries by storing
 * the entry id, update time and version in a custom XML part, then keeps that part and the server
 * in step. Server calls are preceded by CheckUserId, and callers give up when UserInfo is still
 * null afterwards. Open and SaveAs drive modal dialogs, ApplicationDocumentOpen compares the
 * stored version with the server and can reload the file, and ApplicationDocumentBeforeSave routes
 * a user save through ApplicationSaveLaDocuments, Save and AddOrUpdateCustomXmlAndSaveDocument.
 * Flags on LA_AppContext (IsFileSave, IsSilentSave, IsSilentOpen, IsBeforeClose) are set around
 * the class's own opens and saves so the event handlers that those actions trigger return early.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Windows.Threading;
using FentaVikAPI.Domain.Enums;
using FentaVikAPI.Domain.Office;
using FentaVikAPI.Domain.Xml;
using FentaVikAPI.Helpers;
using TalnoTix.Controls.Dialogs;
using TalnoTix.Helpers;
using FentaVikResources.Properties;
using Application = System.Windows.Forms.Application;
using Resources = FentaVikResources.Properties.Resources;

namespace TalnoTix.Business
{    
    public static class DocumentManager
    {
        #region Document common routines

        /// <summary>
        /// Validates a stored user id with the server and keeps the result; if there is no id, or
        /// the server returns no user, it falls through to interactive authentication, so UserInfo
        /// can still be null afterwards.
        /// </summary>
        public static void CheckUserId(LA_AppContext appContext)
        {
            if (appContext.GetUserId() != null)
            {
                appContext.UserInfo  = ApiHelper.CheckUserId(appContext.GetUserId());
                if (appContext.UserInfo != null)
                {
                    return;
                }
                // An id that no longer validates gets this warning before the login prompt below,
                // while a missing id goes straight to the prompt.
                MessageBox.Show(Resources.AuthenticationExpired, Resources.ApplicationName,MessageBoxButtons.OK, MessageBoxIcon.Warning);                
            }
            appContext.UserInfo = Authentication.Authenticate();
        }

        public static void DownloadAttachment(UserInfo userInfo, Entry entry, string filePath)
        {
            MemoryStream memoryStream = null;
            // memoryStream is only assigned inside this delegate, so the file writes below rely on
            // this call returning after the download has finished.
            ThreadHelper.ExecuteAsyncAndShowProgressDialog(null , () => memoryStream = ApiHelper.GetEntryAttachment(userInfo.Id, entry.EId));
            
            string directoryName = Path.GetDirectoryName(filePath);
            // The target folder is created first so that WriteAllBytes does not fail on a path
            // whose directory does not exist yet.
            if (!Directory.Exists(directoryName))
            {
                Directory.CreateDirectory(directoryName);
            }
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            File.WriteAllBytes(filePath, memoryStream.ToArray());
        }

        /// <summary>
        /// filePath is changed through ref only when the dialog returns OK; cancel, failed
        /// authentication or any exception returns null and leaves the caller's path as it was.
        /// </summary>
        public static Entry Open(ApplicationTypes applicationType, LA_AppContext appContext, ref string filePath)
        {
            try
            {                
                var entry = new Entry();
                CheckUserId(appContext);
                if (appContext.UserInfo != null)
                {
                    // A modal dialog is not disposed when it closes, so it is disposed here.
                    using (var open = new Open(entry, appContext.UserInfo))
                    {
                    open.ApplicationType = applicationType;
                    if (open.ShowDialog() == DialogResult.OK)
                    {
                        entry = open.SelectedEntry;
                        filePath = open.FilePath;
                        return entry;
                    }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);                
            }
            return null;
        }

        /// <summary>
        /// A null appEntry becomes a new Entry so the read-only check and the dialog always get an
        /// object. The created entry is returned only on OK; read-only, failed login, cancel or an
        /// exception give null.
        /// </summary>
        public static Entry SaveAs(dynamic activeDocument, ApplicationTypes application, LA_AppContext appContext, Entry appEntry)
        {
            try
            {
                Entry entry = null;
                if (appEntry == null) appEntry = new Entry();

                if (CheckingHelper.IsReadOnly(appEntry))
                {
                    DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, Resources.ReadOnlyInfoCaption);
                    return null;
                }
                
                CheckUserId(appContext);

                if (appContext.UserInfo != null)
                {
                    // The dialog gets the current name without its extension, so "Report.docx" is
                    // proposed as "Report".
                    string fileName = Path.GetFileNameWithoutExtension(activeDocument.Name); 
                    using (var saveAsForm = new SaveAs(appEntry, appContext))
                    {
                    saveAsForm.ApplicationType = application;
                    saveAsForm.ActiveDocument = activeDocument;
                    saveAsForm.NewFileName = fileName;                   
                    if (saveAsForm.ShowDialog() == DialogResult.OK)
                    {
                        DialogHelper.ShowInfoMessageBoxCheck(Resources.SavedInfo, "Info");

                        // After OK the newly created entry is stamped into the document's custom
                        // XML and the document is saved, so a later open can find it on the
                        // server.
                        appEntry = saveAsForm.CreatedEntry;
                        
                        AddOrUpdateCustomXmlAndSaveDocument(activeDocument, appEntry, appContext, application);

                        entry = appEntry;
                    }
                    }
                }

                return entry;                
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
                return null;
            }
        }

        /// <summary>
        /// Looks up an already open document in the host's collection. Any exception, including a
        /// name that is not in the collection, is swallowed and gives null.
        /// </summary>
        public static dynamic ExistingDocument(string pathName, dynamic Documents, ApplicationTypes application)
        {
            try
            {
                //Only Excel requires filename
                string applPath = CheckingHelper.IsExcel(application) ? Path.GetFileName(pathName) : DialogHelper.OfficePath(pathName, application);
                return Documents.Item(applPath);
            }
            catch (Exception)
            {

            }
            return null;
        }

        public static void ActivateDocument(dynamic document, ApplicationTypes application)
        {
            // Activation is skipped for Outlook and Word and for a null document; every other host
            // brings the document forward.
            if (document != null && application != ApplicationTypes.Outlook && application != ApplicationTypes.Word)
            {
                document.Activate();
            }
        }

        /// <summary>
        /// Replaces an open document with the server copy. The order matters: the document is
        /// closed first so its file can be overwritten, then downloaded, reopened and restamped.
        /// Exceptions reach the caller, but IsSilentOpen is still cleared.
        /// </summary>
        public static void DowloadUpdatedDocument(Entry entry, string documentPath, dynamic document, dynamic documents, ApplicationTypes applicationType, string defaultCaption, LA_AppContext appContext)
        {
            try
            {
                document.Close();                
                ThreadHelper.ExecuteAsyncAndShowProgressDialog(null, () =>
                {                                                        
                    using(var memoryStream = ApiHelper.GetEntryAttachment(appContext.UserInfo.Id, entry.EId))
                    {
                        File.WriteAllBytes(documentPath, memoryStream.ToArray());
                    }
                });

                // Set before reopening so that ApplicationDocumentOpen, if it runs for this open,
                // returns the entry at once instead of comparing versions and prompting again.
                appContext.IsSilentOpen = true;
                document = documents.Open(DialogHelper.OfficePath(documentPath, applicationType));

                // Restamps the reopened file with the server entry so that its stored version now
                // equals the server version.
                AddOrUpdateCustomXmlAndSaveDocument(document, entry, appContext, applicationType);
                
                if (CheckingHelper.IsReadOnly(entry))
                    DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, "Info");
            }
            finally
            {                
               appContext.IsSilentOpen = false;
            }
        }

        /// <summary>
        /// Returns null for a document without a stored entry id, when login fails, when the server
        /// has no entry, when a reload has been scheduled, or on error. Otherwise it returns the
        /// server entry, prompting when the server is newer.
        /// </summary>
        public static Entry ApplicationDocumentOpen(dynamic document, dynamic documents, ApplicationTypes applicationType, string defaultCaption, LA_AppContext appContext)
        {
            try
            {
                FentaVik fentaVik = XmlHelper.GetFentaVik(document);                
                if (CheckingHelper.IsNull(fentaVik) || CheckingHelper.IsNullOrEmpty(fentaVik.EId))
                {
                    return null;
                }

                CheckUserId(appContext);

                if (appContext.UserInfo == null || appContext.UserInfo.Id == null)
                {
                    return null;
                }

                var entry = ApiHelper.GetEntryInfo(appContext.UserInfo.Id, fentaVik.EId);

                if (CheckingHelper.IsNull(entry))
                {
                    return null;
                }

                if (appContext.IsSilentOpen)
                {
                    return entry;
                }

                // With stored version 3 and server version 3 the copy is current and the entry is
                // returned. With 2 against 3 the user is asked; answering No keeps the old local
                // copy but still returns the entry.
                if (fentaVik.Version >= entry.Version)
                {
                    if (CheckingHelper.IsReadOnly(entry))
                        DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, "Info");

                    return entry;
                }

                if (MessageBox.Show(Resources.UpdateVersionQuestion, Resources.UpdateVersionQuestionCaption,
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                {
                    return entry;
                }

                // The path is read now, while the document is still open, because the deferred
                // reload closes it before using the path.
                var fileFullPath = (string)document.FullName;

                // InvokeAsync queues the reload on the current thread's dispatcher, so it runs
                // after this open handler has returned. Its own catch is needed because the outer
                // try has already exited by then.
                Dispatcher.CurrentDispatcher.InvokeAsync(() => { 
                try
                {
                    DowloadUpdatedDocument(entry, fileFullPath, document, documents, applicationType, defaultCaption, appContext);
                }
                catch (Exception ex)
                {
                    LogHelper.CurrentLog.WriteError(ex);
                }
                });
                return null;
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
                return null;
            }
        }
        
        /// <summary>
        /// PowerPoint's caption is read from the application object; the other hosts use the active
        /// window.
        /// </summary>
        private static string GetWindowCaption(dynamic application, ApplicationTypes applicationType)
        {
            return CheckingHelper.IsPowerPoint(applicationType) ? (string)(application.Caption) : (string)(application.ActiveWindow.Caption);
        }  
        
        private static void SetWindowCaption(dynamic application, ApplicationTypes applicationType, string windowCaption)
        {
            if(CheckingHelper.IsPowerPoint(applicationType)){
                application.Caption = windowCaption;
            }
            else
            {
            application.ActiveWindow.Caption = windowCaption;
            }
        }
        

        private static bool IsFentaVikDocument(dynamic document)
        {
            FentaVik fentaVik = XmlHelper.GetFentaVik(document);
            return fentaVik != null && !string.IsNullOrEmpty(fentaVik.EId);
        }

        private static bool IsFentaVikCaption(string windowCaption)
        {
            if (windowCaption.StartsWith(Resources.ApplicationCaption)) return true;
            
            return false;
        }

        /// <summary>
        /// A linked document gets a caption of the form "&lt;prefix&gt;: &lt;name&gt;". An unlinked
        /// document whose caption still starts with the prefix is reset to its plain name. Any
        /// other window keeps its caption untouched.
        /// </summary>
        public static void UpdateWindowCaption(dynamic application, dynamic document, string defaultCaption, ApplicationTypes applicationType)
        {
            try
            {
                if (CheckingHelper.IsNullDynamic(document)) return;
                
                string originalCaption = GetWindowCaption(application, applicationType);
                
                bool isFentaVik = IsFentaVikDocument(document);
                // Leaving unrelated windows alone means captions are only rewritten where this
                // class has set them or should set them.
                if (!isFentaVik && !IsFentaVikCaption(originalCaption))
                {
                    return;
                }
                string caption = !isFentaVik ? (string)document.Name : string.Concat(Resources.ApplicationCaption + ": ", (string)document.Name);
                SetWindowCaption(application, applicationType, caption);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex, false);
            }
        }

        /// <summary>
        /// Save As is enabled only when the document has unsaved changes and HasOpenedDocument
        /// accepts the entry; a null document gives false.
        /// </summary>
        public static bool GetSaveAsEnabled(dynamic activeDocument, Entry appEntry)
        {
            bool isEnabled = false;
            if (activeDocument != null)
            {
                bool saved = Convert.ToBoolean(activeDocument.Saved);
                bool entryOpen = CheckingHelper.HasOpenedDocument(appEntry);
                isEnabled = !saved && entryOpen;
            }
            return isEnabled;
        }

        /// <summary>
        /// Acts only on a save that was flagged with IsFileSave, is not a Save As dialog, is not
        /// one of this class's own silent saves, and belongs to an entry that is not read-only.
        /// saveAsUi and cancel are read here but never changed.
        /// </summary>
        public static void ApplicationDocumentBeforeSave(dynamic document, ref bool saveAsUi, ref bool cancel, ApplicationTypes applicationType, Entry appEntry, LA_AppContext appContext) 
        {
            try
            {
                // appEntry is passed by value, so the entry substituted for null stays local to
                // this call.
                appEntry = CheckingHelper.CheckIsAppEntryIsNullAndCreate(appEntry);
                if (appContext.IsFileSave)
                {
                    // The flag is consumed here, before the later checks, so one flagged action
                    // handles at most one before-save event.
                    appContext.IsFileSave = false;
                }
                else
                {
                    return;
                }
                if(saveAsUi)
                {
                    return;
                }
                // AddOrUpdateCustomXmlAndSaveDocument and ApplicationSaveLaDocuments set
                // IsSilentSave around their own saves, so the nested before-save events those
                // saves raise stop here.
                if(appContext.IsSilentSave)
                {
                    return;
                }
                if (CheckingHelper.IsReadOnly(appEntry))
                {
                    DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, "Info");
                    return;
                }
                
                ApplicationSaveLaDocuments(document, appContext, appEntry, applicationType);
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
            }
        }

        /// <summary>
        /// Works as a toggle: when logged in it clears the stored user id and UserInfo, and when
        /// logged out it runs interactive authentication.
        /// </summary>
        public static void Relogin(LA_AppContext appContext, Entry appEntry)
        {
            if (CheckingHelper.Islogged(appContext))
            {
                ConfigHelper.ConfigUserId = string.Empty;
                appContext.UserInfo = null;
            }          
            else
            {
                appContext.UserInfo = Authentication.Authenticate();                
            }           
        }

        /// <summary>
        /// Removes the stored entry data so IsFileSave handling and ApplicationDocumentOpen no
        /// longer treat the document as linked; the document itself is not saved here.
        /// </summary>
        public static void DetachFromFentaVik(dynamic document)
        {
            try
            {
                dynamic customXmlPart = document.CustomXMLParts;
                if (CheckingHelper.IsNull(customXmlPart))
                {
                    return;
                }

                XmlHelper.RemoveFentaVik(customXmlPart);
            }
            catch (Exception ex)
            {                
                LogHelper.CurrentLog.WriteError(ex);
            }
        }

        /// <summary>
        /// A document with an empty path is handed to SaveAs. Otherwise the file is saved locally,
        /// its bytes are uploaded, and the entry returned by the server is stamped back into the
        /// document, which is then saved again.
        /// </summary>
        private static void Save(dynamic activeDocument, ApplicationTypes application, LA_AppContext appContext, Entry appEntry, bool isSilent = false)
        {
            try
            {
                if (CheckingHelper.IsReadOnly(appEntry))
                {
                    DialogHelper.ShowInfoMessage(Resources.ReadOnlyInfo, "Info");
                    return;
                }

                var filePath = (string)activeDocument.FullName;
                if (string.IsNullOrWhiteSpace(filePath))
                {
                    SaveAs(activeDocument, application, appContext, appEntry);
                }
                else
                {                    
                    // The local save has to happen first because the upload reads the file's bytes
                    // from disk, not from the open document.
                    activeDocument.Save();

                    #region localAttachment
                    // In silent mode the upload runs inline with no progress dialog, and the
                    // confirmation message below is also skipped.
                    if(isSilent)
                    {
                        appEntry = ApiHelper.UpdateAttachment(appContext.UserInfo.Id, appEntry.AttachFileName, appEntry.EId, DocumentHelper.ReadAllBytes(filePath));
                    }
                    else
                    {
                        ThreadHelper.ExecuteAsyncAndShowProgressDialog(null, () =>
                        {
                            appEntry = ApiHelper.UpdateAttachment(appContext.UserInfo.Id, appEntry.AttachFileName, appEntry.EId, DocumentHelper.ReadAllBytes(filePath));
                        });
                    }
                    #endregion

                    // appEntry now holds the entry returned by the upload, so the stamped version
                    // matches the server after this save.
                    AddOrUpdateCustomXmlAndSaveDocument(activeDocument, appEntry, appContext, application);

                    if (!isSilent)
                    {
                        DialogHelper.ShowInfoMessageBoxCheck(Resources.SavedInfo, Resources.SavedInfoCaption);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
            }
        }

        /// <summary>
        /// Returns false when the document has no custom XML parts collection, the entry is null,
        /// or an error occurs. Otherwise it writes the entry id, update time and version and saves
        /// the document.
        /// </summary>
        public static bool AddOrUpdateCustomXmlAndSaveDocument(dynamic document, Entry appEntry, LA_AppContext appContext, ApplicationTypes applicationType)
        {
            try
            {
                dynamic customXmlPart = document.CustomXMLParts;
                if (CheckingHelper.IsNull(customXmlPart))
                {
                    return false;
                }
                if (CheckingHelper.IsNull(appEntry))
                {
                    return false;
                }

                FentaVik fentaVik = new FentaVik { EId = appEntry.EId, UpdatedAt = appEntry.UpdatedAt, Version = appEntry.Version }; 
                XmlHelper.AddOrUpdateFentaVik(customXmlPart, fentaVik);
                // While a PowerPoint presentation is closing, only the XML is updated and the save
                // is skipped; the close flag is cleared so it affects just this one call.
                if (CheckingHelper.IsPowerPoint(applicationType) && appContext.IsBeforeClose)           
                {
                    appContext.IsBeforeClose = false;
                    return true;
                }

                try
                {
                    // The flag makes the before-save handler ignore this save, and the finally
                    // block clears it even when Save throws.
                    appContext.IsSilentSave = true;
                    document.Save();
                }
                finally
                {
                    appContext.IsSilentSave = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
                return false;
            }
        }

        private static void ApplicationSaveLaDocuments(dynamic document, LA_AppContext appContext, Entry appEntry, ApplicationTypes applicationType)
        {
            try
            {                
                FentaVik fentaVik = XmlHelper.GetFentaVik(document);
                // Runs only for a linked document outside a silent save; the user then confirms
                // whether the changes are sent to the server.
                if (!appContext.IsSilentSave && fentaVik != null && !string.IsNullOrEmpty(fentaVik.EId))
                {
                    if (MessageBox.Show(Resources.SaveDocument, Resources.SaveDocumentCaption, 
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        CheckUserId(appContext);
                        if (string.IsNullOrEmpty(fentaVik.EId))
                        {
                            return;
                        }
                        
                        if (CheckingHelper.IsNotNull(appContext.UserInfo))
                        {
                            // The caller's entry is replaced by the server's current entry for the
                            // stored id, so the upload in Save uses the server's id and attachment
                            // file name.
                            appEntry = ApiHelper.GetEntryInfo(appContext.UserInfo.Id, fentaVik.EId);
                            try
                            {
                                // IsSilentSave is held while Save runs, so the before-save events
                                // raised by its document saves return without prompting again.
                                appContext.IsSilentSave = true;
                                Save(document, applicationType, appContext, appEntry);
                            }
                            finally
                            {
                                appContext.IsSilentSave = false;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.CurrentLog.WriteError(ex);
            }
        }
        #endregion
    }
}
