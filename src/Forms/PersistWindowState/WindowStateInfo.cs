/*
 * Holds one form's saved bounds and window state, plus a list of them that is read from and
 * written to one XML file with XmlSerializer. FormId is written as the Id attribute.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using BitFactory.Logging;

namespace BelroFen.Common.Forms.PersistWindowState
{
  [Serializable]
  public class WindowStateInfo
  {
    [XmlAttribute("Id")]
    public string FormId { get; set; }
    public int Top;
    public int Left;
    public int Height;
    public int Width;
    public FormWindowState WindowState;
    public bool AllowSaveMinimised;
  }

  [Serializable]
  public class WindowStates : List<WindowStateInfo>
  {
    /// <summary>
    /// Linear search that returns the first entry with a matching FormId, or null.
    /// </summary>
    public WindowStateInfo GetWindowStateInfo(string formId)
    {
      foreach (var info in this)
      {
        if (info.FormId == formId )
        {
          return info;
        }
      }
      return null;
    }


    /// <summary>
    /// Clears the list first, so a missing or unreadable file leaves it empty. Errors are logged,
    /// not thrown.
    /// </summary>
    public void ReadXml(string path)
    {
      Clear();
      try
      {
        var ser = new XmlSerializer(typeof(WindowStates));
        using (var reader = new StreamReader(path))
        {
          var states = (WindowStates)ser.Deserialize(reader);
          foreach (var state in states)
          {
            Add(state);
          }
        }
      }
      catch(Exception ex)
      {
        ConfigLogger.Instance.LogError(ex);
      }
    }

    /// <summary>
    /// Exceptions propagate, and SaveInfoToXmlFile relies on them to retry.
    /// </summary>
    public void WriteXml(string path)
    {
        var ser = new XmlSerializer(typeof (WindowStates));
        using (var writer = new StreamWriter(path))
        {
          ser.Serialize(writer, this);
        }
    }
  }
}
