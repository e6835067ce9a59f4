/*
 * Reads a uid from the first argument, finds a certificate for it through Signer, and signs the
 * ASCII bytes of that uid on a highest-priority thread that Main waits on. Main must set the
 * certificate and byte buffer, which are static fields shared with Sign, before starting the
 * thread. Output goes to the console: one line per byte on success, "Cancel" on a false result,
 * "Error" on an exception in Main.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using RDMSSystemEngine.Classes.Signitures;

namespace RalleLiaSmartCardComm
{
    internal class Program
    {
        private static X509Certificate2 foundCertificate;
        private static Thread signThread;
        /// <summary>
        /// SignMsg takes this buffer by ref, so after a true result Sign prints whatever the buffer
        /// then holds.
        /// </summary>
        private static byte[] dummyDataToSign;
        private static bool? signResult = null;

        private static void Main(string[] args)
        {
            try
            {
                if (args.Length >= 1)
                {
                    string uid = args[0];
                    dummyDataToSign = System.Text.ASCIIEncoding.ASCII.GetBytes(uid);
                    bool isCancel = false;
                    // A null certificate skips signing, so nothing is printed and the process
                    // still ends below.
                    foundCertificate = Signer.GetCertificateFromStore(uid, ref isCancel, null, true);
                    if (foundCertificate != null)
                    {
                        signThread = new Thread(Sign);
                        signThread.Priority = ThreadPriority.Highest;
                        signThread.Start();
                        signThread.Join();
                    }
                    
                }
            }
            catch
            {
                Console.WriteLine("Error");
            }


            if (signThread != null)
            {
                signThread.Abort();
            }
            Thread.Sleep(100);

            // This process kills itself, so Main never returns normally and no exit code is set;
            // other instances, still signing, are left running.
            Process[] expProc = { Process.GetCurrentProcess() };
            foreach (var process in expProc)
            {
                process.Kill();
            }
        }

        private static void Sign()
        {
            
            bool? result = Signer.SignMsg(ref dummyDataToSign, foundCertificate);

            // A null result prints nothing.
            if (result == true)
            {
                foreach (byte item in dummyDataToSign)
                {
                    Console.WriteLine(item);
                }

            }
            else if (result == false)
            {
                Console.WriteLine("Cancel");
            }
        }
    }
}
