/*
 * Each public writer stages its changes on the shared Global.RdmsContext, queues audit rows
 * through AuditManager and raises the matching DbMap changed flag, then finishes with the private
 * SaveChanges, which writes the entities and then applies the audit queue. The bool? writers
 * return true on success and null on an exception or a failed audit write; only the login can
 * return false. Per-company settings are label and value rows in companysettings, written through
 * SetSetting and read back by GetStorageMode with the same labels.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using log4net;
using RDMSSystemEngine.Classes;

namespace RDMSSystemEngine
{
    /// <summary>
    /// The writes of the login and of the admin editors, with their audit rows. A database error
    /// is logged and returned as null.
    /// </summary>
    public static class DbMethods
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// These labels key the storage rows that AddCompany and UpdateCompany write and
        /// GetStorageMode reads; renaming one leaves existing rows unread.
        /// </summary>
        private const string StorageModeLabel = "StorageMode";
        private const string StorageFolderLabel = "StorageFolder";

        /// <summary>
        /// Logs the user in: true fills CurrentUser, false for an unknown user or a wrong password.
        /// </summary>
        public static bool? GetUserInformation(string userName, string password, bool clientApp, X509Certificate2 certificate)
        {
            try
            {
                var application = clientApp ? Enums.AuditOperationOn.ClientAppLogin : Enums.AuditOperationOn.AdminAppLogin;
                CurrentUser.LogOff();

                var found = Global.RdmsContext.users.FirstOrDefault(p => p.user_name == userName);
                // An unknown user and a wrong password share one branch and one InvalidSignIn row
                // carrying the typed name, so the result does not tell them apart.
                if (found == null || !Utilities.VerifyMd5Hash(password, found.password))
                {
                    AuditManager.AddAuditEntry(application, Enums.AuditOperationTypes.InvalidSignIn, 0, 0, 0, userName);
                    // The false answer depends on the audit row being written; if ApplyChanges
                    // fails, the caller gets null, the database-error case.
                    return AuditManager.ApplyChanges() ? false : (bool?)null;
                }

                CurrentUser.UserInfo = found;
                CurrentUser.Certificate = certificate;
                // A super_admin is assigned every company; anyone else gets a list holding at most
                // the company whose id equals their company_id.
                CurrentUser.AssignedCompanies = found.super_admin
                    ? Global.RdmsContext.companies.ToList()
                    : Global.RdmsContext.companies.Where(p => p.id == found.company_id).ToList();

                AuditManager.AddAuditEntry(application, Enums.AuditOperationTypes.SignIn, null, null, 0, found.user_name);
                return AuditManager.ApplyChanges() ? true : (bool?)null;
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        public static bool? AddCompany(company company, Enums.FileMode fileMode, string storageFolder)
        {
            try
            {
                Global.RdmsContext.companies.Add(company);
                // The company is saved on its own first so that its store-generated id is set
                // before the settings rows and the audit row use it; the final SaveChanges writes
                // those.
                Global.RdmsContext.SaveChanges();

                SetSetting(company.id, StorageModeLabel, fileMode.ToString());
                SetSetting(company.id, StorageFolderLabel, storageFolder);
                // The new company joins the logged-in user's assigned list at once, without a new
                // login.
                CurrentUser.AssignedCompanies.Add(company);

                AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Create, company.id, 0, 0, company.name);
                DbMap.CompanyChanged = true;
                return SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        public static bool? UpdateCompany(company company, Enums.FileMode fileMode, string storageFolder)
        {
            try
            {
                // The company and both settings go out in the single save below; unlike
                // AddCompany, no audit row is queued here.
                MarkModified(company);
                SetSetting(company.id, StorageModeLabel, fileMode.ToString());
                SetSetting(company.id, StorageFolderLabel, storageFolder);

                DbMap.CompanyChanged = true;
                return SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// The company's storage mode and folder; Network and null when never set.
        /// </summary>
        public static Enums.FileMode GetStorageMode(ref string fileBaseLocation, company company)
        {
            try
            {
                // All settings of the company are read in one query and then searched in memory
                // for the two labels.
                var settings = Global.RdmsContext.companysettings.Where(p => p.company_id == company.id).ToList();
                var mode = settings.FirstOrDefault(p => p.label == StorageModeLabel);
                var folder = settings.FirstOrDefault(p => p.label == StorageFolderLabel);

                fileBaseLocation = folder == null ? null : folder.value;

                Enums.FileMode fileMode;
                // A stored "Local" gives FileMode.Local; a missing row or a value Enum.TryParse
                // cannot read gives Network.
                return mode != null && Enum.TryParse(mode.value, out fileMode) ? fileMode : Enums.FileMode.Network;
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                // On a database error the mode falls back to Network and fileBaseLocation keeps
                // the value it was passed with.
                return Enums.FileMode.Network;
            }
        }

        public static bool? SetNetworkCredentials(long companyId, string user, string encryptedPassword)
        {
            try
            {
                // The password is stored exactly as given, so the caller encrypts it first; a
                // repeated call overwrites both rows rather than adding new ones.
                SetSetting(companyId, "NetworkUser", user);
                SetSetting(companyId, "NetworkPassword", encryptedPassword);
                return SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        public static bool? AddUpdateDeleteDocType(documenttype docType, bool isNew)
        {
            try
            {
                if (isNew)
                {
                    docType.created = Time.ToUnixTimestamp(DateTime.Now);
                    Global.RdmsContext.documenttypes.Add(docType);
                    // The new type is saved alone first so its id is set; its Create audit row
                    // records only the name, with zero ids.
                    Global.RdmsContext.SaveChanges();
                    AuditManager.AddAuditEntry(Enums.AuditOperationOn.DocumentTypes, Enums.AuditOperationTypes.Create, 0, 0, 0, docType.name);
                }
                else
                {
                    // An update stamps updated in Unix seconds and queues no audit row.
                    docType.updated = Time.ToUnixTimestamp(DateTime.Now);
                    MarkModified(docType);
                }

                DbMap.DocumentTypesChanged = true;
                return SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        /// <summary>
        /// Saves every level's name and lvl_nr; a level with id 0 is inserted.
        /// </summary>
        public static bool? UpdateLevels(List<classificationlevel> levels)
        {
            try
            {
                // New levels are picked out before the save, because SaveChanges gives them ids
                // and id 0 would then match none of them. Example: saving Public 1, Internal 2
                // (new), Secret 3 audits only Internal.
                var added = levels.Where(p => p.id == 0).ToList();
                // Every level in the list is written with its current lvl_nr, so a caller that
                // renumbers the whole list moves all of them in one save.
                foreach (var level in levels)
                {
                    if (level.id == 0)
                        Global.RdmsContext.classificationlevels.Add(level);
                    else
                        MarkModified(level);
                }
                Global.RdmsContext.SaveChanges();

                foreach (var level in added)
                    AuditManager.AddAuditEntry(Enums.AuditOperationOn.ClasificationLevels, Enums.AuditOperationTypes.Create, 0, 0, 0, level.name);

                DbMap.ClassificationLevelsChanged = true;
                return SaveChanges();
            }
            catch (Exception ex)
            {
                log.Error(MethodBase.GetCurrentMethod().DeclaringType.Name, ex);
                return null;
            }
        }

        private static void MarkModified(object entity)
        {
            // A detached entity is attached with every property marked modified; an entity the
            // context already tracks keeps its state, and the context's change tracking finds its
            // edits.
            var entry = Global.RdmsContext.Entry(entity);
            if (entry.State == EntityState.Detached)
                entry.State = EntityState.Modified;
        }

        private static void SetSetting(long companyId, string label, string value)
        {
            // Looks the row up by company and label and either adds it or updates its value;
            // nothing is saved here, the caller's SaveChanges writes it.
            var setting = Global.RdmsContext.companysettings.FirstOrDefault(p => p.company_id == companyId && p.label == label);
            if (setting == null)
                Global.RdmsContext.companysettings.Add(new companysetting { company_id = companyId, label = label, value = value });
            else
                setting.value = value;
            DbMap.CompanySettingsChanged = true;
        }

        /// <summary>
        /// Saves the changes, then writes the queued audit rows, the editors' own among them.
        /// </summary>
        private static bool? SaveChanges()
        {
            // A database exception is not caught here, so it reaches the caller's catch and
            // becomes null; a failed audit write also gives null, so this never returns false.
            Global.RdmsContext.SaveChanges();
            return AuditManager.ApplyChanges() ? true : (bool?)null;
        }
    }
}
