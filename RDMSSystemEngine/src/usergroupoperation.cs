/*
 * Entity class carrying only its long id key.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class usergroupoperation
    {
        public long id { get; set; }
    }
}
