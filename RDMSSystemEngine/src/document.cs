/*
 * Document row: type, owning user, internal file name, title and file type; created is required,
 * while updated stays null until set.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class document
    {
        public long id { get; set; }
        public long created { get; set; }
        public Nullable<long> updated { get; set; }
        public long document_type_id { get; set; }
        public long owner_user_id { get; set; }
        public string internal_file_name { get; set; }
        public string doc_title { get; set; }
        public string file_type { get; set; }
    }
}
