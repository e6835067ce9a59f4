namespace RDMSSystemEngine
{
    using System;
    
    public class user2docgroups
    {
        public long id { get; set; }
        public long user_id { get; set; }
        public long doc_group_id { get; set; }
        public long branch_id { get; set; }
        public Nullable<long> operation_group_id { get; set; }
        public long created { get; set; }
        public Nullable<long> updated { get; set; }
    }
}
