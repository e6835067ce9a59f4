/*
 * Entity class carrying only its long id key.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class dms_logs
    {
        public long id { get; set; }
    }
}
