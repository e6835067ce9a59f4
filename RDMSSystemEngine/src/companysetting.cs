/*
 * Per-company label and value setting row, which DbMethods upserts by company_id and label.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class companysetting
    {
        public long id { get; set; }
        public long company_id { get; set; }
        public string label { get; set; }
        public string value { get; set; }
    }
}
