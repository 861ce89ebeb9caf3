/*
 * Wraps event handlers so they run on a form's UI thread. Each returned delegate checks
 * InvokeRequired: from another thread it calls the handler through Form.Invoke, which blocks until
 * the handler finishes; otherwise it calls the handler directly. One overload takes a generic
 * EventHandler and the other a plain one.
 */
using System;
using System.Windows.Forms;

namespace BelroFen.Common
{
    public static class FormExt
    {
        public static EventHandler<TEventArgs> ToUIThread<TEventArgs>(Form frm, EventHandler<TEventArgs> handler) where TEventArgs : EventArgs
        {
            // The lambda captures frm, so it keeps the form referenced for as long as the returned
            // delegate stays subscribed.
            return (sender, e) =>
            {
// ReSharper disable AccessToDisposedClosure
                if (frm.InvokeRequired)
                  frm.Invoke(handler, new object[] { sender, e });
                else
                    handler.Invoke(sender, e);

            };
// ReSharper restore AccessToDisposedClosure
        }
        public static EventHandler ToUIThread(Form frm, EventHandler handler)
        {
            return (sender, e) =>
            {
// ReSharper disable AccessToDisposedClosure
                    if (frm.InvokeRequired)
                        frm.Invoke(handler, new object[] { sender, e });
                    else
                        handler.Invoke(sender, e);

            };
// ReSharper restore AccessToDisposedClosure
        }

    }
}
