/*
 * Receives calls from the page script in the hosted browser and turns them into .NET events.
 * RegisterGeographicLoadComplete raises GeographicLoadComplete, and RegisterClick raises Click.
 * When no handler is attached, either call does nothing.
 */
using Ixvatro.DataVisualizers.GeographicDataVisualizer.Properties;
using System;
using System.Runtime.InteropServices;

namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  // COM visibility required for scripting to work
  [ComVisible(true)]
  public class ScriptingHelper
  {
    public event EventHandler GeographicLoadComplete;

    /// <summary>
    /// Both raisers pass this helper as sender with empty event args.
    /// </summary>
    protected void OnGeographicLoadComplete()
    {
      if (GeographicLoadComplete != null)
      {
        GeographicLoadComplete(this, new EventArgs());
      }
    }

    // Method called by scripting
    public void RegisterGeographicLoadComplete()
    {
      OnGeographicLoadComplete();
    }

    public event EventHandler Click;

    protected void OnClick()
    {
      if (Click != null)
      {
        Click(this, new EventArgs());
      }
    }

    // Method called by scripting
    public void RegisterClick()
    {
      OnClick();
    }
  }
}
