using System;

namespace DMSSettings
{
    /// <summary>
    /// The core settings that Global reads from settings.dll (a BinaryFormatter stream of this class).
    /// </summary>
    [Serializable]
    public class Settings
    {
        public string DBDatabase { get; set; }
        public string DBPassword { get; set; }
        public string DBServer { get; set; }
        public string DBUserId { get; set; }
        public string EndPoint1 { get; set; }
        public string EndPoint2 { get; set; }
        public string EndPoint3 { get; set; }
        public string LicenseServer { get; set; }
        public string SphinxPort { get; set; }
    }
}
