namespace RDMSSystemEngine
{
    using System;
    
    public class usergroup
    {
        public long id { get; set; }
        public string name { get; set; }
        public long created { get; set; }
        public Nullable<long> updated { get; set; }
    }
}
