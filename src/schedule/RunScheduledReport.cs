using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Mail;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using ElraNo.net.obteren.arrow.datasource;
using ElraNo.net.obteren.arrow.datasource.xml;
using ElraNo.net.obteren.arrow.schedule.run;
using ElraNo.net.obteren.arrow.tools;
using ElraNo.net.obteren.arrow.utils;
using FileUtils = Kailua.net.obteren.utils.FileUtils;
using Trap = Kailua.net.obteren.utils.Trap;
using Report = net.obteren.api.csharp.Report;
using TemplateMetrics = net.obteren.api.csharp.TemplateMetrics;
using HtmlBitmap = net.obteren.api.csharp.HtmlBitmap;
using ReportDocx = net.obteren.api.csharp.ReportDocx;
using ReportHtml = net.obteren.api.csharp.ReportHtml;
using ReportPdf = net.obteren.api.csharp.ReportPdf;
using ReportPptx = net.obteren.api.csharp.ReportPptx;
using ReportRtf = net.obteren.api.csharp.ReportRtf;
using ReportText = net.obteren.api.csharp.ReportText;
using ReportXlsx = net.obteren.api.csharp.ReportXlsx;
using IReportDataSource = ObterenInterfaces.net.obteren.api.csharp.IReportDataSource;
using log4net;
using ElraNo.Resources;

namespace ElraNo.net.obteren.arrow.schedule
{
    // there are two scenarios we run. One is where we get a configured, open report profile from the web on arrow 3.X.
    // The other is where we have a schedule run item from arrow 2.X and we gather all the configuration ourselves.
    public class RunScheduledReport
    {
        /// <summary>
        /// run 'item' and save the report and optionally email it to some recepients.
        /// </summary>
        /// <param name="item">schedule item to run.</param>
        /// <returns>if there was a Save and it was successful this is the file saved. Otherwise it is null.</returns>
        public static ScheduleRunItem Run(ScheduleItem item)
        {
            string result = null;
            StringBuilder sentTo = new StringBuilder();

            try
            {
                string server = OptionsServer.EmailServer;
                string fromEmail = OptionsServer.EmailAddress;
                string saveFolder = item.SaveFolder;
                DocGlobal docData;
                using (Stream tis = FileUtils.GetStream(item.TemplateFileName))
                {
                    TemplateMetrics tinfo = Report.GetMetrics(tis);
                    bool hasConns = false;

                    // see what data sources the template thinks it has
                    docData = DocumentDataBuffer.LoadProfiles(tinfo.AutoTagData, item.TemplateFileName, ref hasConns, null, null, null) ?? new DocGlobal();
                }

                using (Report procRequest = CreateReport(item, docData))
                {
                    if (item.Format != Report.REPORT_TYPE.generic)
                    {
                        using (MemoryStream ms = (MemoryStream)procRequest.GetReport())
                        {
                            if (item.IsSaveReport)
                            {
                                int con;
                                int[] existing;
                                if (!Directory.Exists(saveFolder))
                                {
                                    Directory.CreateDirectory(saveFolder);
                                    Auditor.LogInfo(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                    Auditor.OPERATION.RUN, 
                                                    String.Format(GlobalStrings.RunScheduledReport_runReportCreateDir, saveFolder));
                                }
                                DirectoryInfo dir = new DirectoryInfo(saveFolder);
                                try
                                {
                                    FileInfo[] fileInfos = dir.GetFiles(item.Title + "_*." + item.Format.ToExtension(),
                                                                        SearchOption.TopDirectoryOnly);
                                    existing = new int[fileInfos.Length];
                                    con = 0;
                                    int maxExist = 0;

                                    // I am using FileInfo.Name instead of FullName because it is sufficient as we are
                                    // only trying to include the files within the current directory. Also, since Version2.0 
                                    // lacks "PathDescriptor" concept, it would be wise to stick to minimum signatures of 
                                    // FileSystemInfo class(base/super class of FileInfo) that should work in both framework version.
                                    foreach (FileInfo fi in fileInfos)
                                    {
                                        // skip subdirs
                                        if ((fi.Attributes & FileAttributes.Directory) != 0)
                                            continue;
                                        string x = fi.Name.Substring(item.Title.Length + 1);
                                        x = x.Substring(0, x.LastIndexOf('.'));
                                        int i;
                                        if (Int32.TryParse(x, out i))
                                        {
                                            existing[con++] = i;
                                            maxExist = Math.Max(maxExist, i);
                                        }
                                    }

                                    result = Path.Combine(saveFolder, item.Title + "_" + (maxExist + 1) + "." + item.Format.ToExtension());
                                }
                                catch (Exception)
                                {
                                    result = Path.Combine(saveFolder, item.Title + "." + item.Format.ToExtension());
                                    con = -1;
                                    existing = null;
                                }

                                using (Stream fs = new FileStream(result, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                                    ms.WriteTo(fs);
                                log.Info(String.Format(GlobalStrings.RunScheduledReport_runReportSavedFile, item.Title, result));

                                // delete file if too many exist
                                if (existing != null && item.SaveNum > 0 && con >= item.SaveNum)
                                {
                                    Array.Sort(existing);
                                    for (int i = 0; i <= existing.Length - item.SaveNum; i++)
                                    {
                                        string file = Path.Combine(saveFolder, item.Title + "_" + existing[i] + "." + item.Format.ToExtension());
                                        try
                                        {
                                            if (File.Exists(file))
                                                File.Delete(file);
                                        }
                                        catch (Exception e)
                                        {
                                            Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                            Auditor.OPERATION.RUN, String.Format(GlobalStrings.RunScheduledReport_runReportDeleteFailed, file, 
                                                                                                 e.Message));
                                        }
                                    }
                                }
                            }

                            if (item.IsEmailTo && !String.IsNullOrEmpty(server) && !String.IsNullOrEmpty(fromEmail))
                            {
                                // we will want any images as attachments, so see if we have any
                                ReportHtml html = procRequest as ReportHtml;
                                Attachment[] attachements = html != null && html.Bitmaps.Length > 0 ? new Attachment[html.Bitmaps.Length + 1] : 
                                    new Attachment[1];

                                // the attach report itself
                                ContentType dataType = new ContentType
                                {
                                    MediaType = item.Format.ToContentType(),
                                    Name = item.Title + "." + item.Format.ToExtension()
                                };
                                ms.Position = 0;
                                attachements[0] = new Attachment(ms, dataType);
                            
                                // and the images
                                MemoryStream[] msImages = new MemoryStream[html == null ? 0 : html.Bitmaps.Length];
                                if (html != null && html.Bitmaps.Length > 0)
                                {
                                    int i = 0;
                                    foreach (HtmlBitmap img in html.Bitmaps)
                                    {
                                        dataType = new ContentType
                                        {
                                            MediaType = "image/" + img.Filename.Substring(img.Filename.LastIndexOf('.') + 1),
                                            Name = img.Filename
                                        };
                                        msImages[i] = new MemoryStream(img.Filedata);
                                        attachements[i+1] = new Attachment(msImages[i], dataType);
                                        ++i;
                                    }
                                }

                                SmtpClient sc = new SmtpClient();
                                sc.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                                sc.Host = server;
                                string[] emails = item.EmailTo.Split(';');
                                string desc = String.IsNullOrEmpty(item.Description) ? item.Title : item.Description;
                                string message = String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessage, 
                                                                                          desc, 
                                                                                          Environment.UserName, 
                                                                                          Environment.MachineName);
                                byte[] messageHtml = enc.GetBytes(String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessageHtml, 
                                                                                                       desc,
                                                                                                       Environment.UserName,
                                                                                                       Environment.MachineName));
                                foreach (string t in emails)
                                {
                                    string email = t.Trim();
                                    if (email.Length <= 0)
                                        continue;
                                    MailMessage mm = new MailMessage(fromEmail, email, desc, message);
                                    AlternateView av = new AlternateView(new MemoryStream(messageHtml), "text/html");
                                    mm.AlternateViews.Add(av);
                                    foreach(Attachment at in attachements)
                                    {
                                        at.ContentStream.Position = 0;
                                        mm.Attachments.Add(at);
                                    }
                                    
                                    sc.Send(mm);
                                    sentTo.Append(email).Append(';');
                                }

                                foreach (MemoryStream msi in msImages)
                                    msi.Dispose();
                                log.Info(String.Format("Successfully emailed report {0} to recepients {1}", item.Title, item.EmailTo));
                            }
                        }
                    }
                }

                item.RunResult = null;
                log.Info(String.Format("Successfully ran scheduled report {0} (file:{1})", item.Title, item.TemplateFileName));
            }
            catch (Exception e)
            {
                item.RunResult = e.Message;
                log.Error(String.Format("Failed to run scheduled report {0} (file:{1})", item.Title, item.TemplateFileName), e);
            }
            return new ScheduleRunItem(item, result, sentTo.Length == 0 ? null : sentTo.ToString());
        }

        /// <summary>
        /// run 'item' and save the report and optionally email it to some recepients. This only works in arrow 3.X where we store
        /// everything we need for reports in the web DB.
        /// </summary>
        /// <param name="item">schedule item to run.</param>
        /// <param name="template">template to use</param>
        /// <param name="dspCollection">data sources to use</param>
        /// <returns>if there was a Save and it was successful this is the file saved. Otherwise it is null.</returns>
        public static ScheduleRunItem Run(ScheduleItem item, Stream template, DataSourceProfileCollection dspCollection)
        {
            string result = null;
            StringBuilder sentTo = new StringBuilder();

            Report procRequest = null;
            try
            {
                string server = OptionsServer.EmailServer;
                string fromEmail = OptionsServer.EmailAddress;
                string saveFolder = item.SaveFolder;
                DocGlobal docData = new DocGlobal();
                foreach (DataSourceProfile dataSourceProfile in dspCollection)
                {
                    docData.AddDatasource(dataSourceProfile);
                }

                procRequest = CreateReport(item, docData, template);

                MemoryStream ms = (MemoryStream) procRequest.GetReport();

                if (item.Format != Report.REPORT_TYPE.generic)
                {
                    if (item.IsSaveReport)
                    {
                        if (item.System == null || (item.System != "arrow 3")) // we never save anywhere but the web DB if this is an arrow 3 report
                        {
                            int[] existing;
                            if (!Directory.Exists(saveFolder))
                            {
                                Directory.CreateDirectory(saveFolder);
                                Auditor.LogInfo(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                Auditor.OPERATION.RUN,
                                                String.Format(GlobalStrings.RunScheduledReport_runReportCreateDir, saveFolder));
                            }
                            DirectoryInfo dir = new DirectoryInfo(saveFolder);
                            FileInfo[] fileInfos = dir.GetFiles(item.Title + "_*." + item.Format.ToExtension(),
                                                                SearchOption.TopDirectoryOnly);
                            existing = new int[fileInfos.Length];
                            int c = 0;
                            int maxExist = 0;

                            // I am using FileInfo.Name instead of FullName because it is sufficient as we are
                            // only trying to include the files within the current directory. Also, since Version2.0 
                            // lacks "PathDescriptor" concept, it would be wise to stick to minimum signatures of 
                            // FileSystemInfo class(base/super class of FileInfo) that should work in both framework version.
                            foreach (FileInfo fi in fileInfos)
                            {
                                // skip subdirs
                                if ((fi.Attributes & FileAttributes.Directory) != 0)
                                    continue;
                                string x = fi.Name.Substring(item.Title.Length + 1);
                                x = x.Substring(0, x.LastIndexOf('.'));
                                int i;
                                if (Int32.TryParse(x, out i))
                                {
                                    existing[c++] = i;
                                    maxExist = Math.Max(maxExist, i);
                                }
                            }

                            result = Path.Combine(saveFolder, item.Title + "_" + (maxExist + 1) + "." + item.Format.ToExtension());
                            using (Stream fs = new FileStream(result, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                                ms.WriteTo(fs);
                            log.Info(String.Format(GlobalStrings.RunScheduledReport_runReportSavedFile, item.Title, result));

                            // delete file if too many exist
                            if (item.SaveNum > 0 && c >= item.SaveNum)
                            {
                                Array.Sort(existing);
                                for (int i = 0; i <= existing.Length - item.SaveNum; i++)
                                {
                                    string file = Path.Combine(saveFolder, item.Title + "_" + existing[i] + "." + item.Format.ToExtension());
                                    try
                                    {
                                        if (File.Exists(file))
                                            File.Delete(file);
                                    }
                                    catch (Exception e)
                                    {
                                        Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                        Auditor.OPERATION.RUN, String.Format(GlobalStrings.RunScheduledReport_runReportDeleteFailed,
                                                                                             file, e.Message));
                                    }
                                }
                            }
                        }
                    }

                    if (item.IsEmailTo)
                    {
                        // we will want any images as attachments, so see if we have any
                        ReportHtml html = procRequest as ReportHtml;
                        Attachment[] attachements = html != null && html.Bitmaps.Length > 0 ? new Attachment[html.Bitmaps.Length + 1] :
                            new Attachment[1];

                        // the attach report itself
                        ContentType dataType = new ContentType
                        {
                            MediaType = item.Format.ToContentType(),
                            Name = item.Title + "." + item.Format.ToExtension()
                        };
                        ms.Position = 0;
                        attachements[0] = new Attachment(ms, dataType);

                        // and the images
                        MemoryStream[] msImages = new MemoryStream[html == null ? 0 : html.Bitmaps.Length];
                        if (html != null && html.Bitmaps.Length > 0)
                        {
                            int i = 0;
                            foreach (HtmlBitmap img in html.Bitmaps)
                            {
                                dataType = new ContentType
                                {
                                    MediaType = "image/" + img.Filename.Substring(img.Filename.LastIndexOf('.') + 1),
                                    Name = img.Filename
                                };
                                msImages[i] = new MemoryStream(img.Filedata);
                                attachements[i + 1] = new Attachment(msImages[i], dataType);
                                ++i;
                            }
                        }

                        SmtpClient sc = new SmtpClient();
                        sc.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        sc.Host = server;
                        string[] emails = item.EmailTo.Split(';');
                        string desc = String.IsNullOrEmpty(item.Description) ? item.Title : item.Description;
                        string message = String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessage, 
                                                                                  desc, 
                                                                                  Environment.UserName, 
                                                                                  Environment.MachineName);
                        if (ScheduleManager.IsArrow) // a hacked message is used for arrow 3.X
                            message = String.Format(GlobalStrings.RunScheduledReport_emailReportSubject, desc, 
                                                    Environment.UserName, Environment.MachineName);
                        byte[] messageHtml = enc.GetBytes(String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessageHtml,
                                                                                               desc,
                                                                                               Environment.UserName,
                                                                                               Environment.MachineName));
                        if (ScheduleManager.IsArrow) // a hacked message is used for arrow 3.X
                            messageHtml = enc.GetBytes(String.Format(GlobalStrings.RunScheduledReport_emailReportBody, desc,
                                                                     Environment.UserName, Environment.MachineName));
                        foreach (string t in emails)
                        {
                            string email = t.Trim();
                            if (email.Length <= 0)
                                continue;
                            MailMessage mm = new MailMessage(fromEmail, email, desc, message);
                            AlternateView av = new AlternateView(new MemoryStream(messageHtml), "text/html");
                            mm.AlternateViews.Add(av);
                            foreach (Attachment at in attachements)
                            {
                                at.ContentStream.Position = 0;
                                mm.Attachments.Add(at);
                            }

                            sc.Send(mm);
                            sentTo.Append(email).Append(';');
                        }

                        foreach (MemoryStream msi in msImages)
                            msi.Dispose();
                        log.Info(String.Format("Successfully emailed report {0} to recepients {1}", item.Title, item.EmailTo));
                    }
                }

                item.RunResult = null;
                log.Info(String.Format("Successfully ran scheduled report {0} (file:{1})", item.Title, item.TemplateFileName ?? "unknown sp file"));
            }
            catch (Exception e)
            {
                item.RunResult = e.Message;
                log.Error(String.Format("Failed to run scheduled report {0} (file:{1})", item.Title, item.TemplateFileName ?? "unknown sp file"), e);
            }
            ScheduleRunItem ret = new ScheduleRunItem(item, result, sentTo.Length == 0 ? null : sentTo.ToString());
            if (procRequest != null)
            {
                try
                {
                    ret.ReportStream = procRequest.GetReport();
                }
                finally
                {
                    procRequest.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// run 'item' and save the report and optionally email it to some recepients. This only works in arrow 3.X where we store
        /// everything we need for reports in the web DB.
        /// </summary>
        /// <param name="item">schedule item to run.</param>
        /// <param name="template">template to use</param>
        /// <param name="dataSources">data sources to use</param>
        /// <returns>if there was a Save and it was successful this is the file saved. Otherwise it is null.</returns>
        public static ScheduleRunItem Run(ScheduleItem item, Stream template, DataSourceBindingCollection dataSources)
        {
            string result = null;
            StringBuilder sentTo = new StringBuilder();

            Report procRequest = null;
            try
            {
                string server = OptionsServer.EmailServer;
                string fromEmail = OptionsServer.EmailAddress;
                string saveFolder = item.SaveFolder;
                procRequest = CreateReport(item, dataSources, template);

                MemoryStream ms = (MemoryStream)procRequest.GetReport();

                if (item.Format != Report.REPORT_TYPE.generic)
                {
                    if (item.IsSaveReport)
                    {
                        if (item.System == null || (item.System != "arrow 3")) // we never save anywhere but the web DB if this is an arrow 3 report
                        {
                            int[] existing;
                            if (!Directory.Exists(saveFolder))
                            {
                                Directory.CreateDirectory(saveFolder);
                                Auditor.LogInfo(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                Auditor.OPERATION.RUN,
                                                String.Format(GlobalStrings.RunScheduledReport_runReportCreateDir, saveFolder));
                            }
                            DirectoryInfo dir = new DirectoryInfo(saveFolder);
                            FileInfo[] fileInfos = dir.GetFiles(item.Title + "_*." + item.Format.ToExtension(),
                                                                SearchOption.TopDirectoryOnly);
                            existing = new int[fileInfos.Length];
                            int c = 0;
                            int maxExist = 0;

                            // I am using FileInfo.Name instead of FullName because it is sufficient as we are
                            // only trying to include the files within the current directory. Also, since Version2.0 
                            // lacks "PathDescriptor" concept, it would be wise to stick to minimum signatures of 
                            // FileSystemInfo class(base/super class of FileInfo) that should work in both framework version.
                            foreach (FileInfo fi in fileInfos)
                            {
                                // skip subdirs
                                if ((fi.Attributes & FileAttributes.Directory) != 0)
                                    continue;
                                string x = fi.Name.Substring(item.Title.Length + 1);
                                x = x.Substring(0, x.LastIndexOf('.'));
                                int i;
                                if (Int32.TryParse(x, out i))
                                {
                                    existing[c++] = i;
                                    maxExist = Math.Max(maxExist, i);
                                }
                            }

                            result = Path.Combine(saveFolder, item.Title + "_" + (maxExist + 1) + "." + item.Format.ToExtension());
                            using (Stream fs = new FileStream(result, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                                ms.WriteTo(fs);
                            log.Info(String.Format(GlobalStrings.RunScheduledReport_runReportSavedFile, item.Title, result));

                            // delete file if too many exist
                            if (item.SaveNum > 0 && c >= item.SaveNum)
                            {
                                Array.Sort(existing);
                                for (int i = 0; i <= existing.Length - item.SaveNum; i++)
                                {
                                    string file = Path.Combine(saveFolder, item.Title + "_" + existing[i] + "." + item.Format.ToExtension());
                                    try
                                    {
                                        if (File.Exists(file))
                                            File.Delete(file);
                                    }
                                    catch (Exception e)
                                    {
                                        Auditor.LogWarn(EventWrapper.EVENT_SOURCE.AUTO_TAG_SERVER, Auditor.MODULE.EVENT_RUN,
                                                        Auditor.OPERATION.RUN, String.Format(GlobalStrings.RunScheduledReport_runReportDeleteFailed,
                                                                                             file, e.Message));
                                    }
                                }
                            }
                        }
                    }

                    if (item.IsEmailTo)
                    {
                        // we will want any images as attachments, so see if we have any
                        ReportHtml html = procRequest as ReportHtml;
                        Attachment[] attachements = html != null && html.Bitmaps.Length > 0 ? new Attachment[html.Bitmaps.Length + 1] :
                            new Attachment[1];

                        // the attach report itself
                        ContentType dataType = new ContentType
                        {
                            MediaType = item.Format.ToContentType(),
                            Name = item.Title + "." + item.Format.ToExtension()
                        };
                        ms.Position = 0;
                        attachements[0] = new Attachment(ms, dataType);

                        // and the images
                        MemoryStream[] msImages = new MemoryStream[html == null ? 0 : html.Bitmaps.Length];
                        if (html != null && html.Bitmaps.Length > 0)
                        {
                            int i = 0;
                            foreach (HtmlBitmap img in html.Bitmaps)
                            {
                                dataType = new ContentType
                                {
                                    MediaType = "image/" + img.Filename.Substring(img.Filename.LastIndexOf('.') + 1),
                                    Name = img.Filename
                                };
                                msImages[i] = new MemoryStream(img.Filedata);
                                attachements[i + 1] = new Attachment(msImages[i], dataType);
                                ++i;
                            }
                        }

                        SmtpClient sc = new SmtpClient();
                        sc.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                        sc.Host = server;
                        string[] emails = item.EmailTo.Split(';');
                        string desc = String.IsNullOrEmpty(item.Description) ? item.Title : item.Description;
                        string message = String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessage, 
                                                                                  desc, 
                                                                                  Environment.UserName, 
                                                                                  Environment.MachineName);
                        if (ScheduleManager.IsArrow) // a hacked message is used for arrow 3.X
                            message = String.Format(GlobalStrings.RunScheduledReport_emailReportSubject, desc, 
                                                    Environment.UserName, Environment.MachineName);
                        byte[] messageHtml = enc.GetBytes(String.Format(GlobalStrings.RunScheduledReport_runReportMailedRptMessageHtml,
                                                                                                     desc,
                                                                                                     Environment.UserName,
                                                                                                     Environment.MachineName));
                        if (ScheduleManager.IsArrow) // a hacked message is used for arrow 3.X
                            messageHtml = enc.GetBytes(String.Format(GlobalStrings.RunScheduledReport_emailReportBody, desc,
                                                                     Environment.UserName, Environment.MachineName));
                        foreach (string t in emails)
                        {
                            string email = t.Trim();
                            if (email.Length <= 0)
                                continue;
                            MailMessage mm = new MailMessage(fromEmail, email, desc, message);
                            AlternateView av = new AlternateView(new MemoryStream(messageHtml), "text/html");
                            mm.AlternateViews.Add(av);
                            foreach (Attachment at in attachements)
                            {
                                at.ContentStream.Position = 0;
                                mm.Attachments.Add(at);
                            }

                            sc.Send(mm);
                            sentTo.Append(email).Append(';');
                        }

                        foreach (MemoryStream msi in msImages)
                            msi.Dispose();
                        log.Info(String.Format("Successfully emailed report {0} to recepients {1}", item.Title, item.EmailTo));
                    }
                }

                item.RunResult = null;
                log.Info(String.Format("Successfully ran scheduled report {0} (file:{1})", item.Title, item.TemplateFileName ?? "unknown sp file"));
            }
            catch (Exception e)
            {
                item.RunResult = e.Message;
                log.Error(String.Format("Failed to run scheduled report {0} (file:{1})", item.Title, item.TemplateFileName ?? "unknown sp file"), e);
            }
            ScheduleRunItem ret = new ScheduleRunItem(item, result, sentTo.Length == 0 ? null : sentTo.ToString());
            if (procRequest != null)
            {
                try
                {
                    ret.ReportStream = procRequest.GetReport();
                }
                finally
                {
                    procRequest.Dispose();
                }
            }
            return ret;
        }

        /// <summary>
        /// create a report from the given schedule item. We assume that the template name in the item gives is a docx with
        /// auto tags. We use the template name to extract the AutoTagData from it. As such, the template had better be a real
        /// template (with web connections).
        /// </summary>
        /// <param name="item">scheule item to create report for. We use the template and data sources in item.</param>
        /// <param name="docData">data soucres we create</param>
        /// <returns>the report (open)</returns>
        public static Report CreateReport(ScheduleItem item, DocGlobal docData) 
        {
            using (Stream template = FileUtils.GetStream(item.TemplateFileName))
            {
                return CreateReport(item, docData, template);
            }
        }

        /// <summary>
        /// create a report from the given schedule item.
        /// </summary>
        /// <param name="item">scheule item to create report for. We use the template and data sources in item.</param>
        /// <param name="docData">data soucres we create</param>
        /// <param name="template">where the report template is coming from.</param>
        /// <returns>the report (open)</returns>
        public static Report CreateReport(ScheduleItem item, DocGlobal docData, Stream template)
        {
            Report result = null;
            try
            {
                result = CreateReportGen(item, template);
                SetReportLocale(result);
                foreach (DataSourceProfile prof in docData.AllDataSources)
                {
                    IReportDataSource ds = GetIReportDataSource(item, prof);
                    try
                    {
                        SetDataSourceVarMap(item, ds);
                        if (!String.IsNullOrEmpty(prof.RootPath))
                            result.BaseDirectory = prof.RootPath;
                        else
                            SetReportRootDirFromItem(item, result);
                        result.ProcessData(ds, prof.Name);
                    }
                    finally
                    {
                        if (ds != null)
                            ds.Close();
                    }
                }
                result.ProcessComplete();

                return result;
            }
            catch (Exception)
            {
                if (result != null)
                    result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// create a report from the given schedule item.
        /// </summary>
        /// <param name="item">scheule item to create report for. We use the template and data sources in item.</param>
        /// <param name="dataSources">data soucres we create</param>
        /// <param name="template">where the report template is coming from.</param>
        /// <returns>the report (open)</returns>
        public static Report CreateReport(ScheduleItem item, DataSourceBindingCollection dataSources, Stream template)
        {
            Report result = null;
            try
            {
                result = CreateReportGen(item, template);
                SetReportLocale(result);
                foreach (DataSourceBinding bind in dataSources)
                {
                    IReportDataSource ds = bind.DataSource;
                    try
                    {
                        SetDataSourceVarMap(item, ds);
                        SetReportRootDirFromItem(item, result);
                        result.ProcessData(ds, bind.Name);
                    }
                    finally
                    {
                        if (ds != null)
                            ds.Close();
                    }
                }
                result.ProcessComplete();

                return result;
            }
            catch (Exception)
            {
                if (result != null)
                    result.Dispose();
                throw;
            }
        }

        /// <summary>
        /// the document writes out a read map we pass into the data source on process calls; this is it.
        /// </summary>
        /// <param name="item">item we are running.</param>
        /// <param name="ds">data source we need to create the write map for.</param>
        private static void SetDataSourceVarMap(ScheduleItem item, IReportDataSource ds)
        {
            DateTime now = DateTime.Now.Date;
            System.Globalization.DateTimeFormatInfo dtFormat = item.Period.Culture.DateTimeFormat;
            System.Globalization.Calendar calendar = item.Period.Culture.Calendar;
            IDictionary<string, object> varMap = new Dictionary<string, object>();
            foreach (ScheduleVarItem varValue in item.Variables)
            {
                switch (varValue.CalOffset)
                {
                    case ScheduleVarItem.CAL_OFFSET.FIXED:
                        varMap.Add(varValue.Name, varValue.Value);
                        break;
                    case ScheduleVarItem.CAL_OFFSET.TODAY:
                        varMap.Add(varValue.Name, now.ToString(dtFormat.ShortDatePattern));
                        break;
                    case ScheduleVarItem.CAL_OFFSET.START_OF_WEEK:
                        DateTime DST = now;
                        while (DST.DayOfWeek != item.Period.Culture.DateTimeFormat.FirstDayOfWeek)
                            DST = DST.AddDays(-1);
                        varMap.Add(varValue.Name, DST.ToString(dtFormat.ShortDatePattern));
                        break;
                    case ScheduleVarItem.CAL_OFFSET.START_OF_MONTH:
                        Trap.trap(); // untested
                        varMap.Add(varValue.Name, 
                                   calendar.AddDays(now, 1 - now.Day).ToString(dtFormat.ShortDatePattern));
                        break;
                    case ScheduleVarItem.CAL_OFFSET.START_OF_QUARTER:
                        Trap.trap(); // untested
                        DateTime DQ = calendar.AddDays(now, 1 - now.Day);
                        DQ = calendar.AddMonths(DQ, -(now.Month - 1) % 3);
                        varMap.Add(varValue.Name, DQ.ToString(dtFormat.ShortDatePattern));
                        break;
                    case ScheduleVarItem.CAL_OFFSET.START_OF_YEAR:
                        Trap.trap(); // untested
                        DateTime DY = calendar.AddDays(now, 1 - now.Day);
                        DY = calendar.AddMonths(DY, 1 - DY.Month);
                        varMap.Add(varValue.Name, DY.ToString(dtFormat.ShortDatePattern));
                        break;
                    default:
                        throw new ArgumentException("unknown offset " + varValue.CalOffset);
                }
            }
            ds.Map = varMap;
        }

        /// <summary>
        /// create a basic report before any connections are added.
        /// </summary>
        /// <param name="item">current schedule item this report is coming from</param>
        /// <param name="template">presumably the report template</param>
        /// <returns>the report</returns>
        private static Report CreateReportGen(ScheduleItem item, Stream template)
        {
            switch (item.Format)
            {
                case Report.REPORT_TYPE.DOCX:
                    return new ReportDocx(template);
                case Report.REPORT_TYPE.HTML_WORD_DIV:
                    return new ReportHtml(template);
                case Report.REPORT_TYPE.PDF:
                    return new ReportPdf(template);
                case Report.REPORT_TYPE.PPTX:
                    return new ReportPptx(template);
                case Report.REPORT_TYPE.RTF:
                    return new ReportRtf(template);
                case Report.REPORT_TYPE.TEXT:
                    return new ReportText(template);
                case Report.REPORT_TYPE.XLSX_TRY_XLS:
                    return new ReportXlsx(template);
                default:
                    throw new ApplicationException("unknown report extension " + item.Format);
            }
        }

        /// <summary>
        /// set the current locale to the report
        /// </summary>
        /// <param name="procRequest">the report</param>
        private static void SetReportLocale(Report procRequest)
        {
            string loc = MiscUtils.LocaleAsString;
            if (loc != null)
                procRequest.Locale = loc;
            procRequest.ProcessSetup();
        }

        /// <summary>
        /// from the given item and data source profile create a WW data source for it.
        /// </summary>
        /// <param name="item">item that we are running to produce a report.</param>
        /// <param name="prof">data source profile this WW data source is for</param>
        /// <returns></returns>
        private static IReportDataSource GetIReportDataSource(ScheduleItem item, DataSourceProfile prof)
        {
            IReportDataSource ds = null;
            try
            {
                XmlDataSourceInfo xmlDtSrcInfo = prof.DataSourceInfo as XmlDataSourceInfo;
                if (xmlDtSrcInfo != null)
                {
                    if (xmlDtSrcInfo.Url.Length == 0)
                        throw new ApplicationException("Data source " + prof.Name + " has no xml file");
                    Trap.trap(xmlDtSrcInfo.Url.IndexOf(':') > 1);
                    Trap.trap(xmlDtSrcInfo.Url.IndexOf(':') <= 1);
                    Trap.trap(xmlDtSrcInfo.Datasets.Length > 0);
                }
                else
                    Trap.trap();

                ds = prof.DataSourceInfo.EngineDataSource;
            }
            catch (Exception)
            {
                if (ds != null)
                    ds.Close();
                throw;
            }
            return ds;
        }

        /// <summary>
        /// if it's not set explicitly, set up the base directory of the report to be the directory of the report being run.
        /// </summary>
        /// <param name="item">item we are running</param>
        /// <param name="procRequest">report being produced.</param>
        private static void SetReportRootDirFromItem(ScheduleItem item, Report procRequest)
        {
            // if not a full root, then the report stuff is _REALLY_ settings this stuff as web stuff is
            // able not to depend on the filesystem.
            string dir = Path.GetDirectoryName(item.TemplateFileName);
            if (dir != null && dir.Length > 0)
                procRequest.BaseDirectory = dir;
        }

        private static readonly UTF8Encoding enc = new UTF8Encoding();
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
