/*
 * Runs MacWelnoVoJobs.GetResult against a local HttpListener that serves a bare JSON array holding
 * one URL.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace welnoVo.Rhino.Tests
{
    public class MacWelnoVoJobsTests
    {
        [Fact]
        public async Task A_result_given_as_an_array_of_urls_yields_its_media_url()
        {
            // Binding port 0 lets the OS choose a free port; the probe is stopped at once so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var baseUrl = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/api";
            probe.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(baseUrl + "/");
                listener.Start();
                var served = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes("[\"https://cdn.example/welnovo/a.png\"]");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return context.Request.Url.PathAndQuery;
                });

                var result = await MacWelnoVoJobs.GetResult(baseUrl, "job 1");

                // The space in the job id must reach the server escaped as %20.
                Assert.Equal("/api/jobs/result?requestId=job%201", await served);
                // GetResult wraps the array's first string as {"output": url}, and
                // ExtractMediaUrls reads a string output as a URL.
                Assert.Equal(new[] { "https://cdn.example/welnovo/a.png" }, MacWelnoVoJobs.ExtractMediaUrls(result));
            }
        }
    }
}
