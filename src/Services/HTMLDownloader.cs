/*
 * Downloads a URL's text on a BackgroundWorker and raises DownloadCompleteEvent with the body once
 * the worker finishes. DownloadTextFileAsync starts the worker, DoWork fetches the response and
 * strips its quotes, and RunWorkerCompleted stores the body in Text and fires the event. A failed
 * download ends with no event and leaves Text as it was.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace BelroFen.Common.Services
{
    public delegate void DownloadCompleteHandler(string Text);

    public class HTMLDownloader
    {
        readonly BackgroundWorker backgroundWorker;
        public string Text="";
        public bool downloadOK;
        public event DownloadCompleteHandler DownloadCompleteEvent;
        public HTMLDownloader()
        {
            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerReportsProgress = false;
            backgroundWorker.WorkerSupportsCancellation = false;

            backgroundWorker.DoWork += backgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += backgroundWorker_RunWorkerCompleted;
            backgroundWorker.WorkerSupportsCancellation = true;
        }
        public void DownloadTextFileAsync(string URL)
        {
            // A call made while a download is running is dropped, not queued.
            if (!backgroundWorker.IsBusy)
            {
                downloadOK = false;
                backgroundWorker.RunWorkerAsync(URL);
            }
        }

        void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            DownloadFile(e, (string)e.Argument);
        }

        public void DownloadFile(DoWorkEventArgs e, string URL)
        {
            string downloadString;

            WebRequest webRequest = WebRequest.Create(URL);
            webRequest.Proxy = WebRequest.DefaultWebProxy;
            WebResponse webResponse;
            try
            {
                webResponse = webRequest.GetResponse();
            }
            catch (WebException)
            {
                // A null result makes RunWorkerCompleted skip the event; other exceptions, such as
                // a bad URL in WebRequest.Create, reach it through e.Error instead.
                e.Result = null;
                return;
            }

            using (StreamReader sr = new StreamReader(webResponse.GetResponseStream()))
            {
                downloadString = sr.ReadToEnd();
                sr.Close();
            }
            downloadString = downloadString.Replace("\"", "");
            // Written on the worker thread; it stays false after any failure because
            // DownloadTextFileAsync resets it before each start.
            downloadOK = true;
            e.Result = downloadString;
        }

        void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null || e.Result == null) return;
            Text = (string)e.Result;
            OnDownloadComplete(Text);
        }
        public void OnDownloadComplete(string Text)
        {
            if (DownloadCompleteEvent != null)
                DownloadCompleteEvent(Text);
        }
    }
}
