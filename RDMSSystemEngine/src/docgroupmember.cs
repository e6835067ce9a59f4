/*
 * Entity class carrying only its long id key.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class docgroupmember
    {
        public long id { get; set; }
    }
}
