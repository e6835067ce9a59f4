namespace RDMSSystemEngine
{
    using System;
    
    public class user_2_docGroups
    {
        public long id { get; set; }
        public Nullable<long> user_id { get; set; }
        public Nullable<long> documentGroup_Id { get; set; }
        public Nullable<long> role_id { get; set; }
        public Nullable<long> documentType_is { get; set; }
    }
}
