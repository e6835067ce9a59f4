namespace RDMSSystemEngine
{
    using System;
    
    public class flowPendingNotificationUser
    {
        public long id { get; set; }
        public long pendingNotificationID { get; set; }
        public long userID { get; set; }
        public Nullable<System.DateTime> doneDateTime { get; set; }
        public Nullable<bool> done { get; set; }
        public string doneByUser { get; set; }
    }
}
