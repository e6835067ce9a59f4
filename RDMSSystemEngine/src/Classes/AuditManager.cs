/*
 * Records user actions as audit rows and reads them back for reporting. Callers queue entries with
 * AddAuditEntry, which fills in user, machine, company and branch details from CurrentUser and the
 * database. Entries stay in a static in-memory queue until ApplyChanges adds them to
 * Global.RdmsContext and saves them. The queue is shared by every caller, so one ApplyChanges call
 * writes whatever any code queued since the last successful save or RemoveCurrentEntries.
 * GetAllAuditEvents and GetAuditEvents query stored rows, wrap each in AuditResult and return them
 * newest first, or an empty list when the query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace RDMSSystemEngine.Classes
{
    public static class AuditManager
    {
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Pending entries not yet saved. It is emptied only by a successful ApplyChanges or by
        /// RemoveCurrentEntries, and GetCurrentEnties hands out this same list.
        /// </summary>
        private static List<audit> newEntries = new List<audit>();

        /// <summary>
        /// Add operation to save on save method call.
        /// </summary>
        /// <param name="operationOn">Operation on say folder, document, etc.</param>
        /// <param name="opType">Type of operation update, create, delete, etc.</param>
        /// <param name="companyId">if null will add to the actual company of logged in user</param>
        /// <param name="branchId">if null will add to the actual brach of logged in user</param>
        /// <param name="documentId">if null will not be used</param>
        /// <param name="operationOnName">type of operation name ex: company name</param>
        /// <param name="oldValue">operand</param>
        /// <param name="newValue">operand</param>
        /// <param name="operationLinkedTo">The link of the action</param>
        /// <param name="applyChanges">Whether to save changes as soon as addAuditEntry is called</param>
        public static void AddAuditEntry(
            Enums.AuditOperationOn operationOn, 
            Enums.AuditOperationTypes opType, 
            Nullable<long> companyId, 
            Nullable<long> branchId, 
            Nullable<long> documentId, 
            string operationOnName, 
            string oldValue = null, 
            string newValue = null,
            string operationLinkedTo = null,
            bool applyChanges = false)
        {
            // All exceptions stop here, so a failed audit does not reach the caller; addAuditEntry
            // already logs its own failures.
            try
            {
                addAuditEntry(operationOn, opType, companyId, branchId, documentId, operationOnName, oldValue, newValue, operationLinkedTo, applyChanges);
            }
            catch { }
        }

        private static void addAuditEntry(
            Enums.AuditOperationOn operationOn,
            Enums.AuditOperationTypes opType,
            Nullable<long> companyId,
            Nullable<long> branchId, 
            Nullable<long> documentId,
            string operationOnName,
            string oldValue, 
            string newValue,
            string operationLinkedTo,
            bool applyChanges)
        {
            try
            {
                // Skips no-op changes: an old "A" and a new "A" queue nothing, while both null
                // still queue an entry, as for operations that carry no values.
                if ((oldValue != null || newValue != null) && oldValue == newValue)
                    return;

                // Null means the logged-in user's company, 0 means no company and is stored as
                // null, and any other value is used as given; for example 0 gives null and 7 gives
                // 7.
                Nullable<long> selCompanyId = companyId == null ? CurrentUser.UserInfo.company_id : companyId == 0 ? null : companyId;

                // With no company selected the predicate matches nothing, so company is null.
                var company = Global.RdmsContext.companies.FirstOrDefault(p => selCompanyId != null && p.id == selCompanyId);

                // companyName is null both when no company is selected and when the id has no
                // matching row.
                string companyName = !selCompanyId.HasValue ? null : company == null ? null : company.name;

                Nullable<long> selBranchId = branchId == null ? CurrentUser.UserInfo.branch_id : branchId == 0 ? null : branchId;

                // Without a branch the name stays empty rather than null, so the branch_name ==
                // null clause in GetAuditEvents does not pick up these rows.
                string branchName = string.Empty;

                if (selBranchId != null)
                {
                    var branch = Global.RdmsContext.companybranches.FirstOrDefault(p => p.id == selBranchId);

                    // The name is null only when the selected id has no branch row.
                    branchName = !selBranchId.HasValue ? null : branch == null ? null : branch.name;
                }

                // The user's identity and machine details are captured now, at queue time, not
                // when ApplyChanges saves; a documentId of 0 is stored as null.
                audit entry = new audit()
                {
                    user_id = CurrentUser.UserInfo.id,
                    user_name = CurrentUser.FullUserName,
                    operation_on = (long)operationOn,
                    operation_type = (long)opType,
                    operation_detail = operationLinkedTo,
                    old_value = oldValue,
                    new_value = newValue,
                    operation_on_property = operationOnName,
                    application_user = CurrentUser.ApplicationUser,
                    logged_in_windows_user = CurrentUser.WindowsUser,
                    computer_ip = CurrentUser.ComputerIP,
                    public_ip = CurrentUser.PublicIP,
                    timestamp = Time.ToUnixTimestamp(DateTime.Now),
                    company_id = selCompanyId,
                    company_name = companyName,
                    branch_id = selBranchId,
                    branch_name = branchName,
                    document_id = documentId == 0 ? null : documentId
                };

                // Queued only: nothing reaches the database until ApplyChanges runs, either here
                // or from a later caller.
                newEntries.Add(entry);

                if (applyChanges)
                    ApplyChanges();
            }
            catch (Exception ex)
            {
                // Failures are logged, not thrown; if the error came before the Add, the entry is
                // not queued.
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
            }
        }

        /// <summary>
        /// Writes all queued entries in one save and returns false on failure. On failure the queue
        /// is kept, so the next call will try the same entries again along with any new ones; the
        /// entries leave the shared context, so other saves do not fail on them.
        /// </summary>
        public static bool ApplyChanges()
        {
            bool result = true;

            try
            {
                foreach (var item in newEntries)
                {
                    // Entries are added to the context on each call, and SaveChanges then commits
                    // them together with any other pending changes tracked by the shared context.
                    Global.RdmsContext.audits.Add(item);
                }

                Global.RdmsContext.SaveChanges();

                RemoveCurrentEntries();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);

                foreach (var item in newEntries)
                {
                    Global.RdmsContext.Entry(item).State = System.Data.Entity.EntityState.Detached;
                }

                result = false;
            }

            return result;
        }

        /// <summary>
        /// Drops the most recently queued entry and does nothing on an empty queue; entries already
        /// saved are unaffected.
        /// </summary>
        public static void RemoveLastEntry()
        {
            if(newEntries.Any())
                newEntries.RemoveAt(newEntries.Count - 1);
        }

        public static void RemoveCurrentEntries()
        {
            newEntries.Clear();
        }

        public static bool Any()
        {
            return newEntries.Any();
        }

        /// <summary>
        /// Returns the live queue, not a copy, so changes the caller makes alter what ApplyChanges
        /// will save.
        /// </summary>
        public static List<audit> GetCurrentEnties()
        {
            return newEntries;
        }

        /// <summary>
        /// Loads every stored row, newest timestamp first, and wraps each in AuditResult; on error
        /// it logs and returns an empty list.
        /// </summary>
        public static List<AuditResult> GetAllAuditEvents()
        {
            try
            {
                var result = Global.RdmsContext.audits.OrderByDescending(p => p.timestamp).ToList();

                List<AuditResult> returnValue = new List<AuditResult>();

                foreach (var item in result)
                {
                    returnValue.Add(new AuditResult(item));
                }

                return returnValue;
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);

                return new List<AuditResult>();
            }
        }

        /// <summary>
        /// Returns rows from the start of from's day to the end of to's day, newest first. When
        /// ClientApp is true it returns only login entries, otherwise every other entry, narrowed
        /// by the optional filters. A docId of -1 or less skips the document filter.
        /// </summary>
        public static List<AuditResult> GetAuditEvents(
            DateTime from,
            DateTime to,
            Nullable<long> companyId,
            Nullable<long> branchId,
            Nullable<long> userId,
            bool ClientApp = false,
            long docId = -1)
        {
            try
            {
                // The time of day in from is dropped, so the range starts at midnight.
                long fromTimestamp = Time.ToUnixTimestamp(new DateTime(from.Year, from.Month, from.Day, 00, 00, 00));

                // The +1 makes the upper bound the next midnight, for example 23:59:59 -> 00:00:00
                // of the next day. Because the comparison is <, a row stamped exactly at that
                // midnight belongs to the next day only.
                long toTimestamp = Time.ToUnixTimestamp(new DateTime(to.Year, to.Month, to.Day, 23, 59, 59)) + 1;

                // Both branches build the same query, except that this one keeps only
                // ClientAppLogin and AdminAppLogin rows and the other excludes them.
                if(ClientApp)
                {
                    var clientOperations = new List<long>();

                    clientOperations.Add(Convert.ToInt64(Enums.AuditOperationOn.ClientAppLogin));

                    clientOperations.Add(Convert.ToInt64(Enums.AuditOperationOn.AdminAppLogin));

                    // The query stays deferred: each filter below is added to it, and the database
                    // is read only when the foreach enumerates it.
                    var result = Global.RdmsContext.audits.Where(p => p.timestamp >= fromTimestamp && p.timestamp < toTimestamp && clientOperations.Contains((long)p.operation_on));

                    if (companyId != null)
                    {
                        // Rows with a null company_name pass any company filter. That covers rows
                        // with no company and rows whose company id had no match when they were
                        // queued.
                        result = result.Where(entries => entries.company_id == companyId || entries.company_name == null);
                    }

                    if (branchId != null)
                    {
                        result = result.Where(entries => entries.branch_id == branchId || entries.branch_name == null);
                    }

                    if (userId != null)
                    {
                        // Rows with a null user_name also pass the user filter.
                        result = result.Where(entries => entries.user_id == userId || entries.user_name == null);
                    }

                    if(docId > -1)
                    {
                        result = result.Where(entries => entries.document_id == docId);
                    }

                    List<AuditResult> returnValue = new List<AuditResult>();

                    foreach (var item in result)
                    {
                        returnValue.Add(new AuditResult(item));
                    }

                    // Sorting happens in memory on AuditResult.Date after the rows are loaded.
                    return returnValue.OrderByDescending(p => p.Date).ToList();
                }
                else
                {

                    var clientOperations = new List<long>();

                    clientOperations.Add(Convert.ToInt64(Enums.AuditOperationOn.ClientAppLogin));

                    clientOperations.Add(Convert.ToInt64(Enums.AuditOperationOn.AdminAppLogin));

                    // Same filters as the login branch, applied to every row that is not a login.
                    var result = Global.RdmsContext.audits.Where(p => p.timestamp >= fromTimestamp && p.timestamp < toTimestamp && !clientOperations.Contains((long)p.operation_on));

                    if (companyId != null)
                    {
                        result = result.Where(entries => entries.company_id == companyId || entries.company_name == null);
                    }

                    if (branchId != null)
                    {
                        result = result.Where(entries => entries.branch_id == branchId || entries.branch_name == null);
                    }

                    if (userId != null)
                    {
                        result = result.Where(entries => entries.user_id == userId || entries.user_name == null);
                    }

                    if(docId > -1)
                    {
                        result = result.Where(entries => entries.document_id == docId);
                    }

                    List<AuditResult> returnValue = new List<AuditResult>();

                    foreach (var item in result)
                    {
                        returnValue.Add(new AuditResult(item));
                    }

                    return returnValue.OrderByDescending(p => p.Date).ToList();
                }
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);

                return new List<AuditResult>();
            }
        }
    }
}
