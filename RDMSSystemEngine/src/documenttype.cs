namespace RDMSSystemEngine
{
    using System;
    
    public class documenttype
    {
        public long id { get; set; }
        public string name { get; set; }
        public long created { get; set; }
        public Nullable<long> updated { get; set; }
    }
}
