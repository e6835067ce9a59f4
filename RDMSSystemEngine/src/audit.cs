/*
 * Holds one row of the audit table, filled by AuditManager.addAuditEntry and read back by its
 * queries.
 */
using RDMSSystemEngine;
using System;



namespace RDMSSystemEngine
{
    public class audit
    {
        public long id { get; set; }
        public Nullable<long> company_id { get; set; }
        public string company_name { get; set; }
        public Nullable<long> branch_id { get; set; }
        public string branch_name { get; set; }
        public Nullable<long> document_id { get; set; }
        public long user_id { get; set; }
        public string user_name { get; set; }
        /// <summary>
        /// Holds an Enums.AuditOperationOn value cast to long, which GetAuditEvents compares with
        /// the login values.
        /// </summary>
        public Nullable<long> operation_on { get; set; }
        public Nullable<long> operation_type { get; set; }
        public string old_value { get; set; }
        public string new_value { get; set; }
        public string operation_on_property { get; set; }
        public string operation_detail { get; set; }
        public string logged_in_windows_user { get; set; }
        public string application_user { get; set; }
        public string computer_ip { get; set; }
        public string public_ip { get; set; }
        /// <summary>
        /// Set from Time.ToUnixTimestamp(DateTime.Now) when the entry is queued; the queries
        /// range-filter and order on it.
        /// </summary>
        public Nullable<long> timestamp { get; set; }
    }
}
