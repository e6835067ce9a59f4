/*
 * Serves two patch lists from a local HttpListener and checks that UpdateManager fetches each one
 * and splits it into names by line. It then checks that PatchFile reads the type and both versions
 * from a name of the form type-old-new.msp, and throws on a name with one version.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using RDMSSystemEngine.Classes;
using Xunit;

namespace RDMSSystemEngine.Tests
{
    public class UpdateManagerTests
    {
        [Fact]
        public void PatchListsComeFromTheServerAndNamesWithoutTwoVersionsAreRejected()
        {
            var lists = new Dictionary<string, string>
            {
                { "/indexadmin.msp", "admin-1.0.0-1.0.1.msp\nadmin-1.0.1.msp" },
                { "/indexclient.msp", "client-1.0.0-1.0.1.msp" },
            };
            // Binding to port 0 lets the system pick a free port; the listener is stopped at once
            // so HttpListener can take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var address = "127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + "/");
            listener.Start();
            // The loop answers exactly one request per list; a path not in the dictionary throws
            // inside the task, and server.Wait rethrows it.
            var server = Task.Run(() =>
            {
                for (int i = 0; i < lists.Count; i++)
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(lists[context.Request.Url.AbsolutePath]);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });

            var manager = new UpdateManager(address);
            // true fetches /indexadmin.msp and false fetches /indexclient.msp, as the expected
            // lists show.
            var admin = manager.GetPatchFileList(true);
            Assert.Equal(new[] { "admin-1.0.0-1.0.1.msp", "admin-1.0.1.msp" }, admin);
            Assert.Equal(new[] { "client-1.0.0-1.0.1.msp" }, manager.GetPatchFileList(false));
            // Waiting after both fetches lets the task close both responses before the listener
            // stops.
            server.Wait();
            listener.Stop();

            var patch = new PatchFile(admin[0]);
            Assert.Equal("admin", patch.type);
            Assert.Equal(new Version(1, 0, 0), patch.oldVersion);
            Assert.Equal(new Version(1, 0, 1), patch.newVersion);
            Assert.Throws<Exception>(() => new PatchFile(admin[1]));
        }
    }
}
