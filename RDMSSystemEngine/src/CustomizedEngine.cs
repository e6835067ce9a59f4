/*
 * Wraps document rows from the database for display and search. DocumentWrapper joins a document
 * with its type name, owner name, edit lock, signature flag and archive status, read through
 * Global.RdmsContext, with the lock holder's name read from DbMap.Users. The constructors that get
 * a document or an id, and GetOrRefreshDocumentDetails, end in FillDetails. FillDetails either
 * fills these fields from the row or, when the row is missing, marks the wrapper as gone.
 * SearchResultCollection holds the wrappers of a search and drops those whose document no longer
 * exists. Several properties are computed from others and carry empty private setters so
 * DataContract serialization accepts them.
 */
using RDMSSystemEngine.Classes.Signitures;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography;
using System.Windows.Interop;
using System.Reflection;
using System.Runtime.Serialization;

namespace RDMSSystemEngine
{
    /// <summary>
    /// Holds only a logger.
    /// </summary>
    public static class LiteDbSearcher
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    /// <summary>
    /// A search result: Collection holds the items to show, while TotalFound and SearchKeyWord are
    /// stored exactly as passed.
    /// </summary>
    public class SearchResultCollection
    {
        public ObservableCollection<DocumentWrapper> Collection { get; set; }
        public Int32 TotalFound;
        public String SearchKeyWord { get; private set; }

        public SearchResultCollection()
        {
            if (Collection == null)
            {
                Collection = new ObservableCollection<DocumentWrapper>();
            }
        }

        public SearchResultCollection(List<DocumentWrapper> collection, Int32 totalFound, String searchKeyWord)
        {
            // Only wrappers whose document still exists are kept, so Collection.Count can be lower
            // than TotalFound. A null list throws.
            Collection = new ObservableCollection<DocumentWrapper>(collection.Where(p => p.DocumentStillExists == true));
            TotalFound = totalFound;
            SearchKeyWord = searchKeyWord;
        }

        /// <summary>
        /// Clears the items only; TotalFound and SearchKeyWord keep their values.
        /// </summary>
        public void EmptyCollection()
        {
            Collection.Clear();
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    [Serializable, DataContract(IsReference = true)]
    public partial class DocumentWrapper
    {
        public long id { get; set; }

        public DateTime CreatedAsDateTime { get; private set; }
        public DateTime? UpdatedAsDateTime { get; private set; }

        public string DocType { get; private set; }

        public string CreatedBy { get; private set; }

        public bool FlowInProgress { get; private set; }

        public bool FlowDone { get; private set; }

        /// <summary>
        /// Maps a three-state flow status onto two flags: null clears both, false marks the flow as
        /// in progress and true marks it as done. The getter reverses this, returning null when
        /// neither flag is set and FlowDone otherwise, so the value read back equals the last value
        /// set.
        /// </summary>
        public bool? FlowStatus
        {
            set
            {

                if (value == null)
                {
                    FlowInProgress = false;
                    FlowDone = false;
                }
                else
                {
                    if (value.Value == false)
                    {
                        FlowInProgress = true;
                        FlowDone = false;
                    }
                    else
                    {
                        if (value.Value == true)
                        {
                            FlowInProgress = false;
                            FlowDone = true;
                        }
                    }
                }
            }

            get
            {
                return FlowInProgress || FlowDone ? FlowDone : (bool?)null;
            }
        }

        public String CreatedDate
        {
            get
            {
                return CreatedAsDateTime.ToString();
            }
        }

        [DataMember]
        public bool IsInEdit { get; set; }

        [DataMember]
        public bool NotInEdit
        {
            get
            {
                return !IsInEdit;
            }
            // DataContractSerializer needs a setter; the value follows IsInEdit.
            private set { }
        }
        [DataMember]
        public string InEditBy { get; set; }
        [DataMember]
        public bool IsSigned { get; set; }

        [DataMember]
        public documents_status ArhiveDocState { get; set; }

        [DataMember]
        public bool ArhivedSuccessfully { get; set; }

        [DataMember]
        public bool ArhiveInProgress { get; set; }

        [DataMember]
        public bool ArhiveError { get; set; }

        /// <summary>
        /// True when the archive status is success, in progress or error. Like NotInEdit, it is
        /// computed, and its setter discards deserialized values.
        /// </summary>
        [DataMember]
        public Boolean Arhived
        {
            get
            {
                return ArhivedSuccessfully || ArhiveInProgress || ArhiveError;
            }
            private set { }
        }

        /// <summary>
        /// Built from the trimmed title, a dot and the lowercased file type, then passed through
        /// ReplaceInvalidFileNameChars with an empty replacement; title " Report " with type "PDF"
        /// gives "Report.pdf" before that step. Null when no document is loaded.
        /// </summary>
        [DataMember]
        public string documentName
        {
            get
            {
                return originalDocument == null ? null : (originalDocument.doc_title.Trim() + "." + originalDocument.file_type.ToLower()).ReplaceInvalidFileNameChars(string.Empty);
            }
            private set { }
        }

        [DataMember]
        public string FileType
        {
            get
            {
                return originalDocument?.file_type;
            }
            private set { }
        }

        public System.Windows.Media.ImageSource docImg { get; set; }

        /// <summary>
        /// Becomes true only when FillDetails receives a document; wrappers without one are left
        /// out of SearchResultCollection.
        /// </summary>
        public Boolean DocumentStillExists { get; set; }
        public Boolean FileIsNotAvailable { get; set; }

        /// <summary>
        /// Uses the lock and archive rows passed in instead of querying for them.
        /// </summary>
        public DocumentWrapper(document _originalDocument, documentslockstate locked, documents_status archiveDocState)
        {
            FillDetails(_originalDocument, locked, archiveDocState);
        }

        /// <summary>
        /// Fills type, author, lock, signature and archive state, looking the lock and the archive
        /// status up by the document's id; true reloads the document from the database first.
        /// </summary>
        public void GetOrRefreshDocumentDetails(bool refresh)
        {
            // A detached entity cannot be reloaded through its entry, so it is fetched again by id
            // and may come back null if the row is gone; a tracked entity is reloaded in place.
            // The lock and status lookups below run even when refresh is false.
            if (refresh && originalDocument != null)
            {
                var entry = Global.RdmsContext.Entry(originalDocument);
                if (entry.State == System.Data.Entity.EntityState.Detached)
                    originalDocument = Global.RdmsContext.documents.FirstOrDefault(p => p.id == id);
                else
                    entry.Reload();
            }

            // Lock and archive rows are matched on doc_id = id, so id must be set before this
            // call.
            var locked = Global.RdmsContext.documentslockstates.FirstOrDefault(p => p.doc_id == id);
            var archiveDocState = Global.RdmsContext.documents_status.FirstOrDefault(p => p.doc_id == id);
            FillDetails(originalDocument, locked, archiveDocState);
        }

        private void FillDetails(document _originalDocument, documentslockstate locked, documents_status archiveDocState)
        {
            // A missing document marks the wrapper as unavailable, but the other fields keep
            // whatever values they had before.
            if (_originalDocument != null)
            {
                id = _originalDocument.id;

                originalDocument = _originalDocument;
                CreatedAsDateTime = Time.ToDateTime(originalDocument.created);
                UpdatedAsDateTime = Time.ToDateTime(originalDocument.updated);
                DocumentStillExists = true;

                // If the type row is missing, DocType keeps its previous value; CreatedBy becomes
                // null when the owner is not found.
                var docTypesFound = Global.RdmsContext.documenttypes.Where(p => p.id == originalDocument.document_type_id).FirstOrDefault();
                if (docTypesFound != null)
                {
                    DocType = docTypesFound.name;
                }

                CreatedBy = Global.RdmsContext.users.Where(p => p.id == originalDocument.owner_user_id).Select(userList => userList.first_name + " " + userList.last_name).FirstOrDefault();

                // Any lock row counts as being in edit, whoever holds it.
                IsInEdit = locked != null;

                InEditBy = locked != null ? DbMap.Users.Where(p => p.id == locked.user_id).Select(user => user.first_name + " " + user.last_name).FirstOrDefault() : string.Empty;

                // A document counts as signed when "P7S" appears anywhere in its stored file name,
                // in any letter case.
                IsSigned = originalDocument.internal_file_name.ToUpper().Contains("P7S");

                // A document with no status row is treated as not archived. The three flags below
                // come from the same status value, so at most one of them is true.
                ArhiveDocState = archiveDocState != null ? archiveDocState : new documents_status { doc_id = id, status = (long)Enums.ArhivedState.NotArchived, archived_by = null };

                ArhivedSuccessfully = ArhiveDocState.status == (long)Enums.ArhivedState.Success;
                ArhiveInProgress = ArhiveDocState.status == (long)Enums.ArhivedState.InProgress;
                ArhiveError = ArhiveDocState.status == (long)Enums.ArhivedState.Error;
            }
            else
            {
                // id here is whatever was set before: 0 for a wrapper built from a null document,
                // or the requested id for one built from an id.
                ArhiveDocState = new documents_status { doc_id = id, status = (long)Enums.ArhivedState.NotArchived, archived_by = null };
                FileIsNotAvailable = true;
                DocumentStillExists = false;
            }
        }

        /// <summary>
        /// Serialized with the wrapper; documentName and FileType read from it.
        /// </summary>
        [DataMember]
        public document originalDocument;

        /// <summary>
        /// A null document leaves only id set to 0, runs no lookups and leaves DocumentStillExists
        /// false.
        /// </summary>
        public DocumentWrapper(document _originalDocument)
        {
            if (_originalDocument != null)
            {
                id = _originalDocument.id;
                originalDocument = _originalDocument;
                // refresh is false, so the given document is used as is, but the lock and archive
                // state are still queried.
                GetOrRefreshDocumentDetails(false);

            }
            else
            {
                id = 0;
            }
        }

        /// <summary>
        /// Loads the row by id and then fills the details. Any exception is logged and swallowed,
        /// leaving the wrapper partly filled. An id with no row reaches FillDetails with null and
        /// marks the wrapper as gone.
        /// </summary>
        public DocumentWrapper(long id)
        {
            try
            {
                this.id = id;
                this.GetOriginalDocument();
                GetOrRefreshDocumentDetails(false);
            }
            catch (Exception e)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, e);
            }
        }

        private void GetOriginalDocument()
        {
            // Queries only when no document is held yet.
            if (originalDocument == null)
            {
                originalDocument = Global.RdmsContext.documents.Where(p => p.id.Equals(id)).FirstOrDefault();
            }
        }

        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

}
