using System;
using System.Windows.Forms;
using BelroFen.Common;
using BelroFen.Common.Forms.PersistWindowState;
using BelroFen.Common.Services;

namespace Example
{
    /// <summary>
    /// Shows the text at the URL given as the first argument, with a link that opens it in the
    /// browser. The window reopens where, and as large as, it was closed.
    /// </summary>
    public class MainForm : Form
    {
        readonly string mUrl;
        readonly HTMLDownloader mDownloader = new HTMLDownloader();

        public MainForm(string url)
        {
            mUrl = url;
            Text = "BelroFen.Common example";
            var text = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };
            // The downloader raises no event when nothing comes back, so this line stays.
            text.Text = "Nothing came back from " + url;
            var link = new LinkLabel { Text = url, Dock = DockStyle.Top };
            link.LinkClicked += (sender, e) => WebHelper.VisitWebsite(mUrl);
            Controls.Add(text);
            Controls.Add(link);

            mDownloader.DownloadCompleteEvent += downloaded => text.Text = downloaded;
            // Saves to WindowStateInfo.xml beside the exe.
            new PersistWindowComponent { Form = this };
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            mDownloader.DownloadTextFileAsync(mUrl);
        }
    }

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new MainForm(args.Length > 0 ? args[0] : "http://127.0.0.1:8000/"));
        }
    }
}
