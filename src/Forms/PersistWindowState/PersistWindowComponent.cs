/*
 * Saves and restores a WinForms form's position, size and window state between runs. Assigning
 * Form hooks the form's Load, Move, Resize and Closing events. Move and Resize keep the shared
 * mWindowInfo current, Load restores the saved values, and Closing writes them back. PersistMethod
 * picks where the values go: per-form values under a current-user registry key, one XML file
 * holding a WindowStates list, or the LoadStateEvent and SaveStateEvent handlers for Custom.
 * Errors while loading or saving are logged through ConfigLogger rather than thrown into the
 * form's event.
 */
using System;
using ComponentModel = System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Win32 = Microsoft.Win32;
using BitFactory.Logging;

namespace BelroFen.Common.Forms.PersistWindowState
{
  public class PersistWindowComponent : System.ComponentModel.Component
  {
    /// <summary>
    /// Live record of the form's state. It is seeded with the form size by the Form setter and
    /// updated by OnMove and OnResize. A loaded XML entry or SetWindowInfo may replace it.
    /// </summary>
    private WindowStateInfo mWindowInfo = new WindowStateInfo();
    /// <summary>
    /// In-memory copy of the XML file. It is reloaded from disk before each save, so entries for
    /// other forms are kept.
    /// </summary>
    private readonly WindowStates windowStates;

    public PersistWindowComponent(ComponentModel.IContainer container)
    {
      windowStates = new WindowStates();

      //Required for Windows.Forms Class Composition Designer support
      container.Add(this);

      // Required by the Windows.Forms Component Designer
      InitializeComponent();
    }

    public PersistWindowComponent()
    {
      windowStates = new WindowStates();

      // Required by the Windows.Forms Component Designer
      InitializeComponent();
    }

    /// <summary>
    /// The handler receives the live mWindowInfo object itself, not a copy.
    /// </summary>
    public delegate void WindowStateDelegate(object sender, WindowStateInfo WindowInfo);

    /// <summary>
    /// Raised on the form's Load only in Custom mode. Nothing is applied to the form unless the
    /// handler does it, for example by calling SetWindowInfo.
    /// </summary>
    public event WindowStateDelegate LoadStateEvent;
    /// <summary>
    /// Raised on the form's Closing only in Custom mode, after a minimised state has been changed
    /// to Normal unless AllowSaveMinimised is set.
    /// </summary>
    public event WindowStateDelegate SaveStateEvent;

    /// <summary>
    /// Read each time Load or Closing fires, so it must be set before the form loads to affect
    /// restoring.
    /// </summary>
    private PersistMethods mPersistMethod = PersistMethods.XMLFile;
    [ComponentModel.DefaultValue(PersistMethods.XMLFile)]
    [ComponentModel.Description("Method of persisting window state information.")]
    [ComponentModel.Category("Persist Configuration")]
    public PersistWindowComponent.PersistMethods PersistMethod
    {
      get
      {
        return mPersistMethod;
      }
      set
      {
        mPersistMethod = value;
      }
    }

    /// <summary>
    /// Gets and Sets if to persist the size if the window
    /// </summary>
    [ComponentModel.DefaultValue(true)]
    [ComponentModel.Description("Persist the window size.")]
    [ComponentModel.Category("Persist Configuration")]
    public bool PersistWindowSize { get; set; } = true;

    public enum PersistMethods
    {
      Registry,
      XMLFile,
      Custom
    }

    private string mRegistryPath = "";
    [ComponentModel.DefaultValue("")]
    [ComponentModel.Description("Path for saving XML file info to.")]
    [ComponentModel.Category("Persist Configuration")]
    public string XMLFilePath
    {
      get
      {
        return mXmlFilePath;
      }
      set
      {
        mXmlFilePath = value;
      }
    }

    /// <summary>
    /// Relative default, replaced by a path beside the entry assembly when Form is assigned.
    /// </summary>
    private string mXmlFilePath = "WindowState.xml";
    [ComponentModel.DefaultValue("")]
    [ComponentModel.Description("Path for saving info to registry.")]
    [ComponentModel.Category("Persist Configuration")]
    public string RegistryPath
    {
      get
      {
        return mRegistryPath;
      }
      set
      {
        mRegistryPath = value;
      }
    }

    /// <summary>
    /// Can be assigned only once. Later assignments are ignored, so the form's events are hooked
    /// only a single time.
    /// </summary>
    private Form mParentForm;
    [ComponentModel.Browsable(false)]
    public Form Form
    {
      get
      {
        if ((mParentForm == null))
        {
          // At design time nothing has been assigned, so the form being designed is taken from the
          // designer host's root component. At run time the getter only returns what was assigned.
          if ((Site != null) && Site.DesignMode)
          {
            var host = (IDesignerHost) GetService(typeof (IDesignerHost));
            if ((host != null))
            {
              object rootComponent = host.RootComponent;
              if ((rootComponent != null))
              {
                mParentForm = (Form) rootComponent;
              }
            }
          }
        }
        return mParentForm;
      }

      set
      {
        if (mParentForm != null)
        {
          return;
        }
        else if ((value != null))
        {
          // Assigning Form overwrites RegistryPath and XMLFilePath below, so custom paths take
          // effect only if they are set after Form.
          mParentForm = value;
          mParentForm.Closing += OnClosing;
          mParentForm.Resize += OnResize;
          mParentForm.Move += OnMove;
          mParentForm.Load += OnLoad;
          mWindowInfo.Width = mParentForm.Width;
          mWindowInfo.Height = mParentForm.Height;
          // The form's full type name, e.g. MyApp.MainForm, keys its entry in the XML file and
          // prefixes its registry value names.
          mWindowInfo.FormId = mParentForm.GetType().Namespace + "." + mParentForm.GetType().Name;
          // Key path under HKEY_CURRENT_USER: Software, then the form's CompanyName, then the
          // entry assembly's name.
          mRegistryPath = "Software\\" + mParentForm.CompanyName + "\\" + Assembly.GetEntryAssembly().GetName().Name;
          // Puts WindowStateInfo.xml in the folder of the entry executable.
          mXmlFilePath = Directory.GetParent(Assembly.GetEntryAssembly().Location) + "\\WindowStateInfo.xml";
        }
      }
    }

    /// <summary>
    /// Applies a state supplied from outside. Form must already be assigned. The passed object
    /// becomes the live record that later Move, Resize and save steps update.
    /// </summary>
    public void SetWindowInfo(WindowStateInfo WindowInfo)
    {
      mWindowInfo = WindowInfo;
      mParentForm.Location = new System.Drawing.Point(mWindowInfo.Left, mWindowInfo.Top);
      if (PersistWindowSize)
      {
        mParentForm.Size = new System.Drawing.Size(mWindowInfo.Width, mWindowInfo.Height);
      }
      mParentForm.WindowState = mWindowInfo.WindowState;
    }

    private void OnResize(object sender, EventArgs e)
    {
      // Only Normal-state sizes are recorded, so maximising or minimising never overwrites the
      // size to restore to.
      if ((mParentForm.WindowState == FormWindowState.Normal))
      {
        mWindowInfo.Width = mParentForm.Width;
        mWindowInfo.Height = mParentForm.Height;
      }
    }

    private void OnMove(object sender, EventArgs e)
    {
      if ((mParentForm.WindowState == FormWindowState.Normal))
      {
        mWindowInfo.Left = mParentForm.Left;
        mWindowInfo.Top = mParentForm.Top;
      }
      mWindowInfo.WindowState = mParentForm.WindowState;
    }

    private void OnClosing(object sender, ComponentModel.CancelEventArgs e)
    {
      try
      {
        // Unless AllowSaveMinimised is set, a minimised window is saved as Normal so it does not
        // reopen minimised. This changes mWindowInfo itself.
        if ((!mWindowInfo.AllowSaveMinimised && mWindowInfo.WindowState == FormWindowState.Minimized))
        {
          mWindowInfo.WindowState = FormWindowState.Normal;
        }
        switch (mPersistMethod)
        {
          case PersistMethods.XMLFile:
            if ((mXmlFilePath == ""))
            {
              throw (new Exception("XML File path is empty"));
            }
            SaveInfoToXmlFile();
            break;
          case PersistMethods.Registry:
            if ((mRegistryPath == ""))
            {
              throw (new Exception("Registry File path is empty"));
            }
            SaveInfoToRegistry();
            break;
          case PersistMethods.Custom:
            if ((SaveStateEvent != null))
            {
              SaveStateEvent(this, mWindowInfo);
            }
            break;
        }
      }
      catch (Exception ex)
      {
        // Errors are logged and swallowed, so the form still closes.
        BitFactory.Logging.ConfigLogger.Instance.LogError(ex);
      }
    }

    private void OnLoad(object sender, EventArgs e)
    {
      try
      {
        switch (mPersistMethod)
        {
          case PersistMethods.XMLFile:
            if ((mXmlFilePath == ""))
            {
              throw (new Exception("XML File path is empty"));
            }
            LoadInfoFromXmlFile();
            break;
          case PersistMethods.Registry:
            if ((mRegistryPath == ""))
            {
              throw (new Exception("Registry File path is empty"));
            }
            LoadInfoFromRegistry();
            break;
          case PersistMethods.Custom:
            if ((LoadStateEvent != null))
            {
              LoadStateEvent(this, mWindowInfo);
            }
            break;
        }
      }
      catch (Exception ex)
      {
        BitFactory.Logging.ConfigLogger.Instance.LogError(ex);
      }
    }

    /// <summary>
    /// Reads one value per property, named by form type plus suffix, e.g. MyApp.MainForm_Left. A
    /// missing name falls back to the form's current value. If the key is absent, nothing changes.
    /// </summary>
    private void LoadInfoFromRegistry()
    {
      using Win32.RegistryKey key = Win32.Registry.CurrentUser.OpenSubKey(mRegistryPath);
      string keyName = mParentForm.GetType().Namespace + "." + mParentForm.GetType().Name;
      if ((key != null))
      {
        int left = (int)key.GetValue(keyName + "_" + "Left", mParentForm.Left);
        int top = (int)key.GetValue(keyName + "_" + "Top", mParentForm.Top);
        int width = (int)key.GetValue(keyName + "_" + "Width", mParentForm.Width);
        int height = (int)key.GetValue(keyName + "_" + "Height", mParentForm.Height);
        var state = (FormWindowState)(key.GetValue(keyName + "_" + "WindowState", (int)(mParentForm.WindowState)));
        mParentForm.Location = new System.Drawing.Point(left, top);
        if (PersistWindowSize)
        {
          mParentForm.Size = new System.Drawing.Size(width, height);
        }
        mParentForm.WindowState = state;
        mWindowInfo.Left = mParentForm.Left;
        mWindowInfo.Top = mParentForm.Top;
        mWindowInfo.Height = mParentForm.Height;
        mWindowInfo.Width = mParentForm.Width;
        mWindowInfo.WindowState = mParentForm.WindowState;
      }
    }

    /// <summary>
    /// CreateSubKey opens the key or creates it if missing. The ints are stored as DWORD values,
    /// which the (int) casts in LoadInfoFromRegistry expect.
    /// </summary>
    private void SaveInfoToRegistry()
    {
      using Win32.RegistryKey key = Win32.Registry.CurrentUser.CreateSubKey(mRegistryPath);
      string keyName = mParentForm.GetType().Namespace + "." + mParentForm.GetType().Name;
      key.SetValue(keyName + "_" + "Left", mWindowInfo.Left);
      key.SetValue(keyName + "_" + "Top", mWindowInfo.Top);
      key.SetValue(keyName + "_" + "Width", mWindowInfo.Width);
      key.SetValue(keyName + "_" + "Height", mWindowInfo.Height);
      key.SetValue(keyName + "_" + "WindowState", (int)(mWindowInfo.WindowState));
    }

    /// <summary>
    /// Does nothing when the file is missing, so on a first run mWindowInfo stays as filled by the
    /// Form setter and the Move and Resize events.
    /// </summary>
    private void LoadInfoFromXmlFile()
    {
      string keyName = mParentForm.GetType().Namespace + "." + mParentForm.GetType().Name;

      if (File.Exists(mXmlFilePath))
      {
        try
        {
          // ReadXml clears the list and logs instead of throwing, so an unreadable file leads to
          // the not-found branch below.
          windowStates.ReadXml(mXmlFilePath);

          // The entry returned still belongs to windowStates, so later Move and Resize updates
          // change that list entry too.
          mWindowInfo = windowStates.GetWindowStateInfo(keyName);

          if (mWindowInfo != null)
          {
            mParentForm.Location = new System.Drawing.Point(mWindowInfo.Left, mWindowInfo.Top);
            if (PersistWindowSize)
            {
              mParentForm.Size = new System.Drawing.Size(mWindowInfo.Width, mWindowInfo.Height);
            }
            mParentForm.WindowState = mWindowInfo.WindowState;
          }
          else
          {
            // With no stored entry for this form, a record is started from its current bounds,
            // keyed by type name, for the next save.
            mWindowInfo = new WindowStateInfo
            {
              FormId = keyName,
              Left = mParentForm.Left,
              Top = mParentForm.Top,
              Height = mParentForm.Height,
              Width = mParentForm.Width,
              WindowState = mParentForm.WindowState
            };
          }

          if (!File.Exists(mXmlFilePath))
          {
            OnClosing(null, null);
          }
        }
        catch(Exception ex)
        {
          BitFactory.Logging.ConfigLogger.Instance.LogError(ex);
        }
      }
    }

    /// <summary>
    /// Reloads the file so that other forms' entries survive. It then updates this form's entry by
    /// FormId, or appends it, and writes the whole list back.
    /// </summary>
    private void SaveInfoToXmlFile(bool secondAttempt = false)
    {
      try
      {
        windowStates.ReadXml(mXmlFilePath);

        var winState = windowStates.GetWindowStateInfo(mWindowInfo.FormId);
        if (winState == null)
        {
          windowStates.Add(mWindowInfo);
        }
        else
        {
          winState.Height = mWindowInfo.Height;
          winState.Width = mWindowInfo.Width;
          winState.Top = mWindowInfo.Top;
          winState.Left = mWindowInfo.Left;
          winState.AllowSaveMinimised = mWindowInfo.AllowSaveMinimised;
          winState.WindowState = mWindowInfo.WindowState;
        }
        var file = new FileInfo(mXmlFilePath);
        
        // Creates a missing directory so the first save can write the file.
        if(!file.Directory.Exists)
        {
          Directory.CreateDirectory(file.Directory.FullName);
        }

        windowStates.WriteXml(XMLFilePath);
      }
      catch(Exception ex)
      {
        // A failed save is retried once after a 10 ms pause. If the retry fails too, the error is
        // logged and the state is not saved.
        if(secondAttempt)
        {
          BitFactory.Logging.ConfigLogger.Instance.LogError(ex);
        }
        else
        {
          System.Threading.Thread.Sleep(10);
          SaveInfoToXmlFile(true);
        }
      }
    }

    //Component overrides dispose to clean up the component list.
    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if ((components != null))
        {
          components.Dispose();
        }
      }
      base.Dispose(disposing);
    }

    //Required by the Windows.Forms Component Designer
    private ComponentModel.Container components;

    //NOTE: The following procedure is required by the Windows.Forms Component Designer
    //It can be modified using the Windows.Forms Component Designer.  
    //Do not modify it using the code editor.
    private void InitializeComponent()
    {
      components = new ComponentModel.Container();
    }
  }
}
