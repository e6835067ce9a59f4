/*
 * Holds process-wide connection settings and the shared database context. The static constructor
 * runs first: it deserializes a Settings object from settings.dll beside the executing assembly,
 * with SettingsBinder limiting which types may appear, and copies its values into the
 * application's Properties.Settings. Each connection property decrypts its Properties.Settings
 * value on first read and keeps the plain text in a backing field. SaveDbConfiguration works the
 * other way: it encrypts new values, saves them and refreshes those fields. RdmsContext hands out
 * one lazily created Model1Container shared by every caller, DbMap included.
 */
using System;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Data.Entity.Core.EntityClient;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using log4net;
using DMSSettings;

namespace RDMSSystemEngine
{
    /// <summary>
    /// Static dell params of application.
    /// </summary>
    public static class Global
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static string AppName = "RalleLia Lite";

        /// <summary>
        /// Plain-text caches for the decrypted settings. Null or empty means not loaded yet, so the
        /// next get decrypts again.
        /// </summary>
        static string _dBserver;
        static string _DBdatabase;
        static string _DBuid;
        static string _DBpassword;
        static string _DBport;

        static string _NeoPort;
        static string _NeoDb;

        static string _LicenseServerAddress;
        static string _LicenseServerPort;


        /// <summary>
        /// The one shared context, created on the first RdmsContext read. It stays null after a
        /// failed creation, so the next read tries again.
        /// </summary>
        static Model1Container _dbContext = null;

        /// <summary>
        /// Limits what BinaryFormatter may create while reading settings.dll. Allowed are any type
        /// from the assembly that defines Settings (matched by simple name, so the version is
        /// ignored), plus primitives, string, decimal, DateTime and Guid from any assembly. Every
        /// other type throws SerializationException, which aborts the static constructor.
        /// </summary>
        private sealed class SettingsBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                var settingsAssembly = typeof(Settings).Assembly;
                if (new AssemblyName(assemblyName).Name == settingsAssembly.GetName().Name)
                    return settingsAssembly.GetType(typeName, true);
                // throwOnError is false, so an unresolvable name returns null and reaches the
                // SerializationException below.
                var type = Type.GetType(typeName + ", " + assemblyName, false);
                if (type != null && (type.IsPrimitive || type == typeof(string) || type == typeof(decimal)
                    || type == typeof(DateTime) || type == typeof(Guid)))
                    return type;
                throw new SerializationException("Unexpected type in settings file: " + typeName);
            }
        }

        // Static constructor
        static Global()
        {
            // Runs once, before Global is first used. An exception here, such as the missing-file
            // one, surfaces as TypeInitializationException and leaves Global unusable for the rest
            // of the process. The file is looked up in the executing assembly's directory, not in
            // the working directory.
            var path = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName;
            path = path + "\\settings.dll";

            if (!File.Exists(path))
            {
                throw new Exception("Fatal error! Missing core files!");
            }
            FileStream fs = File.Open(path, FileMode.Open);
            BinaryFormatter bf= new BinaryFormatter();
            // The binder has to be attached before Deserialize; otherwise any type named in the
            // file would be resolved and instantiated.
            bf.Binder = new SettingsBinder();
            var settingsCl=bf.Deserialize(fs);
            fs.Close();
            var mySettings= settingsCl as Settings;
            try
            {
                // Upgrade copies user settings from an earlier application version's config. If
                // that config cannot be read, the failure is logged only at Debug level and
                // startup continues.
                RDMSSystemEngine.Properties.Settings.Default.Upgrade();
            }
            catch
            {
                log.Debug("Config file is corrupted");
            }
            // Values are copied as stored, not decrypted; the properties below decrypt them on
            // demand. Nothing is saved, so the copies live in memory for this run only. NeoDb is
            // not copied, so it keeps whatever the user config holds.
            RDMSSystemEngine.Properties.Settings.Default.DBDatabase = mySettings.DBDatabase;
            RDMSSystemEngine.Properties.Settings.Default.DBPassword = mySettings.DBPassword;
            RDMSSystemEngine.Properties.Settings.Default.DBServer = mySettings.DBServer;
            RDMSSystemEngine.Properties.Settings.Default.DBUserId = mySettings.DBUserId;
            RDMSSystemEngine.Properties.Settings.Default.EndPoint2 = mySettings.EndPoint2;
            RDMSSystemEngine.Properties.Settings.Default.EndPoint1 = mySettings.EndPoint1;
            RDMSSystemEngine.Properties.Settings.Default.EndPoint3 = mySettings.EndPoint3;

            RDMSSystemEngine.Properties.Settings.Default.LicenseServer = mySettings.LicenseServer;
            RDMSSystemEngine.Properties.Settings.Default.SphinxPort = mySettings.SphinxPort;


        }

        public static string StringVersion
        {
            get { return Version.Major.ToString() + "." + Version.Minor.ToString() + "." + Version.Build.ToString(); }
        }

        public static Version Version
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version; }
        }

        /// <summary>
        /// Decrypts lazily. When the field is null or empty, the getter calls Upgrade, decrypts the
        /// DBServer setting with SecuredString and stores the result through the setter. A setting
        /// that decrypts to empty is decrypted again on every read.
        /// </summary>
        public static string DBserver
        {
            get
            {
                if (_dBserver == null || _dBserver == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    DBserver = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBServer, "<encryption-key>");
                }
                
                return _dBserver;
            }
            set { _dBserver = value; }
        }

        /// <summary>
        /// Same lazy decrypt, from the DBDatabase setting.
        /// </summary>
        public static string DBdatabase
        {
            get
            {
                if (_DBdatabase == null || _DBdatabase == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    DBdatabase = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBDatabase, "<encryption-key>"); 
                }
                
                return _DBdatabase;
            }
            set { _DBdatabase = value; }
        }

        /// <summary>
        /// Same lazy decrypt, from the DBUserId setting.
        /// </summary>
        public static string DBuid
        {
            get
            {

                if (_DBuid == null || _DBuid == string.Empty)
                {
                    
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    DBuid = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBUserId, "<encryption-key>"); 
                }
                
                return _DBuid;
            }
            set { _DBuid = value; }
        }
        /// <summary>
        /// Same lazy decrypt, from the DBPassword setting.
        /// </summary>
        public static string DBpassword
        {
            get
            {
                if (_DBpassword == null || _DBpassword == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    DBpassword = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBPassword, "<encryption-key>");
                }

                return _DBpassword;
            }
            set { _DBpassword = value; }
        }

        /// <summary>
        /// The database port is read from the EndPoint1 setting.
        /// </summary>
        public static string DBport
        {
            get
            {
                if (_DBport == null || _DBport == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    DBport = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint1, "<encryption-key>"); 
                }
                
                return _DBport;
            }
            set { _DBport = value; }
        }

        /// <summary>
        /// The Neo port is read from the EndPoint2 setting.
        /// </summary>
        public static string NeoPort
        {
            get
            {
                if (_NeoPort == null || _NeoPort == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    NeoPort = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint2, "<encryption-key>");
                }

                return _NeoPort;
            }
            set { _NeoPort = value; }
        }

        /// <summary>
        /// Decrypts its own NeoDb setting, which the static constructor leaves as loaded from the
        /// user config.
        /// </summary>
        public static string NeoDb
        {
            get
            {
                if (_NeoDb == null || _NeoDb == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    NeoDb = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.NeoDb, "<encryption-key>");
                }

                return _NeoDb;
            }
            set { _NeoDb = value; }
        }

        /// <summary>
        /// Decrypted from the LicenseServer setting.
        /// </summary>
        public static string LicenseServerAddress
        {
            get
            {
                if (_LicenseServerAddress == null || _LicenseServerAddress == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    LicenseServerAddress = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.LicenseServer, "<encryption-key>");
                }

                return _LicenseServerAddress;
            }
            set { _LicenseServerAddress = value; }
        }

        /// <summary>
        /// The license server port is read from the EndPoint3 setting.
        /// </summary>
        public static string LicenseServerPort
        {
            get
            {
                if (_LicenseServerPort == null || _LicenseServerPort == string.Empty)
                {
                    RDMSSystemEngine.Properties.Settings.Default.Upgrade();
                    LicenseServerPort = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint3, "<encryption-key>");
                }

                return _LicenseServerPort;
            }
            set { _LicenseServerPort = value; }
        }




        public static string NeoUrl
        {
            get
            {
                return String.Format("http://{0}:{1}{2}", DBserver, NeoPort, NeoDb);
            }
        }

        public static bool DbIsConfigured()
        {
            try
            {
                return true;
            }
            catch
            {
                MessageBox.Show("Fişierul de configurări lipseşte sau este corupt.");
                return false;
            }
        }

        public static bool ServerAccesible { get; set; }

        /// <summary>
        /// Encrypts each argument with the same key literal the getters use and writes it to
        /// Properties.Settings. It then saves the user config and decrypts each value back into the
        /// backing fields, so later reads see the new values without another Upgrade. Returns true
        /// on success. On any exception it shows an error box and returns false; settings assigned
        /// before the failure stay changed in memory.
        /// </summary>
        public static bool SaveDbConfiguration(string server, string database, string uid, string password, string port,string _neoDb,string _neoPort,string abbyyServer,string abbyyLicenseServerPort)
        {
            try
            {
                if (string.IsNullOrEmpty(_neoDb))
                {
                    _neoDb = "/db/data";
                }
                if (string.IsNullOrEmpty(_neoPort))
                {
                    _neoPort = "7474";
                }

                

                // Encrypt credentials into Settings.
                RDMSSystemEngine.Properties.Settings.Default.DBServer = SecuredString.Encrypt(server, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.DBDatabase = SecuredString.Encrypt(database, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.DBUserId = SecuredString.Encrypt(uid, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.DBPassword = SecuredString.Encrypt(password, "<encryption-key>");
                // port goes to EndPoint1, _neoPort to EndPoint2, abbyyServer to LicenseServer and
                // abbyyLicenseServerPort to EndPoint3, the same slots the getters read.
                RDMSSystemEngine.Properties.Settings.Default.EndPoint1 = SecuredString.Encrypt(port, "<encryption-key>");

                RDMSSystemEngine.Properties.Settings.Default.NeoDb = SecuredString.Encrypt(_neoDb, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.EndPoint2 = SecuredString.Encrypt(_neoPort, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.LicenseServer = SecuredString.Encrypt(abbyyServer, "<encryption-key>");
                RDMSSystemEngine.Properties.Settings.Default.EndPoint3 = SecuredString.Encrypt(abbyyLicenseServerPort, "<encryption-key>");
               


                // Save comes after every assignment, so all encrypted values are persisted in one
                // write.
                RDMSSystemEngine.Properties.Settings.Default.Save();

                // Save in System.
                DBserver = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBServer, "<encryption-key>");
                DBdatabase = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBDatabase, "<encryption-key>");
                DBuid = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBUserId, "<encryption-key>");
                DBpassword = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.DBPassword, "<encryption-key>");
                DBport = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint1, "<encryption-key>");
                NeoPort = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint2, "<encryption-key>");
                NeoDb = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.NeoDb, "<encryption-key>");
                LicenseServerPort = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.EndPoint3, "<encryption-key>");
                LicenseServerAddress = SecuredString.Decrypt(RDMSSystemEngine.Properties.Settings.Default.LicenseServer, "<encryption-key>");



                return true;
            }
            catch
            {
                MessageBox.Show("Fişierul de configurări lipseşte sau este corupt.");
                return false;
            }
        }


        /// <summary>
        /// Returns the shared context, creating it on first use with Model1Container(true). If
        /// construction throws, an error box is shown and null is returned; DbMap getters then
        /// throw on the null and fall back to empty lists. The setter replaces the shared instance,
        /// and assigning null makes the next read build a new one.
        /// </summary>
        public static Model1Container RdmsContext
        {
            get
            {
                try
                {
                    if (_dbContext != null)
                    {
                        return _dbContext;

                    }

                    _dbContext = new Model1Container(true);
                    return _dbContext;
                }
                catch (Exception)
                {
                    MessageBox.Show("Baza de date nu este disponibilă.");
                    return null;
                }
            }
            set { _dbContext = value; }
        }

        public static bool UserAlreadyLoggedIn { get; set; }
        public static bool AdminAppAlreadyOpen { get; set; }
        public static bool ClientAlreadyOpen { get; set; }
    }
}
