/*
 * Drives PersistWindowComponent through its three stores: an XML file, the registry under the
 * current user, and custom save and load events. Most tests move and resize a shown form, close it
 * so its state is saved, and open a new form of the same class, which the component should
 * restore. Records are keyed by the form class's full name, so one XML file holds records for
 * several forms.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using BelroFen.Common.Forms.PersistWindowState;
using Microsoft.Win32;
using Xunit;

namespace BelroFen.Common.Tests
{
  /// <summary>
  /// An own subclass gives the saved record a FormId no other test form shares.
  /// </summary>
  public class PersistedForm : Form
  {
  }

  public class PersistWindowComponentTests
  {
    static readonly string FormId = typeof(PersistedForm).FullName;

    // A path in a folder that does not exist yet.
    static string NewXmlPath()
    {
      // A new GUID folder per call keeps tests from sharing a file; where no test creates the
      // folder, saving must make it.
      return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "WindowStateInfo.xml");
    }

    static WindowStateInfo ReadRecord(string xml, string formId)
    {
      var states = new WindowStates();
      states.ReadXml(xml);
      return states.GetWindowStateInfo(formId);
    }

    // Moves and resizes a shown form, closes it, and returns a new form of the same class, shown.
    static PersistedForm RoundTrip(Func<Form, PersistWindowComponent> join)
    {
      var form = new PersistedForm();
      // The component is joined before Show, so loading happens when the form opens and saving
      // when it closes.
      join(form);
      form.Show();
      form.Location = new Point(120, 90);
      form.Size = new Size(300, 200);
      form.Close();

      var reopened = new PersistedForm();
      join(reopened);
      reopened.Show();
      return reopened;
    }

    [Fact]
    public void XmlFileRestoresBoundsAndKeepsOtherRecords()
    {
      string xml = NewXmlPath();
      Directory.CreateDirectory(Path.GetDirectoryName(xml));
      // Seeds another form's record; the check after closing shows that saving merges into the
      // file instead of replacing it.
      new WindowStates { new WindowStateInfo { FormId = "Other.Form", Left = 7 } }.WriteXml(xml);

      using (var form = RoundTrip(f => new PersistWindowComponent { Form = f, XMLFilePath = xml }))
      {
        Assert.Equal(new Rectangle(120, 90, 300, 200), form.Bounds);
      }
      Assert.Equal(7, ReadRecord(xml, "Other.Form").Left);
    }

    [Fact]
    public void MinimisedIsSavedAsNormalUnlessAllowed()
    {
      foreach (bool allow in new[] { false, true })
      {
        string xml = NewXmlPath();
        var form = new PersistedForm();
        var component = new PersistWindowComponent { Form = form, XMLFilePath = xml };
        form.Show();
        // Replaces the state to save with a minimised one; on close it is stored as Normal when
        // AllowSaveMinimised is false, and as Minimized when it is true.
        component.SetWindowInfo(new WindowStateInfo
        {
          FormId = FormId,
          Left = form.Left,
          Top = form.Top,
          Width = form.Width,
          Height = form.Height,
          WindowState = FormWindowState.Minimized,
          AllowSaveMinimised = allow
        });
        form.Close();

        Assert.Equal(allow ? FormWindowState.Minimized : FormWindowState.Normal, ReadRecord(xml, FormId).WindowState);
      }
    }

    [Fact]
    public void InvalidXmlFileIsLeftAloneThenRewritten()
    {
      string xml = NewXmlPath();
      Directory.CreateDirectory(Path.GetDirectoryName(xml));
      // Unreadable content: opening must keep the form's own bounds and leave the file as it is,
      // and closing writes a readable record over it.
      File.WriteAllText(xml, "not xml");
      // Manual start position keeps the bounds set here instead of letting Windows place the form.
      var form = new PersistedForm { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 60, 250, 150) };
      new PersistWindowComponent { Form = form, XMLFilePath = xml };

      form.Show();
      Assert.Equal(new Rectangle(50, 60, 250, 150), form.Bounds);
      Assert.Equal("not xml", File.ReadAllText(xml));

      form.Close();
      Assert.Equal(50, ReadRecord(xml, FormId).Left);
    }

    [Fact]
    public void RegistryRestoresBounds()
    {
      // A GUID subkey keeps runs apart; the finally block deletes it, and false stops that delete
      // throwing when the key was never made.
      string path = "Software\\BelroFen.Common.Tests\\" + Guid.NewGuid();
      try
      {
        Func<Form, PersistWindowComponent> join = f => new PersistWindowComponent
        {
          Form = f,
          PersistMethod = PersistWindowComponent.PersistMethods.Registry,
          RegistryPath = path
        };
        using (var form = RoundTrip(join))
        {
          Assert.Equal(new Rectangle(120, 90, 300, 200), form.Bounds);
        }
      }
      finally
      {
        Registry.CurrentUser.DeleteSubKeyTree(path, false);
      }
    }

    [Fact]
    public void CustomEventsSaveAndLoad()
    {
      WindowStateInfo saved = null;
      Func<Form, PersistWindowComponent> join = f =>
      {
        var component = new PersistWindowComponent { Form = f, PersistMethod = PersistWindowComponent.PersistMethods.Custom };
        component.SaveStateEvent += (sender, info) => saved = info;
        // The first form finds nothing saved yet; the reopened one is given the saved record.
        component.LoadStateEvent += (sender, info) =>
        {
          if (saved != null)
          {
            component.SetWindowInfo(saved);
          }
        };
        return component;
      };
      using (var reopened = RoundTrip(join))
      {
        // The record handed to SaveStateEvent holds the bounds set in RoundTrip.
        Assert.Equal(new[] { 120, 90, 300, 200 }, new[] { saved.Left, saved.Top, saved.Width, saved.Height });
        Assert.Equal(new Rectangle(120, 90, 300, 200), reopened.Bounds);
      }
    }

    [Fact]
    public void EmptyXmlPathIsLoggedNotThrown()
    {
      // Captures Trace output, which is where ConfigLogger writes its entries.
      var log = new StringWriter();
      var listener = new TextWriterTraceListener(log);
      Trace.Listeners.Add(listener);
      try
      {
        var form = new PersistedForm();
        new PersistWindowComponent { Form = form, XMLFilePath = "" };
        form.Show();
        // Clears what opening logged, so only output from closing is checked.
        log.GetStringBuilder().Clear();
        form.Close();
        // Closing still completes and disposes the form although saving to an empty path fails.
        Assert.True(form.IsDisposed);
        Assert.Contains("XML File path is empty", log.ToString());
      }
      finally
      {
        Trace.Listeners.Remove(listener);
      }
    }
  }
}
