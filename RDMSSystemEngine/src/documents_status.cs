namespace RDMSSystemEngine
{
    using System;
    
    public class documents_status
    {
        public long id { get; set; }
        public Nullable<long> doc_id { get; set; }
        public string archived_by { get; set; }
        public string hash { get; set; }
        public long cid { get; set; }
        public long created { get; set; }
        public long next_check { get; set; }
        public long updated { get; set; }
        public long tries { get; set; }
        public long status { get; set; }
        public byte[] errors { get; set; }
    }
}
