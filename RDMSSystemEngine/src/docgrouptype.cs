/*
 * Entity class carrying only its long id key.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class docgrouptype
    {
        public long id { get; set; }
    }
}
