/*
 * User account row: login name, the stored password value that VerifyMd5Hash checks at login,
 * admin flags, and the company and branch; super_admin gets every company at login.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class user
    {
        public long id { get; set; }
        public string user_name { get; set; }
        public string password { get; set; }
        public string first_name { get; set; }
        public string last_name { get; set; }
        public long user_group_id { get; set; }
        public bool admin { get; set; }
        public bool super_admin { get; set; }
        public long company_id { get; set; }
        public long branch_id { get; set; }
    }
}
