/*
 * Tests HTMLDownloader against an HttpListener on a free loopback port, run on a background
 * thread. The listener answers every request with the same quoted body, with status 404 on any
 * path other than the root. One test checks that the completion event and Text give the body with
 * its quotes removed; the other checks that a 404 raises no event and leaves downloadOK false.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelroFen.Common.Services;
using Xunit;

namespace BelroFen.Common.Tests
{
    public class HTMLDownloaderTests : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string url;
        readonly ManualResetEvent served = new ManualResetEvent(false);

        public HTMLDownloaderTests()
        {
            // Binding port 0 lets the system pick a free port; the socket is stopped so
            // HttpListener can take that port.
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            url = "http://127.0.0.1:" + ((IPEndPoint)socket.LocalEndpoint).Port + "/";
            socket.Stop();
            listener.Prefixes.Add(url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            // GetContext throws HttpListenerException once Dispose closes the listener, which ends
            // this thread.
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (HttpListenerException)
                {
                    return;
                }
                byte[] page = Encoding.UTF8.GetBytes("say \"hello\"");
                if (context.Request.Url.AbsolutePath != "/")
                {
                    context.Response.StatusCode = 404;
                }
                // The body goes out even with a 404, so the missing-page test turns on the status
                // code, not on an empty reply.
                context.Response.OutputStream.Write(page, 0, page.Length);
                context.Response.Close();
                // Signals after each answered request, which lets the missing-page test know its
                // request was served.
                served.Set();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }

        [Fact]
        public void DownloadsTextWithoutQuotes()
        {
            var downloader = new HTMLDownloader();
            string received = null;
            var done = new ManualResetEvent(false);
            // The event may be raised off the test thread, so the handler signals a wait handle
            // rather than the test polling.
            downloader.DownloadCompleteEvent += text => { received = text; done.Set(); };

            downloader.DownloadTextFileAsync(url);

            Assert.True(done.WaitOne(10000));
            // The served body holds two double quotes; the expected text has none.
            Assert.Equal("say hello", received);
            Assert.Equal("say hello", downloader.Text);
            Assert.True(downloader.downloadOK);
        }

        [Fact]
        public void MissingPageRaisesNoEvent()
        {
            var downloader = new HTMLDownloader();
            bool raised = false;
            downloader.DownloadCompleteEvent += text => raised = true;

            downloader.DownloadTextFileAsync(url + "missing");

            Assert.True(served.WaitOne(10000));
            // No event can be awaited for its absence, so the test allows half a second for a
            // wrong event to arrive.
            Thread.Sleep(500);
            Assert.False(raised);
            Assert.False(downloader.downloadOK);
        }
    }
}
