namespace RDMSSystemEngine
{
    public class usergroup2usergrop
    {
        public long id { get; set; }
        public long UserGroup_id { get; set; }
        public long UserGroupOperations_id { get; set; }
    }
}
