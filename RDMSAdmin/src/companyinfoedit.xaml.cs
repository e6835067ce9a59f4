/*
 * Edits or creates a company record, together with the folder that holds its documents and the
 * network credentials used to reach that folder. CollectInfo loads the chosen company, its storage
 * mode and location, and its stored credentials into the form. Text edits, the browse dialog and
 * the check button then re-run ValidateCompanyDetails, which checks the name and test-writes the
 * storage folder under the entered credentials before enabling Save. The save handler can migrate
 * documents from the old folder to the new one under those credentials, then writes the company
 * and credentials through DbMethods and reports progress through the OnSavingStarted, OnSaved and
 * OnSavingError events. oldStorageLocation and newStorageLocation carry a folder change from
 * editing through to saving.
 */
using RDMSSystemEngine;
using RDMSSystemEngine.Classes;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.Principal;


namespace RDMSAdmin
{
    /// <summary>
    /// Interaction logic for CompanyInfoEdit.xaml
    /// </summary>
    public partial class CompanyInfoEdit : UserControl
    {
        /// <summary>
        /// Company being edited; when it is null, saving adds a new company instead of updating
        /// one.
        /// </summary>
        public company selectedCompany;
        /// <summary>
        /// Set by ValidateCompanyDetails: true only when the trimmed name is non-blank and not
        /// already used.
        /// </summary>
        bool companyInfoFormValidated;
        public event EventHandler OnSaved;
        public event EventHandler OnSavingStarted;
        public event EventHandler OnSavingError;
        /// <summary>
        /// When true, the duplicate-name check compares against every company, selectedCompany's
        /// own row included.
        /// </summary>
        bool isNew;
        /// <summary>
        /// Result of the last folder access test; it is only consulted in network file mode (see
        /// networkCredentialsVaidated).
        /// </summary>
        bool credentialsValidated;
        public CompanyInfoEdit()
        {
            InitializeComponent();
            // Network is the starting mode; CollectInfo re-checks it for Network companies and
            // leaves it unchanged for Api ones.
            rbFileModeNetwork.IsChecked = true;
            Utilities.SetLanguageDictionary(this, AdminGlobal.dict);
        }

        /// <summary>
        /// Loads a company into the form. A null path or company clears the name and loads nothing
        /// else, so a later save adds a new company.
        /// </summary>
        public void CollectInfo(ClickedItemPath path, bool newCompany = false)
        {
           
            selectedCompany = path?.Company;
            isNew = newCompany;
            txtCompName.Focus();
            txtCompName.Text = selectedCompany?.name;
            if (selectedCompany != null)
            {
                {
                    string fileBaseLocation = null;
                    // GetStorageMode also fills fileBaseLocation through the ref argument with the
                    // company's stored folder.
                    Enums.FileMode companyStorageMode = DbMethods.GetStorageMode(ref fileBaseLocation, selectedCompany);
                    switch (companyStorageMode)
                    {
                        case Enums.FileMode.Network:
                            rbFileModeNetwork.IsChecked = true;
                            break;
                        case Enums.FileMode.Api:
                            break;
                    }
                    // Without a stored folder, a fixed default folder is shown. Relative paths are
                    // expanded against the process's current directory, so old and new locations
                    // are compared as full paths.
                    this.fileBaseLocation.Text = fileBaseLocation ?? @"C:\RalleLiaStorage";
                    if(!Path.IsPathRooted(this.fileBaseLocation.Text))
                    {
                        this.fileBaseLocation.Text = Path.GetFullPath(this.fileBaseLocation.Text);
                    }
                    // Any location recorded while the text was being filled is discarded here, so
                    // loading alone never counts as a change of location.
                    oldStorageLocation = this.fileBaseLocation.Text;
                    newStorageLocation = null;
                    // Credentials are stored per company as labelled settings rows; a missing row
                    // leaves its field empty. The stored password is decrypted for display.
                    List<companysetting> credentials = Global.RdmsContext.companysettings.Where(p => p.company_id == selectedCompany.id).ToList();
                    var networkUserElement = credentials.Where(p => p.label == "NetworkUser").FirstOrDefault();
                    var networkPasswordElement = credentials.Where(p => p.label == "NetworkPassword").FirstOrDefault();
                    networkUser.Text = networkUserElement != null ? networkUserElement.value : string.Empty;
                    networkPassword.Password = networkPasswordElement != null ? SecuredString.Decrypt(networkPasswordElement.value, "<encryption-key>") : string.Empty;
                }
            }
        }

        /// <summary>
        /// Saves only when the name and network checks pass. For an existing company whose folder
        /// changed, it first offers to migrate the documents.
        /// </summary>
        private void btnSaveCompany_Click(object sender, RoutedEventArgs e)
        {
            // The started event carries the status message as its sender.
            OnSavingStarted?.Invoke("Se salvează compania " + txtCompName.Text, EventArgs.Empty);
           
            company company;
            if (selectedCompany == null)
            {
                company = new company();
            }
            else
            {
                company = selectedCompany;
            }

            // Name before editing, used by the audit entry to record the old and new names.
            string iniName = company.name;
            #region only RalleLia
            if (!Path.IsPathRooted(fileBaseLocation.Text))
            {
                fileBaseLocation.Text = Path.GetFullPath(fileBaseLocation.Text);
            }
            #endregion
            // Re-validating refreshes both flags from the current input, including a fresh folder
            // access test.
            ValidateCompanyDetails(null, null);

            if (companyInfoFormValidated && networkCredentialsVaidated())
            {
                
                Enums.FileMode fileMode = rbFileModeAPI.IsChecked.Value ? Enums.FileMode.Api : Enums.FileMode.Network;
                // In Api mode no folder is stored, so storageFolder is null.
                string storageFolder = fileMode == Enums.FileMode.Api ? null : fileBaseLocation.Text;
                company.name = txtCompName.Text;
                // Tri-state result: null is reported as a database error, true raises OnSaved, and
                // false ends silently, as after a failed migration.
                bool? addUpdateResult = false;

                
                if (selectedCompany != null)
                {
                    #region storage location changed -> migrate documents or leave them for manual migration
                    //messagebox Yes/No to move documents to new location
                    if (newStorageLocation != null)
                    {
                        OnTopInfoWindow.AddMessage("Alegeţi NU pentru a face migrarea manual");

                        if (OnTopInfoWindow.Show("Doriţi migrarea documentelor la noua locaţie?", MessageBoxButton.YesNo, null, true) == MessageBoxResult.Yes)
                        {
                            OnTopInfoWindow.Show("Migrare documente în curs de desfăşurare...",null,null, false);
                            // Copy and delete run under the entered network credentials, as
                            // CheckNetworkAccess checked them. Documents are copied first and the
                            // old folder is only emptied after every file copied; a failed copy
                            // leaves both folders and skips the update, so the company keeps
                            // pointing at the old location.
                            IntPtr token = IntPtr.Zero;
                            // When LogonUser fails, the using statement gets null and the copy
                            // runs as the current user.
                            using (LogonUser(networkUser.Text, newStorageLocation, networkPassword.Password,
                                LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token) ? WindowsIdentity.Impersonate(token) : null)
                            {
                                if (!CopyFolder(oldStorageLocation, newStorageLocation))
                                {
                                    OnTopInfoWindow.Show("'" + newStorageLocation + "'\nnu este accesibil.\nVerificaţi Calea şi drepturile de acces", MessageBoxButton.OK);
                                }
                                else
                                {
                                    try
                                    {
                                        // The recursive delete empties the old folder but keeps
                                        // the folder itself, because DeleteDirectory never removes
                                        // depth 0. Delete errors are shown only under a debugger
                                        // and do not stop the save.
                                        DeleteDirectory(oldStorageLocation, true);
                                    }
                                    catch (Exception x)
                                    {
                                        if (System.Diagnostics.Debugger.IsAttached)
                                            System.Windows.MessageBox.Show(x.Message);
                                    }
                                    addUpdateResult = true;
                                }
                            }
                            CloseHandle(token);
                            OnTopInfoWindow.Close();


                        }
                        else
                        {
                            // Declining migration still saves the new location; the documents stay
                            // in the old folder.
                            OnTopInfoWindow.Show("Documentele din RalleLia vor fi disponibile \ndoar după migrarea manuală\n", MessageBoxButton.OK);
                            addUpdateResult = true;

                        }

                    }
                    else
                        addUpdateResult = true;
                    #endregion

                    // The update audit entry is written before the database update and regardless
                    // of the migration outcome. Old and new names are passed only when the name
                    // changed.
                    AuditManager.AddAuditEntry(Enums.AuditOperationOn.Companies, Enums.AuditOperationTypes.Update, company.id, 0, 0, iniName, iniName != txtCompName.Text ? iniName : null,
                    iniName != txtCompName.Text ? txtCompName.Text : null, null);

                    if (addUpdateResult.Value)
                    {
                         addUpdateResult = DbMethods.UpdateCompany(company, fileMode, storageFolder);
                         DbMethods.SetNetworkCredentials(company.id, networkUser.Text, SecuredString.Encrypt(networkPassword.Password, "<encryption-key>"));
                        // The entered folder becomes the baseline for the next save.
                        oldStorageLocation = newStorageLocation ?? oldStorageLocation;
                        newStorageLocation = null;
                    }
                }
                else
                {
                    // A new company has no old folder, so it is added directly and its credentials
                    // are stored under company.id.
                    addUpdateResult = DbMethods.AddCompany(company, fileMode, storageFolder);
                   DbMethods.SetNetworkCredentials(company.id, networkUser.Text, SecuredString.Encrypt(networkPassword.Password, "<encryption-key>"));
                }

                if (addUpdateResult == null)
                {
                    OnSavingError?.Invoke(null, EventArgs.Empty);
                    ShowDatabaseErrorMessage();
                }
                else if (addUpdateResult.Value)
                {
                    OnSaved?.Invoke(company, EventArgs.Empty);
                }
            }
            // Closes any progress window on every path, including when validation failed.
            OnTopInfoWindow.Close();
        }

        /// <summary>
        /// Recursively copies files, overwriting existing ones. A missing source counts as success
        /// (nothing to migrate); a folder that cannot be created or any file copy failure aborts
        /// and returns false, possibly after a partial copy.
        /// </summary>
        private static bool CopyFolder(string sourceFolder, string destFolder)
        {
            if (Directory.Exists(sourceFolder))
            {
                if (!Directory.Exists(destFolder))
                {
                    try
                    {
                        Directory.CreateDirectory(destFolder);
                    }
                    catch
                    {
                        return false;
                    }
                }
                string[] files = Directory.GetFiles(sourceFolder);
                foreach (string file in files)
                {
                    try
                    {
                        string name = Path.GetFileName(file);
                        string dest = Path.Combine(destFolder, name);
                        var destFileInfo = new FileInfo(dest);
                        if (destFileInfo.Exists)
                        {
                            // A read-only destination file would make the overwrite fail, so its
                            // flag is cleared first.
                            destFileInfo.IsReadOnly = false;
                        }
                        File.Copy(file, dest, true);
                    }
                    catch
                    {
                        return false;
                    }
                }
                string[] folders = Directory.GetDirectories(sourceFolder);
                foreach (string folder in folders)
                {
                    string name = Path.GetFileName(folder);
                    string dest = Path.Combine(destFolder, name);
                    // Subfolders are copied depth-first, and the first failure stops the whole
                    // copy.
                    if (!CopyFolder(folder, dest))
                    {
                        return false;
                    }
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Deletes only the files directly inside path; the folder itself is kept.
        /// </summary>
        public static void DeleteDirectory(string path)
        {
            DeleteDirectory(path, false);
        }
        /// <summary>
        /// depth is the recursion level, and only folders below the top (depth above 0) are
        /// removed. Example: DeleteDirectory(root, true) on root\a\b.txt deletes b.txt, then a at
        /// depth 1, and leaves root empty.
        /// </summary>
        public static void DeleteDirectory(string path, bool recursive, int depth=0)
        {
            if (recursive)
            {

                var subfolders = Directory.GetDirectories(path);
                foreach (var s in subfolders)
                {
                    DeleteDirectory(s, recursive, depth+1);
                }
            }
            var files = Directory.GetFiles(path);
            foreach (var f in files)
            {
                var attr = File.GetAttributes(f);
                // XOR flips only the ReadOnly bit, which is known to be set here, so it clears the
                // bit.
                if ((attr & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                    File.SetAttributes(f, attr ^ FileAttributes.ReadOnly);
                File.Delete(f);
            }
            // A folder that cannot be removed is silently kept.
            try
            {
                if (depth > 0) //can't delete root
                    Directory.Delete(path);
            }
            catch (Exception)
            {

                
            }
        }

      
        /// <summary>
        /// Sets both validation flags and enables Save only when the name is valid and the network
        /// check passes.
        /// </summary>
        private void ValidateCompanyDetails(object sender, TextChangedEventArgs e)
        {
            #region validate company OR license info

            if (string.IsNullOrEmpty(txtCompName.Text.Trim()))
            {
                txtCompErr.Text = " *";
                companyInfoFormValidated = false;
            }
            else
            {
                txtCompErr.Text = string.Empty;
                companyInfoFormValidated = true;
                List<company> companyList = DbMap.Company;
                // When editing, the company's own row is excluded, so keeping an unchanged name
                // isn't flagged. Only the input is trimmed; stored names are compared as they are.
                if (companyList.Where(p => isNew || (selectedCompany != null ? (p.id != selectedCompany.id) : true)).Select(p => p.name).Contains(txtCompName.Text.Trim()))
                {
                    txtCompErr.Text = (string)Resources["msgDuplicate"];
                    companyInfoFormValidated = false;
                }
                else
                {
                    txtCompErr.Text = string.Empty;
                    companyInfoFormValidated = true;
                }
            }
            #endregion
            // Runs the logon and the test-folder write on every call. It also overwrites any
            // result set by checkNetwork_Click, using the folder text box.
            credentialsValidated = CheckNetworkAccess();
            if (companyInfoFormValidated && networkCredentialsVaidated())
            {
                btnSaveCompany.IsEnabled = true;
            }
            else
            {
                btnSaveCompany.IsEnabled = false;
            }
        }

        /// <summary>
        /// Credentials only matter in network mode; in any other mode this returns true.
        /// </summary>
        private bool networkCredentialsVaidated()
        {
            return !rbFileModeNetwork.IsChecked.Value || credentialsValidated;
        }

        private void ShowDatabaseErrorMessage()
        {
            OnTopInfoWindow.Show((string)Resources["admin_DbError"], MessageBoxButton.OK, Window.GetWindow(this));
        }
        /// <summary>
        /// With a DockPanel sender, it only shows a notice and leaves the form unchanged; otherwise
        /// it shows the network fields and re-validates.
        /// </summary>
        private void rbFileModeAPI_Checked(object sender, RoutedEventArgs e)
        {
            if (sender is DockPanel)
            {
                OnTopInfoWindow.Show("Această funcţionalitate nu este disponibilă\nîn versiunea Lite", MessageBoxButton.OK);
                return;
            }
            networkSpecific.Visibility = Visibility.Visible;
            toHide.Visibility = Visibility.Visible;
            ValidateCompanyDetails(null, null);
        }

        private void browseButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog();

            var type = dialog.GetType();
            var field = type.GetField("rootFolder", System.Reflection.BindingFlags.NonPublic
               | System.Reflection.BindingFlags.Instance);

            // The dialog opens at the folder already entered, if there is one.
            if (!string.IsNullOrEmpty(fileBaseLocation.Text.Trim()))
            {
                dialog.SelectedPath = fileBaseLocation.Text.Trim();
            }


            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                fileBaseLocation.Text = dialog.SelectedPath;
                // Browsing marks the chosen folder as the new location and tests access to it at
                // once, passing the path as the sender.
                newStorageLocation = dialog.SelectedPath;
                checkNetwork_Click(dialog.SelectedPath, null);
            }
        }

        private void checkNetwork_Click(object sender, RoutedEventArgs e)
        {
            // sender is a string only when called from browseButton_Click; for a real button
            // click, loc is null and the folder text box is tested.
            string loc = sender as string;
            if (CheckNetworkAccess(loc))
            {
                credentialsValidated = true;
            }
            else
            {
                credentialsValidated = false;
                OnTopInfoWindow.Show("'" + fileBaseLocation.Text + "'\nnu este accesibil.\nVerificaţi Calea şi drepturile de acces", MessageBoxButton.OK);
            }
            ValidateCompanyDetails(null, null);
        }

        /// <summary>
        /// Logs on with the entered user and password as new credentials, which Windows uses only
        /// for outbound network access, passing the path in the domain argument. It then
        /// impersonates the token and creates and removes a test subfolder. Any exception returns
        /// false.
        /// </summary>
        private bool CheckNetworkAccess(string location=null)
        {
            try
            {
                IntPtr token = IntPtr.Zero;
                if (location != null)
                    if (!LogonUser(networkUser.Text, location, networkPassword.Password,
                        LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token))
                        return false;
                if (location == null)
                    if (!LogonUser(networkUser.Text, fileBaseLocation.Text, networkPassword.Password,
                        LOGON32_LOGON_NEW_CREDENTIALS, LOGON32_PROVIDER_DEFAULT, ref token))
                        return false;
                // The write test always targets the folder in the text box; location only feeds
                // the logon.
                WindowsIdentity newId = new WindowsIdentity(token);
                WindowsImpersonationContext impersonatedUser = newId.Impersonate();
                try
                {
                    // If the folder did not exist, creating the test subfolder creates it too, so
                    // it is removed afterwards and the check leaves nothing behind.
                    bool deleteOnError = !Directory.Exists(fileBaseLocation.Text);
                    Directory.CreateDirectory(fileBaseLocation.Text + @"\testdirectory");
                    Directory.Delete(fileBaseLocation.Text + @"\testdirectory");
                    if (deleteOnError)
                        Directory.Delete(fileBaseLocation.Text);
                }
                finally
                {
                    // Restores the caller's identity even when the directory test throws.
                    impersonatedUser.Undo();
                }
                return true;
            }
            catch(Exception)
            {
                return false;
            }

        }

        [DllImport("advapi32.dll", SetLastError = true)]
        private static extern bool LogonUser(string lpszUsername, string lpszDomain, string lpszPassword, int dwLogonType, int dwLogonProvider, ref IntPtr phToken);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Win32 values passed to LogonUser for the logon type and provider.
        /// </summary>
        static int LOGON32_LOGON_NEW_CREDENTIALS = 9;
        static int LOGON32_PROVIDER_DEFAULT = 0;
        /// <summary>
        /// Folder the documents currently live in; set on load and after each update save.
        /// </summary>
        private string oldStorageLocation;
        /// <summary>
        /// Non-null once the folder is edited or browsed; a non-null value triggers the migration
        /// prompt on save.
        /// </summary>
        private string newStorageLocation;

        private void fileBaseLocation_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Every edit counts as a new location, even one that types the old value back.
            newStorageLocation = fileBaseLocation.Text;
            
            ValidateCompanyDetails(sender, e);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            txtCompName.Focus();
        }
    }
}
