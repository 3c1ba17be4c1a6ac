/*
 * Checks the query string AdminSet builds from an AdminSetParameter by sending it to a one-shot
 * local HttpListener and comparing the raw URL received. Fields left unset must not appear, and
 * the Settings entries follow the named parameters, as the expected URLs show.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;
using Xunit;

namespace Selnevel.Tests
{
    public class AdminSetTests
    {
        // 送られた要求の path+query を記録して Status=0 を返す 1 回限りの HTTP 受け口
        static string SendAndCapture(AdminSetParameter param, out string reply)
        {
            // Port 0 lets the OS pick a free port; the probe is stopped at once so HttpListener
            // can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            var served = Task.Run(() =>
            {
                // GetContext blocks for exactly one request; the task answers it, then yields its
                // RawUrl.
                var ctx = listener.GetContext();
                byte[] body = Encoding.UTF8.GetBytes("Status=0\n");
                ctx.Response.ContentLength64 = body.Length;
                ctx.Response.OutputStream.Write(body, 0, body.Length);
                ctx.Response.Close();
                return ctx.Request.RawUrl;
            });
            var data = new ConnectionData((ConnectionData)null) { HostName = "127.0.0.1:" + port, UserName = "root", Password = "pw" };
            reply = new AdminSet(data).DoAdminSetSyncStr(param);
            // Result waits for the served task, so the URL is read only after the request has been
            // answered.
            string url = served.Result;
            listener.Stop();
            return url;
        }

        [Fact]
        public void RequestCarriesOnlyTheParametersThatAreSet()
        {
            var param = new AdminSetParameter { Pt = 4, Em = 2, Lg = "en" };
            param.Settings = new[] { "ca02=192.168.0.5" };
            string reply;
            Assert.Equal("/admin/-set-?pt=4&em=2&lg=en&ca02=192.168.0.5", SendAndCapture(param, out reply));
            Assert.Contains("Status=0", reply);

            var get = new AdminSetParameter { Pa = AdminSetParameter.TransactionAttributeType.h, El = "hwid,ra00", Tl = "*" };
            Assert.Equal("/admin/-set-?pa=h&el=hwid,ra00&tl=*", SendAndCapture(get, out reply));
        }
    }
}
