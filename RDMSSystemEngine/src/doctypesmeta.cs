/*
 * Row tying a meta_name to a document type through doc_type_id, with created.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class doctypesmeta
    {
        public long id { get; set; }
        public long doc_type_id { get; set; }
        public string meta_name { get; set; }
        public long created { get; set; }
    }
}
