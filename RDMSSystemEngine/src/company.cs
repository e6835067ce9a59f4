/*
 * Company row, id and name, listed under the admin tree's companies root.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class company
    {
        public long id { get; set; }
        public string name { get; set; }
    }
}
