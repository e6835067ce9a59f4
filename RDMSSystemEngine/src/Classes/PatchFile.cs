/*
 * Splits a patch file name of the form type-oldVersion-newVersion plus extension into its parts,
 * so the updater can chain patches by version. A name that does not fit makes the constructor
 * throw.
 */
using System;
using System.IO;

namespace RDMSSystemEngine.Classes
{
    class PatchFile
    {
        public string fileName { get; set; }
        public FileInfo ServerFile { get; set; }
        public FileInfo localFile { get; set; }
            
        public string type;

        public Version oldVersion;
        public Version newVersion;
        public PatchFile(string filename)
        {
            ServerFile = new FileInfo(filename);
            fileName = filename;
            bool result = false;
            try
            {
                // For example "patch-1.2.0-1.3.0.msp" loses ".msp" and splits into "patch",
                // "1.2.0" and "1.3.0".
                string sname = ServerFile.Name.Replace(ServerFile.Extension, string.Empty);
                string[] split = sname.Split('-');
                type = split[0];
                if (Version.TryParse(split[1], out oldVersion) && Version.TryParse(split[2], out newVersion))
                    result = true;

                if (!result)
                {
                    throw new Exception("Can't find version in " + ServerFile.Name);
                }

            }
            catch (Exception)
            {
                // Every failure, including too few dash-separated parts and the unparsable-version
                // exception above, ends here with one generic message.
                throw new Exception(ServerFile.Name + " does not have valid file name");
            }
        }
    }
}
