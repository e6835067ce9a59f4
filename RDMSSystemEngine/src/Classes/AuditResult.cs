/*
 * Turns one stored audit row into display values, and all the work happens in the constructor. It
 * copies fields from the row and uses TranslateOperationOn and TranslateOperationType to turn the
 * numeric operation_on and operation_type codes into Romanian labels. It converts the Unix
 * timestamp into Date and a "dd.MM.yyyy HH:mm" string. It then builds OperationFullDescription
 * from those labels, a preposition chosen by operation type, the new value and the operation
 * detail. AuditManager builds one of these for each row it reads and sorts the results by Date.
 */
using System;
using System.Linq;


namespace RDMSSystemEngine.Classes
{
    /// <summary>
    /// A read-only view of one audit row, with the labels and a full sentence in Romanian.
    /// </summary>
    public class AuditResult
    {
        /// <summary>
        /// Holds the row by reference, and Entry returns that same object. Changing the row later
        /// does not update the strings already worked out from it.
        /// </summary>
        audit entry;
        public audit Entry { get { return entry; } }

        /// <summary>
        /// Only CompanyName and BranchName have public setters, so callers can replace the names
        /// copied from the row. The other values are fixed once the constructor ends.
        /// </summary>
        public string CompanyName { get; set; }
        public string BranchName { get; set; }
        public string UserName { get; private set; }
        public string OperationFullDescription { get; private set; }
        public string OperationOn { get; private set; }
        public string OperationOnProperty { get; private set; }
        public string OperationType { get; private set; }
        public string OperationDetail { get; private set; }
        public string DateString { get; private set; }
        public DateTime Date { get; private set; }

        public AuditResult(audit _entry)
        {
            entry = _entry;

            // Uses the name stored on the row when it was written, not the user's current name.
            UserName = Entry.user_name;

            // A null code and a code not in the list both give "Altele".
            OperationOn = TranslateOperationOn(Entry.operation_on);

            OperationType = TranslateOperationType(entry.operation_type);

            OperationOnProperty = Entry.operation_on_property;

            OperationDetail = Entry.operation_detail;

            // Assumes every row has a timestamp. A null one throws here.
            Date = (Time.ToDateTime(Entry.timestamp)).Value; DateString = Date.ToString("dd.MM.yyyy HH:mm");

            // For rows written by AuditManager with no company, CompanyName is null. With no
            // branch, BranchName is an empty string instead.
            CompanyName = Entry.company_name;

            BranchName = Entry.branch_name;

            // The switch below reads operation_type.Value directly, so a row with a null
            // operation_type throws here. TranslateOperationType, by contrast, accepts null.
            string IN = string.Empty;

            // Picks the preposition that joins the action to its target ("în", "din", "pentru").
            // Operation types not listed here get none.
            switch ((Enums.AuditOperationTypes)Entry.operation_type.Value)
            {
                case Enums.AuditOperationTypes.Create:
                case Enums.AuditOperationTypes.SignIn:
                case Enums.AuditOperationTypes.Attach:
                case Enums.AuditOperationTypes.InvalidSignIn:
                    IN = " în ";
                    break;                                                                                  

                case Enums.AuditOperationTypes.Update:
                case Enums.AuditOperationTypes.Delete:
                case Enums.AuditOperationTypes.SignOut:
                case Enums.AuditOperationTypes.Unattach:
                    IN = " din ";
                    break;

                case Enums.AuditOperationTypes.Activate:
                case Enums.AuditOperationTypes.Deactivate:
                case Enums.AuditOperationTypes.WorkFlowStepDone:
                    IN = " pentru ";
                    break;
            }
            
            // Any non-null new_value is added, whatever the operation type, and it has a space on
            // each side. For example, "Raport2" gives ' (Denumire nouă: "Raport2") '. This text is
            // used only in the general sentence format.
            string renamed = Entry.new_value != null ? " (Denumire nouă: \"" + Entry.new_value + "\") " : String.Empty;

            // Stays empty when operation_detail is null. It is used only in the general sentence
            // format, not in the user or workflow format.
            string operationLinkedTo = string.Empty;

            // Example: an Update row with detail "Dosar" gets ' din  "Dosar"', with a double space
            // because IN already ends in a space. A detail "Dosar (vechi)" contains a parenthesis,
            // so its quotes are removed and it gives ' din  Dosar (vechi)'.
            if (Entry.operation_detail != null)
            {
                // Sign and Archive rows show the detail in parentheses instead of after the
                // preposition.
                if (Entry.operation_type == (long)Enums.AuditOperationTypes.Sign || Entry.operation_type == (long)Enums.AuditOperationTypes.Archive)
                {
                    // Example: a detail of "v2" gives " (v2)", with no preposition even if IN was
                    // set.
                    operationLinkedTo = " (" + Entry.operation_detail + ")";
                }
                else
                {
                    // If the detail already has parentheses, the quotes are removed so it is not
                    // wrapped twice.
                    operationLinkedTo = IN + " \"" + Entry.operation_detail + "\""; operationLinkedTo = operationLinkedTo.Contains("(") ? operationLinkedTo.Replace("\"", string.Empty) : operationLinkedTo;
                }
            }

            // These operation types produce a sentence starting with "Utilizator" and the
            // property name, with no leading "A ".
            bool isUserOp = Entry.operation_type == (long)Enums.AuditOperationTypes.Sign || Entry.operation_type == (long)Enums.AuditOperationTypes.SignIn || Entry.operation_type == (long)Enums.AuditOperationTypes.SignOut || Entry.operation_type == (long)Enums.AuditOperationTypes.InvalidSignIn;

            // The user and workflow types use the first format. It appends OperationDetail
            // directly, so renamed and operationLinkedTo are not used there. Every other type
            // falls through to the general format. Example: an Update on Documents with property
            // "Raport", new value "Raport2" and detail "Dosar" gives 'A Modificat Documentul
            // "Raport" (Denumire nouă: "Raport2")  din  "Dosar"'.
            if(Entry.operation_type == (long)Enums.AuditOperationTypes.WorkFlowStepDone || isUserOp)
            {
                // Example: WorkFlowStepDone on Documents with property "Verificare" and detail
                // "D1" gives 'A finalizat pasul "Verificare" pentru Documentul "D1"'. For the user
                // types, the leading "A " is left out and IN follows the closing quote with no
                // space added.
                OperationFullDescription = string.Format(@"{0}{1} {2}{3}{4}{5}", isUserOp ? "" : "A ", OperationType, isUserOp ? "Utilizator \"" + OperationOnProperty + "\"" : "\"" + OperationOnProperty + "\"", IN, OperationOn, OperationDetail != null ? " \"" + OperationDetail + "\"" : "");
            }
            else
                OperationFullDescription = string.Format("A {0} {1} \"{2}\"{3}{4}", OperationType, OperationOn, OperationOnProperty, renamed, operationLinkedTo);
        }

        /// <summary>
        /// Returns the Romanian noun used as the target of the sentence. Null and any value without
        /// a case both give "Altele".
        /// </summary>
        private string TranslateOperationOn(long? operationOn)
        {
            if (operationOn != null)
            {
                switch ((Enums.AuditOperationOn)operationOn.Value)
                {
                    case Enums.AuditOperationOn.Companies:
                        return "Compania";

                    case Enums.AuditOperationOn.CompaniesStorageMode:
                        return "Tip stocare documente";

                    case Enums.AuditOperationOn.Branches:
                        return "Filiala";

                    case Enums.AuditOperationOn.UserGroups:
                        return "Grup utilizatori";

                    case Enums.AuditOperationOn.UserGroupsAssignment:
                        return "Atasat Grupul de utilizatori";

                    case Enums.AuditOperationOn.UserGroupOperations:
                        return "Operatii pe grupul de utilizatori";

                    case Enums.AuditOperationOn.Repositories:
                        return "Depozitar";

                    case Enums.AuditOperationOn.ClasificationLevels:
                        return "Nivelul de clasificare";

                    case Enums.AuditOperationOn.Users:
                        return "Utilizatorul";

                    case Enums.AuditOperationOn.DocumentTypes:
                        return "Tipul de document";

                    case Enums.AuditOperationOn.DocumentTypesMeta:
                        return "Proprietăţi tip de document";

                    case Enums.AuditOperationOn.DocumentGroups:
                        return "Grupul de documente";

                    case Enums.AuditOperationOn.DocumentGroupsUserAssignment:
                        return "Ataşat utilizator la grupul de documente";

                    case Enums.AuditOperationOn.OperationRight:
                        return "dreptul de";

                    case Enums.AuditOperationOn.Documents:
                        return "Documentul";

                    case Enums.AuditOperationOn.AdminAppLogin:
                        return "RRalleLia Administrator";

                    case Enums.AuditOperationOn.ClientAppLogin:
                        return "RRalleLia Lite Client";

                    default:
                        return "Altele";
                }
                    
            }
            
            return "Altele";
        }

        /// <summary>
        /// The label returned here becomes OperationType. In the general format it is the word
        /// right after "A ".
        /// </summary>
        private string TranslateOperationType(long? operationType)
        {
            if (operationType != null)
            {
                switch ((Enums.AuditOperationTypes)operationType.Value)
                {
                    case Enums.AuditOperationTypes.Create:
                        return "Creat";

                    case Enums.AuditOperationTypes.Update:
                        return "Modificat";

                    case Enums.AuditOperationTypes.Delete:
                        return "Şters";

                    case Enums.AuditOperationTypes.Export:
                        return "Exportat";

                    case Enums.AuditOperationTypes.Lock:
                        return "Blocat pentru modificare";

                    case Enums.AuditOperationTypes.Unlock:
                        return "Deblocat pentru modificare";

                    case Enums.AuditOperationTypes.Sign:
                        return "Semnat";

                    case Enums.AuditOperationTypes.Archive:
                        return "Arhivat";
                    case Enums.AuditOperationTypes.ViewDocument:
                        return "Vizualizat";
                    case Enums.AuditOperationTypes.SignIn:
                        return "Autentificare";

                    case Enums.AuditOperationTypes.SignOut:
                        return "Deconectare";

                    case Enums.AuditOperationTypes.InvalidSignIn:
                        return "Autentificare invalidă";

                    case Enums.AuditOperationTypes.Attach:
                        return "Ataşat";

                    case Enums.AuditOperationTypes.Unattach:
                        return "Detaşat";

                    // These three labels are lowercase, unlike the rest, and read as the
                    // continuation of "A " in the sentence.
                    case Enums.AuditOperationTypes.Activate:
                        return "activat";

                    case Enums.AuditOperationTypes.Deactivate:
                        return "dezactivat";

                    case Enums.AuditOperationTypes.WorkFlowStepDone:
                        return "finalizat pasul";

                    default:
                        // Unknown types fall back to the enum name, or to the number itself if it
                        // is undefined.
                        return ((Enums.AuditOperationTypes)operationType.Value).ToString();
                }
            }

            return "Altele";
        }
    }
}
