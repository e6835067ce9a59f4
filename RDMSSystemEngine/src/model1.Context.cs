namespace RDMSSystemEngine
{
    using System;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.EntityClient;
    
    public class Model1Container : DbContext
    {
        static EntityConnectionStringBuilder builder = new EntityConnectionStringBuilder
        {
            Metadata = @"res://*/model1.csdl|
                        res://*/model1.ssdl|
                        res://*/model1.msl",
            Provider = "System.Data.SQLite.EF6",
            ProviderConnectionString = connString
        };

        public Model1Container()
            : base("name=Model1Container")
        {
        }

        public Model1Container(bool useHardCodedConnString)
            : base(builder.ConnectionString)
        {
        }

        public static string connString
        {
            get
            {
                if (System.Diagnostics.Debugger.IsAttached == true)
                {
                    return @"data source='D:\dmsdata.sqlite';";
                }
                else
                {
                    return string.Format(@"data source='{0}';", System.IO.Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "dmsdata.sqlite"));
                }
            }
        }


        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<audit> audits { get; set; }
        public virtual DbSet<classificationlevel> classificationlevels { get; set; }
        public virtual DbSet<company> companies { get; set; }
        public virtual DbSet<companybranch> companybranches { get; set; }
        public virtual DbSet<companysetting> companysettings { get; set; }
        public virtual DbSet<dms_logs> dms_logs { get; set; }
        public virtual DbSet<docgroupmember> docgroupmembers { get; set; }
        public virtual DbSet<docgroup> docgroups { get; set; }
        public virtual DbSet<docgrouptype> docgrouptypes { get; set; }
        public virtual DbSet<doctypesmeta> doctypesmetas { get; set; }
        public virtual DbSet<document> documents { get; set; }
        public virtual DbSet<documents_status> documents_status { get; set; }
        public virtual DbSet<documentslockstate> documentslockstates { get; set; }
        public virtual DbSet<documentsmeta> documentsmetas { get; set; }
        public virtual DbSet<documenttype> documenttypes { get; set; }
        public virtual DbSet<flowPendingNotification> flowPendingNotifications { get; set; }
        public virtual DbSet<flowPendingNotificationUser> flowPendingNotificationUsers { get; set; }
        public virtual DbSet<repository> repositories { get; set; }
        public virtual DbSet<user_2_docGroups> user_2_docGroups { get; set; }
        public virtual DbSet<user2docgroups> user2docgroups { get; set; }
        public virtual DbSet<usergroup2usergrop> usergroup2usergrop { get; set; }
        public virtual DbSet<usergroupoperation> usergroupoperations { get; set; }
        public virtual DbSet<usergroup> usergroups { get; set; }
        public virtual DbSet<user> users { get; set; }
    }
}
