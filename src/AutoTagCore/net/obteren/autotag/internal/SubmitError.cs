/*
 * Reports an exception chain to the vendor's website on a low-priority background thread and
 * passes back either an error message or the latest released version. SubmitErrorSilently acts
 * only for demo licenses, creating an instance and starting its thread at once. Callers that want
 * feedback construct an instance, subscribe to SubmitStatus, then call Start. The thread probes
 * the test location (skipped for localhost), builds an XML report of license, add-in, Office and
 * Windows versions plus every nested exception, POSTs it to the update location and reads a
 * version attribute from the reply. IsAutoPost decides, from the license and a per-user registry
 * value, whether posting is on.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Microsoft.Win32;
using Kailua.net.obteren.utils;
using ElraNo.net.obteren.arrow.@internal;
using ElraNo.net.obteren.arrow.interfaces;
using ElraNo.net.obteren.arrow.schedule.run;
using ElraNo.net.obteren.arrow.utils;


namespace AutoTagCore.net.obteren.autotag.@internal
{
    /// <summary>
    /// Sends a message to the Obteren Website with the license, the version of our code, Office and Windows and the
    /// exception produced and its stack trace.
    /// </summary>
    public class SubmitError : IDisposable
    {
        /// <summary>
        /// Keep a count of posts so our threads are like Post Error 1, Post Error 2, etc.
        /// </summary>
        static int postNum = 1;

        /// <summary>
        /// Used for logging.
        /// </summary>
        static readonly ILog log = LogManager.GetLogger(typeof(SubmitError));

        /// <summary>
        /// Callback contract as used below: failures pass a message and a null version, while
        /// success passes a null message and whatever version the reply held, which may itself be
        /// null.
        /// </summary>
        public delegate void PostStatus(string errorMessage, string latestVersion);

        /// <summary>
        /// Raised from the background thread, never on the caller's thread, so handlers that touch
        /// UI must marshal themselves.
        /// </summary>
        public event PostStatus SubmitStatus;

        /// <summary>
        /// Try to post the exception to Obteren Report's WEBSITE. We do not worry about error messages as this is an optional feature
        /// and we should not confound the user with errors that do not concern them and add no value.
        /// Note that we only do this if they are using a demo license so as not to bother users.
        /// </summary>
        /// <param name="framework"></param>
        /// <param name="location"></param>
        /// <param name="ex"></param>
        public static void SubmitErrorSilently(IFramework framework, string location, Exception ex)
        {
            // The null checks come first so short-circuiting keeps License.IsDemo from being read
            // on a null framework or license; non-demo licenses fall into the same branch and post
            // nothing.
            if (framework == null || framework.License == null || !framework.License.IsDemo)
            {
                // Passes true to Trap.trap only for the null cases, not for the ordinary non-demo
                // case.
                Trap.trap(framework == null || framework.License == null);
            }
            else
            {
                // No handler is attached here, so the thread runs fire-and-forget and every
                // outcome is only logged or audited.
                SubmitError submitError = new SubmitError(framework, location, ex, true);
                submitError.Start();
            }
        }

        /// <summary>
        /// Created in the constructor but not started, so a caller can subscribe to SubmitStatus
        /// between construction and Start.
        /// </summary>
        private readonly Thread threadPost;

        /// <summary>
        /// exception must not be null, because its Message is read here before any thread exists.
        /// </summary>
        public SubmitError(IFramework framework, String location, Exception exception, bool userError)
        {
            Trap.trap(string.IsNullOrEmpty(exception.Message));

            // postNum is shared by all instances and by _PostException, giving threads distinct
            // names such as 1, 2, 3. The English UI culture makes messages produced on this
            // thread, such as those of web exceptions, come from English resources.
            threadPost = new Thread(() => SubmitThread(framework, location, exception, userError))
            {
                Name = "Post Error to Obteren " + (postNum++),
                Priority = ThreadPriority.Lowest,
                CurrentUICulture = new CultureInfo("en-US")
            };
        }

        /// <summary>
        /// Call at most once; starting the same Thread twice throws.
        /// </summary>
        public void Start()
        {
            threadPost.Start();
        }

        /// <summary>
        /// Only clears subscribers, so a thread still running later finds SubmitStatus null and
        /// skips every callback; the thread itself is not stopped.
        /// </summary>
        public void Dispose()
        {
            SubmitStatus = null;
        }

        /// <summary>
        /// Runs on threadPost. Each exit path reports at most once through SubmitStatus, and only
        /// when a handler is still attached.
        /// </summary>
        private void SubmitThread(IFramework framework, String location, Exception exception, bool userError)
        {
            //if not even internet is live, then punt
            //NOTE: for local server, the method NativeMethods.CanLikelyAccessWebSite will always throw an exception, so we smart-bomb it
            if (!framework.AppArrowEvent.TestLocation.StartsWith("http://localhost"))
            {
                // An offline result ends the work before any XML is built; this path is reported
                // to subscribers and logged at info level only.
                if (NativeMethods.CanLikelyAccessWebSite(new Uri(framework.AppArrowEvent.TestLocation), 10000) == false)
                {
                    PostStatus submitStatus = SubmitStatus;
                    if (submitStatus != null)
                        submitStatus(string.Format("Cannot access website {0}. Please check your internet connection.",
                            framework.AppArrowEvent.TestLocation), null);
                    if (log.IsInfoEnabled)
                        log.Info(string.Format("CanLikelyAccessWebSite({0}) returned false", framework.AppArrowEvent.TestLocation));
                    return;
                }
            }

            // The report is one root element with attributes plus one child per exception. For
            // example, 32-bit Office on 64-bit Windows gives version-office "x;32", because
            // IntPtr.Size is 4 in a 32-bit process, and version-windows "y;64".
            XDocument doc = new XDocument();
            XElement rootNode = new XElement("error-autotag",
                new XAttribute("license-contact", framework.License.Contact),
                new XAttribute("license-id", framework.License.Id),
                new XAttribute("version-autotag", OptionsServer.AssmVersion),
                new XAttribute("version-office",
                    string.Format("{0};{1}", Convert.ToString(framework.VersionOffice), IntPtr.Size*8)),
                new XAttribute("version-windows",
                    string.Format("{0};{1}", Environment.OSVersion, (NativeMethods.Is64BitOperatingSystem() ? 64 : 32))),
                new XAttribute("user-error", (userError ? "true" : "false")));
            // The location attribute is added only when a non-empty location was given.
            if (!string.IsNullOrEmpty(location))
                rootNode.Add(new XAttribute("location", location));
            doc.Add(rootNode);
            // Walks the chain outermost first, so the posted children run from the caught
            // exception down to the innermost cause.
            for (; exception != null; exception = exception.InnerException)
            {
                XElement exceptionNode = new XElement("exception",
                    new XAttribute("message", exception.Message),
                    new XAttribute("type", exception.GetType().FullName))
                {
                    // The stack trace becomes the element's text; an exception that was created
                    // but never thrown has no trace and gets the placeholder instead.
                    Value = exception.StackTrace ?? "{no stack}"
                };
                rootNode.Add(exceptionNode);
            }
            // ToString emits no XML declaration; the body is encoded as UTF-8 below.
            string xml = doc.ToString();

            HttpWebRequest httpWebRequest = null;
            try
            {
                // Non-HTTP URIs, for example a file path, make the cast yield null; that case is
                // reported instead of throwing.
                httpWebRequest = WebRequest.Create(framework.AppArrowEvent.UpdateLocation) as HttpWebRequest;
                if (httpWebRequest == null)
                {
                    Trap.trap();
                    if (SubmitStatus != null)
                        SubmitStatus(
                            string.Format("Can not connect to {0}. Your internet connection may be down.",
                                framework.AppArrowEvent.UpdateLocation), null);
                    if (log.IsWarnEnabled)
                        log.Warn("WebRequest.Create() failed");
                    return;
                }
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/xml";
                httpWebRequest.ContentType = "application/xml";
                byte[] byteArray = Encoding.UTF8.GetBytes(xml);
                // Uses the byte count, not the string length, since non-ASCII text such as "é" is
                // one char but two UTF-8 bytes, and the header must match what is written.
                httpWebRequest.ContentLength = byteArray.Length;
                using (Stream s = httpWebRequest.GetRequestStream())
                {
                    s.Write(byteArray, 0, byteArray.Length);

                    // The request body has been fully written, so GetResponse can complete while
                    // the request stream's using block is still open.
                    using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        if (httpWebResponse == null)
                        {
                            Trap.trap();
                            if (log.IsWarnEnabled)
                                log.Warn("httpWebRequest.GetResponse() failed");
                            if (SubmitStatus != null)
                                SubmitStatus("No response from web server", null);
                            return;
                        }

                        using (Stream s2 = httpWebResponse.GetResponseStream())
                        {
                            if (s2 == null)
                            {
                                Trap.trap();
                                if (log.IsWarnEnabled)
                                    log.Warn("httpWebRequest.GetResponseStream() failed");
                                if (SubmitStatus != null)
                                    SubmitStatus("Empty response from web server", null);
                                return;
                            }


                            using (StreamReader streamReader = new StreamReader(s2))
                            {
                                // The whole reply is read before the subscriber check so it is
                                // always logged at debug level.
                                string result = streamReader.ReadToEnd();
                                if (log.IsDebugEnabled)
                                    log.Debug("post exception returned " + result);
                                // Without a subscriber there is no one to receive the version, so
                                // parsing is skipped.
                                if (SubmitStatus == null)
                                    return;
                                string latestVersion = null;
                                try
                                {
                                    XmlDocument xmlDoc = new XmlDocument();
                                    // With no resolver, DTDs or entities the reply refers to are
                                    // not fetched.
                                    xmlDoc.XmlResolver = null;
                                    xmlDoc.LoadXml(result);
                                    // A reply that is not XML, or is empty, lands in the catch and
                                    // leaves latestVersion null.
                                    if (xmlDoc.DocumentElement != null)
                                        latestVersion = xmlDoc.DocumentElement.GetAttribute("version");
                                }
                                catch (Exception)
                                {
                                    Trap.trap();
                                }
                                // A null message signals that the post succeeded, whatever
                                // latestVersion holds.
                                SubmitStatus(null, latestVersion);
                            }
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                // Network, HTTP-status and stream failures from the block above all end here; they
                // are logged, written to the audit log and passed on as the exception's message.
                log.Warn("Exception post error", ex2);
                Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG, Auditor.MODULE.AUTO_TAG, Auditor.OPERATION.GENERAL,
                    "Submitting error report to Obteren", ex2);
                // Aborting releases the connection held by a request that failed mid-exchange.
                if (httpWebRequest != null)
                    httpWebRequest.Abort();
                PostStatus submitStatus = SubmitStatus;
                if (submitStatus != null)
                    submitStatus(ex2.Message, null);
            }
        }

        /// <summary>
        /// Static variant that takes its callback as a parameter instead of an event and starts the
        /// thread at once; its thread keeps the default UI culture.
        /// </summary>
        private static void _PostException(IFramework framework, Exception exception,
            PostStatus postStatus)
        {
            Thread threadPost = new Thread(() => PostThread(framework, exception, postStatus))
            {
                Name = "Post Error to Obteren " + (postNum++),
                Priority = ThreadPriority.Lowest
            };
            threadPost.Start();
        }

        /// <summary>
        /// Same sequence as SubmitThread, but the report has no user-error or location attributes,
        /// and the offline case is only logged, not passed to postStatus.
        /// </summary>
        private static void PostThread(IFramework framework, Exception exception,
            PostStatus postStatus)
        {
            //if not even internet is live, then punt
            //NOTE: for local server, the method NativeMethods.CanLikelyAccessWebSite will always throw an exception, so we smart-bomb it
            if (!framework.AppArrowEvent.TestLocation.StartsWith("http://localhost"))
            {
                if (NativeMethods.CanLikelyAccessWebSite(new Uri(framework.AppArrowEvent.TestLocation), 10000) == false)
                {
                    if (log.IsInfoEnabled)
                        log.Info(string.Format("CanLikelyAccessWebSite({0}) returned false", framework.AppArrowEvent.TestLocation));
                    return;
                }
            }

            // Same report layout as in SubmitThread, minus the user-error and location attributes.
            XDocument doc = new XDocument();
            XElement rootNode = new XElement("error-autotag",
                new XAttribute("license-contact", framework.License.Contact),
                new XAttribute("license-id", framework.License.Id),
                new XAttribute("version-autotag", OptionsServer.AssmVersion),
                new XAttribute("version-office",
                    string.Format("{0};{1}", Convert.ToString(framework.VersionOffice), IntPtr.Size*8)),
                new XAttribute("version-windows",
                    string.Format("{0};{1}", Environment.OSVersion, (NativeMethods.Is64BitOperatingSystem() ? 64 : 32))));
            doc.Add(rootNode);
            for (; exception != null; exception = exception.InnerException)
            {
                XElement exceptionNode = new XElement("exception",
                    new XAttribute("message", exception.Message),
                    new XAttribute("type", exception.GetType().FullName))
                {
                    Value = exception.StackTrace ?? "{no stack}"
                };
                rootNode.Add(exceptionNode);
            }

            string xml = doc.ToString();

            HttpWebRequest httpWebRequest = null;
            try
            {
                httpWebRequest = WebRequest.Create(framework.AppArrowEvent.UpdateLocation) as HttpWebRequest;
                if (httpWebRequest == null)
                {
                    Trap.trap();
                    if (postStatus != null)
                        postStatus(
                            string.Format("Can not connect to {0}. Your internet connection may be down.",
                                framework.AppArrowEvent.UpdateLocation), null);
                    if (log.IsWarnEnabled)
                        log.Warn("WebRequest.Create() failed");
                    return;
                }
                httpWebRequest.Method = "POST";
                httpWebRequest.Accept = "application/xml";
                httpWebRequest.ContentType = "application/xml";
                byte[] byteArray = Encoding.UTF8.GetBytes(xml);
                httpWebRequest.ContentLength = byteArray.Length;
                using (Stream stream = httpWebRequest.GetRequestStream())
                {
                    stream.Write(byteArray, 0, byteArray.Length);
                    // Closing the request stream here finishes the body before GetResponse; the
                    // using block's later dispose closes it again, which Stream allows.
                    stream.Close();

                    using (HttpWebResponse httpWebResponse = httpWebRequest.GetResponse() as HttpWebResponse)
                    {
                        if (httpWebResponse == null)
                        {
                            Trap.trap();
                            if (log.IsWarnEnabled)
                                log.Warn("httpWebRequest.GetResponse() failed");
                            if (postStatus != null)
                                postStatus("No response from web server", null);
                            return;
                        }

                        using (Stream stream2 = httpWebResponse.GetResponseStream())
                        {
                            if (stream2 == null)
                            {
                                Trap.trap();
                                if (log.IsWarnEnabled)
                                    log.Warn("httpWebRequest.GetResponseStream() failed");
                                if (postStatus != null)
                                    postStatus("Empty response from web server", null);
                                return;
                            }

                            using (StreamReader streamReader = new StreamReader(stream2))
                            {
                                string result = streamReader.ReadToEnd();
                                if (log.IsDebugEnabled)
                                    log.Debug("post exception returned " + result);
                                // Same contract as in SubmitThread: the reply is always logged,
                                // but parsing happens only when there is a callback to receive the
                                // version.
                                if (postStatus == null)
                                    return;
                                string latestVersion = null;
                                try
                                {
                                    XmlDocument xmlDoc = new XmlDocument();
                                    xmlDoc.XmlResolver = null;
                                    xmlDoc.LoadXml(result);
                                    if (xmlDoc.DocumentElement != null)
                                        latestVersion = xmlDoc.DocumentElement.GetAttribute("version");
                                }
                                catch (Exception)
                                {
                                    Trap.trap();
                                }
                                // A null message signals success, with latestVersion null when the
                                // reply carried no version.
                                postStatus(null, latestVersion);
                            }
                        }
                    }
                }
            }
            catch (Exception ex2)
            {
                log.Warn("Exception post error", ex2);
                Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG, Auditor.MODULE.AUTO_TAG, Auditor.OPERATION.GENERAL,
                    "Submitting error report to Obteren", ex2);
                // Aborting releases the connection held by a request that failed mid-exchange.
                if (httpWebRequest != null)
                    httpWebRequest.Abort();
                if (postStatus != null)
                    postStatus(ex2.Message, null);
            }
        }

        /// <summary>
        /// returns true if we are auto posting exceptions to the WEBSITE. This is the case for a demo license unless
        /// the system registry overrides it.
        /// </summary>
        /// <param name="license"></param>
        public static bool IsAutoPost(IProductInfo license)
        {
            // Demo licenses default to posting and others default to not posting; license must not
            // be null.
            bool isAutoPost = license.IsDemo; //if not a demo, default to false
            // OpenSubKey returns null when the per-user key does not exist, leaving the license
            // default in place.
            using (RegistryKey autoPost = Registry.CurrentUser.OpenSubKey(@"Software\Obteren Studios\Auto Tag"))
            {
                if (autoPost != null)
                    //if it is there, it overwrites the default
                    isAutoPost = ReadRegBool(autoPost, "auto-post-exceptions", isAutoPost);
            }
            return isAutoPost;
        }

        /// <summary>
        /// Returns def when the value is absent, null or of an unexpected type. For example, a
        /// REG_SZ "True" gives true, "yes" gives false, and a REG_DWORD 1 is boxed as int, not bool
        /// or string, so it gives def.
        /// </summary>
        private static bool ReadRegBool(RegistryKey reg, string key, bool def)
        {
            // Passing def as GetValue's default makes a missing value come back as the boxed bool
            // and return through the bool branch.
            object obj = reg.GetValue(key, def);
            if (obj == null)
                return def;
            if (obj is bool)
                return (bool) obj;
            if (!(obj is string))
                return def;
            // The comparison ignores case through the invariant culture, so "TRUE" and "true" both
            // count as true.
            return ((string) obj).ToLower(CultureInfo.InvariantCulture) == "true";
        }
    }
}
