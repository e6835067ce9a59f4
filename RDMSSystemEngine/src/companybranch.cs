/*
 * Branch row tied to its company through company_id.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class companybranch
    {
        public long id { get; set; }
        public string name { get; set; }
        public long company_id { get; set; }
    }
}
