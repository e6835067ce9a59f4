namespace RDMSSystemEngine
{
    using System;
    
    /// <summary>
    /// One row marks doc_id as being in edit by user_id.
    /// </summary>
    public class documentslockstate
    {
        public long id { get; set; }
        public long doc_id { get; set; }
        public long user_id { get; set; }
    }
}
