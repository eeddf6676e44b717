/*
 * Checks that error reports are posted to the update location only when the licence or the user's
 * registry value allows it, and that a drill-down message reaches another add-in over a named
 * pipe. TestFramework hands the code under test a fixed licence plus a test location and an update
 * location. UpdateSite is an HttpListener on a free loopback port that records each request and
 * answers with a fixed status and body. Tests wait for posts on its blocking collection with
 * timeouts. The registry test puts back the value it found.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using AutoTagCore.net.obteren.autotag.@internal;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.@internal;
using ElraNo.net.obteren.arrow.test;
using ElraNo.net.obteren.arrow.utils;
using Microsoft.Win32;
using Xunit;

namespace ElraNo.Tests
{
    /// <summary>Error reports posted to the update location, only where the licence allows it.</summary>
    public class ErrorReportTests
    {
        /// <summary>The licence the test's add-in hands in.</summary>
        private sealed class TestLicense : IProductInfo
        {
            /// <summary>
            /// Only IsDemo varies between instances; the contact and id given here are checked as
            /// report attributes.
            /// </summary>
            public TestLicense(bool demo) { IsDemo = demo; }
            public int Id => 4711;
            public APP_PRODUCT Product => APP_PRODUCT.AUTOTAG;
            public PLATFORM Platform => PLATFORM.DOTNET;
            public string Company => "Test Company";
            public string Contact => "Ann Tester";
            public int Version => 16;
            public string VersionStr => "16";
            public int NumMachines => 0;
            public bool IsRevoked => false;
            public bool IsDemo { get; }
            public bool IsExpress => false;
            public bool IsEnterprise => false;
            public bool IsTest => false;
            public bool IsOem => false;
            public bool IsAsp => false;
            public bool IsExcessLicenses => false;
            public bool IsStudent => false;
            public bool IsWedOff => false;
            public int MinVersion => 0;
            public string MinVersionStr => "0";
            public string Footer => null;
            public int MaxPages => 0;
            public APP_TEMPLATE Template => APP_TEMPLATE.ALL;
            public APP_OUTPUT_FORMAT OutputFormat => APP_OUTPUT_FORMAT.ALL;
            public MODE Modes => MODE.ALL;
            public MODE DefaultMode => MODE.DEFAULT;
            public bool IsScoutLicense => false;
            public string ScoutError => null;
            public DateTime Expires => DateTime.MaxValue;
            public List<string> Addresses => new List<string>();
            public string CompanyMenu1 => null;
            public string CompanyMenu2 => null;
            public string CompanyWebsite => null;
            public string CompanyWiki => null;
            public string CompanyName => Company;
            public bool IsForceLurkerOn => false;
            public bool IsValid(APP_PRODUCT prod) => true;
            public APP_STATUS GetStatus(APP_PRODUCT prod) => APP_STATUS.GOOD;
            public void Dispose() { }
            public void StartLicenseThread() { }
            public void StopLicenseThread() { }
            public void RequestLicenseCheck(bool forceCheck) { }
            public void ReadRegistry(APP_PRODUCT requestedProduct) { }
        }

        /// <summary>
        /// Holds the two locations handed to the framework; the app events do nothing.
        /// </summary>
        private sealed class TestArrowEvent : IArrowEvent
        {
            public void AppStarting() { }
            public void AppEnding() { }
            public string TestLocation { get; set; }
            public string UpdateLocation { get; set; }
        }

        /// <summary>The add-in as the library sees it: the mock framework with the test's licence and locations.</summary>
        private sealed class TestFramework : MockFramework, IFramework
        {
            private readonly IProductInfo license;
            private readonly IArrowEvent arrowEvent;

            public TestFramework(bool demo, string testLocation, string updateLocation)
            {
                license = new TestLicense(demo);
                arrowEvent = new TestArrowEvent { TestLocation = testLocation, UpdateLocation = updateLocation };
            }

            /// <summary>
            /// Explicit interface members hand the test's licence and locations to code reading
            /// them through IFramework.
            /// </summary>
            IProductInfo IFramework.License => license;
            IArrowEvent IFramework.AppArrowEvent => arrowEvent;
        }

        /// <summary>
        /// Binding port 0 makes the system pick a free port, which is read and then released for
        /// the caller to use.
        /// </summary>
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The update site on 127.0.0.1: records each post and answers with the given status and body.</summary>
        private sealed class UpdateSite : IDisposable
        {
            private readonly HttpListener listener = new HttpListener();
            /// <summary>
            /// Each entry's ContentType holds the HTTP method and the content type joined by a
            /// space, e.g. "POST application/xml".
            /// </summary>
            public readonly BlockingCollection<(string ContentType, string Body)> Posts = new BlockingCollection<(string, string)>();
            public readonly string Url;

            public UpdateSite(int status, string reply)
            {
                // HttpListener prefixes must end in a slash.
                Url = "http://127.0.0.1:" + FreePort() + "/update/";
                listener.Prefixes.Add(Url);
                listener.Start();
                // Serves one request at a time until the listener stops. GetContext throws once
                // Dispose closes the listener, and the catch then ends the loop.
                Task.Run(() =>
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext ctx;
                        try { ctx = listener.GetContext(); }
                        catch (Exception) { return; }
                        // The body is read as UTF-8 so that accented message text can be compared.
                        using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                            Posts.Add((ctx.Request.HttpMethod + " " + ctx.Request.ContentType, reader.ReadToEnd()));
                        byte[] body = Encoding.UTF8.GetBytes(reply);
                        ctx.Response.StatusCode = status;
                        ctx.Response.OutputStream.Write(body, 0, body.Length);
                        ctx.Response.Close();
                    }
                });
            }

            public void Dispose() => listener.Close();
        }

        /// <summary>
        /// Returns an exception that was actually thrown, so it has a stack trace, wrapping an
        /// inner one whose message has a non-ASCII letter. This lets the report be checked for
        /// chain order, type names, encoding and the method name in the trace.
        /// </summary>
        private static Exception Thrown()
        {
            try
            {
                try { throw new InvalidOperationException("inner réponse"); }
                catch (Exception e) { throw new ApplicationException("outer", e); }
            }
            catch (Exception e) { return e; }
        }

        [Fact]
        public async Task ADemoLicensePostsTheReportAfterProbingTheTestLocation()
        {
            // The probe only accepts connections; its accept task completing shows the test
            // location was contacted.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Task<TcpClient> probed = probe.AcceptTcpClientAsync();
            try
            {
                using (var site = new UpdateSite(200, "<ok/>"))
                {
                    var framework = new TestFramework(true, "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/", site.Url);
                    // The call returns before the report is sent, so the test waits up to 15
                    // seconds for the post to arrive.
                    SubmitError.SubmitErrorSilently(framework, "Drag and drop", Thrown());

                    Assert.True(site.Posts.TryTake(out var post, 15000), "no report posted");
                    // WhenAny returns the accept task only if a connection came within 5 seconds.
                    Assert.Same(probed, await Task.WhenAny(probed, Task.Delay(5000)));   // the test location was probed
                    (await probed).Close();
                    Assert.Equal("POST application/xml", post.ContentType);
                    XElement root = XElement.Parse(post.Body);
                    Assert.Equal("error-autotag", root.Name.LocalName);
                    Assert.Equal("Ann Tester", (string)root.Attribute("license-contact"));
                    Assert.Equal("4711", (string)root.Attribute("license-id"));
                    Assert.Equal(OptionsServer.AssmVersion, (string)root.Attribute("version-autotag"));
                    // Expected as "12;" followed by the process bitness, 32 or 64 from IntPtr.Size
                    // times 8.
                    Assert.Equal("12;" + IntPtr.Size * 8, (string)root.Attribute("version-office"));
                    Assert.EndsWith(Environment.Is64BitOperatingSystem ? ";64" : ";32", (string)root.Attribute("version-windows"));
                    Assert.Equal("true", (string)root.Attribute("user-error"));
                    Assert.Equal("Drag and drop", (string)root.Attribute("location"));
                    // Exception elements are expected outer first, each with its message; the
                    // inner one's text must contain the stack trace naming Thrown.
                    XElement[] chain = root.Elements("exception").ToArray();
                    Assert.Equal(new[] { "outer", "inner réponse" }, chain.Select(e => (string)e.Attribute("message")));
                    Assert.Equal(typeof(InvalidOperationException).FullName, (string)chain[1].Attribute("type"));
                    Assert.Contains(nameof(Thrown), chain[1].Value);
                }
            }
            finally
            {
                probe.Stop();
            }
        }

        [Fact]
        public void OnlyADemoLicensePostsSilently()
        {
            using (var site = new UpdateSite(200, "<ok/>"))
            {
                string probe = "http://localhost/";   // the code skips the probe for a local server
                // The full licence reports first, so if it posted, its report would be the first
                // taken and the location check below would fail.
                SubmitError.SubmitErrorSilently(new TestFramework(false, probe, site.Url), "full licence", new Exception("no post"));
                SubmitError.SubmitErrorSilently(new TestFramework(true, probe, site.Url), "demo licence", new Exception("post"));

                Assert.True(site.Posts.TryTake(out var post, 15000), "no report posted");
                Assert.Equal("demo licence", (string)XElement.Parse(post.Body).Attribute("location"));
                // A further one-second wait checks that no second report arrives.
                Assert.False(site.Posts.TryTake(out _, 1000), "a full licence posted a report");
            }
        }

        /// <summary>Starts a report with a handler and waits for what it is told.</summary>
        private static (string Error, string Version) Submit(IFramework framework)
        {
            // TrySetResult keeps a second status callback from throwing. The handler is attached
            // before Start so that an early status is not lost.
            var done = new TaskCompletionSource<(string, string)>();
            using (var submit = new SubmitError(framework, null, new Exception("boom"), false))
            {
                submit.SubmitStatus += (error, version) => done.TrySetResult((error, version));
                submit.Start();
                Assert.True(done.Task.Wait(15000), "no status reported");
            }
            return done.Task.Result;
        }

        [Fact]
        public void TheStatusCarriesTheLatestVersionOrTheFailure()
        {
            using (var site = new UpdateSite(200, "<autotag version=\"16.2.0.7\"/>"))
            {
                // Both locations point at the site. The expected version comes from the reply's
                // version attribute; a report started through the constructor carries user-error
                // false and no location.
                var result = Submit(new TestFramework(true, site.Url, site.Url));
                Assert.Null(result.Error);
                Assert.Equal("16.2.0.7", result.Version);
                Assert.True(site.Posts.TryTake(out var post, 1000));
                XElement root = XElement.Parse(post.Body);
                Assert.Equal("false", (string)root.Attribute("user-error"));
                Assert.Null(root.Attribute("location"));
            }

            // A 500 reply must give an error mentioning the status, and no version.
            using (var site = new UpdateSite(500, "<error/>"))
            {
                var result = Submit(new TestFramework(true, site.Url, site.Url));
                Assert.Contains("500", result.Error);
                Assert.Null(result.Version);
            }

            // nothing listens at the test location: the report is not built or posted
            using (var site = new UpdateSite(200, "<autotag version=\"1\"/>"))
            {
                // FreePort releases the port, so nothing listens there. The probe must fail with
                // an error naming the address, and nothing may be posted.
                string closed = "http://127.0.0.1:" + FreePort() + "/";
                var result = Submit(new TestFramework(true, closed, site.Url));
                Assert.Equal("Cannot access website " + closed + ". Please check your internet connection.", result.Error);
                Assert.Null(result.Version);
                Assert.Empty(site.Posts);
            }
        }

        [Fact]
        public void TheUsersRegistryValueOverridesTheLicenceForAutoPost()
        {
            // The value lives under the current user's key. Whatever was there is saved in earlier
            // and restored in finally, or deleted if there was none.
            const string key = @"Software\Obteren Studios\Auto Tag";
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
            {
                object earlier = k.GetValue("auto-post-exceptions");
                try
                {
                    // With no value the licence decides: a demo licence posts and a full one does
                    // not.
                    k.DeleteValue("auto-post-exceptions", false);
                    Assert.True(SubmitError.IsAutoPost(new TestLicense(true)));
                    Assert.False(SubmitError.IsAutoPost(new TestLicense(false)));

                    // A string value overrides the licence both ways: "TRUE" turns posting on for
                    // a full licence, and "no" turns it off for a demo one.
                    k.SetValue("auto-post-exceptions", "TRUE");
                    Assert.True(SubmitError.IsAutoPost(new TestLicense(false)));
                    k.SetValue("auto-post-exceptions", "no");
                    Assert.False(SubmitError.IsAutoPost(new TestLicense(true)));
                    // a number is no yes or no: the licence decides
                    k.SetValue("auto-post-exceptions", 1, RegistryValueKind.DWord);
                    Assert.False(SubmitError.IsAutoPost(new TestLicense(false)));
                }
                finally
                {
                    if (earlier == null)
                        k.DeleteValue("auto-post-exceptions", false);
                    else
                        k.SetValue("auto-post-exceptions", earlier);
                }
            }
        }
    }

    /// <summary>The drill-down message to another running add-in, over its named pipe.</summary>
    public class DrillDownMessageTests
    {
        [Fact]
        public async Task TheRunTemplateMessageGoesDownThePipe()
        {
            // A GUID in N format gives each run its own pipe name.
            string pipe = "elrano-ddr-" + Guid.NewGuid().ToString("N");
            using (var server = new NamedPipeServerStream(pipe, PipeDirection.In))
            {
                // Waits for the client and reads until the client closes its end, so the result is
                // the whole message as sent.
                Task<string> received = Task.Run(() =>
                {
                    server.WaitForConnection();
                    using (var reader = new StreamReader(server))
                        return reader.ReadToEnd();
                });

                // The template path is passed with spaces around it and is expected back trimmed
                // in template-drill-to.
                string sent = ProtocolUtilities.SendRunTemplateMessage("  /reports/detail.docx ", pipe, "doc-7", "ddr-guid", "from-pipe", null, "a=1;b=2");

                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));   // the server read the message
                Assert.Equal(sent, await received);
                XElement wddp = XElement.Parse(sent);
                Assert.Equal("wddp", wddp.Name.LocalName);
                // The element names are checked in this exact order.
                Assert.Equal(new[] { "template-drill-to", "template-from", "guid-ddr", "pipe-from", "properties" },
                    wddp.Elements().Select(e => e.Name.LocalName));
                Assert.Equal("/reports/detail.docx", (string)wddp.Element("template-drill-to"));
                Assert.Equal("a=1;b=2", (string)wddp.Element("properties"));
            }
        }
    }
}
