/*
 * Classification level row; lvl_nr sets its order among the levels.
 */
namespace RDMSSystemEngine
{
    using System;
    
    public class classificationlevel
    {
        public long id { get; set; }
        public string name { get; set; }
        public long lvl_nr { get; set; }
    }
}
