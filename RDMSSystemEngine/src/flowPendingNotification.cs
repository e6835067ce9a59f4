namespace RDMSSystemEngine
{
    using System;
    
    public class flowPendingNotification
    {
        public long id { get; set; }
        public long documentId { get; set; }
        public string flowId { get; set; }
        public string stepId { get; set; }
        public string flowName { get; set; }
        public string stepName { get; set; }
        public Nullable<System.DateTime> notificationDateTime { get; set; }
    }
}
