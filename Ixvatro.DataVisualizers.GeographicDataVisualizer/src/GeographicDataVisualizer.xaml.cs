/*
 * Hosts a map page in a WebBrowser and drives it only through page script. Each public operation
 * calls a named script function with InvokeScript and ignores any exception, so a page that is not
 * loaded, or lacks the function, turns the call into a no-op. The page calls back through a
 * ScriptingHelper installed as the browser's scripting object, and the control re-raises those
 * callbacks as GeographyLoaded and Select. Arrays that script returns are drained into string
 * lists by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Ixvatro.DataVisualizers.GeographicDataVisualizer.Properties;
using System.Globalization;
using System.Reflection;

namespace Ixvatro.DataVisualizers.GeographicDataVisualizer
{
  /// <summary>
  /// Interaction logic for GeographicDataVisualizer.xaml
  /// </summary>
  public partial class GeographicDataVisualizer : UserControl
  {
    /// <summary>
    /// A change is passed to the browser's Source, so assigning a new Uri starts navigation to it.
    /// </summary>
    public static readonly DependencyProperty GeographicControlUriProperty =
        DependencyProperty.Register("GeographicControlUri", typeof(Uri),
                                    typeof(GeographicDataVisualizer),
                                    new FrameworkPropertyMetadata(new PropertyChangedCallback(OnGeographicControlUriChanged)));

    /// <summary>
    /// Every change, including one to null or empty, first clears the page's markers.
    /// </summary>
    public static readonly DependencyProperty DataPushpinTypeNameProperty =
      DependencyProperty.Register("DataPushpinTypeName", typeof(string),
                                  typeof(GeographicDataVisualizer),
                                  new FrameworkPropertyMetadata(new PropertyChangedCallback(OnDataPushpinTypeNameChanged)));

    public event EventHandler GeographyLoaded;
    public event EventHandler Select;

    private ScriptingHelper ScriptingHelper { get; set; }

    public Uri GeographicControlUri
    {
      get { return (Uri)GetValue(GeographicControlUriProperty); }
      set { SetValue(GeographicControlUriProperty, value); }
    }

    public string DataPushpinTypeName
    {
      get { return (string)GetValue(DataPushpinTypeNameProperty); }
      set { SetValue(DataPushpinTypeNameProperty, value); }
    }

    private static void OnGeographicControlUriChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      GeographicDataVisualizer control = o as GeographicDataVisualizer;
      Uri geographicControlUri = (Uri)e.NewValue;

      if (control != null)
      {
        control.deepEarthHost.Source = geographicControlUri;
      }
    }

    private static void OnDataPushpinTypeNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      GeographicDataVisualizer control = o as GeographicDataVisualizer;
      if (control != null)
      {
        control.SetDataPushpinType();
      }
    }

    /// <summary>
    /// Clearing runs before the new type is sent, so markers of the old type do not stay on the
    /// map. A null or empty name only clears.
    /// </summary>
    private void SetDataPushpinType()
    {
      ClearDataPushpins();

      try
      {
        if (!String.IsNullOrEmpty(DataPushpinTypeName))
        {
          deepEarthHost.InvokeScript("SetDataPushpinType", new object[] { DataPushpinTypeName });
        }
      }
      catch (Exception)
      {
      }
    }

    public GeographicDataVisualizer()
    {
      InitializeComponent();

      ScriptingHelper = new ScriptingHelper();
      // Installed before any page loads so that script can call RegisterGeographicLoadComplete and
      // RegisterClick. WebBrowser needs this object to be COM-visible, and ScriptingHelper is.
      deepEarthHost.ObjectForScripting = ScriptingHelper;
      ScriptingHelper.GeographicLoadComplete += new EventHandler(ScriptingHelper_GeographicLoadComplete);
      ScriptingHelper.Click += new EventHandler(ScriptingHelper_Click);
    }

    void ScriptingHelper_Click(object sender, EventArgs e)
    {
      OnSelect();
    }

    /// <summary>
    /// The host is told first, then marker types are read from the page, which is now ready.
    /// </summary>
    void ScriptingHelper_GeographicLoadComplete(object sender, EventArgs e)
    {
      OnGeographyLoaded();
      GetDataPushpinTypes();
    }

    public void StartWait()
    {
      try
      {
        deepEarthHost.InvokeScript("StartWait");
      }
      catch (Exception)
      {
      }
    }

    public void StopWait()
    {
      try
      {
        deepEarthHost.InvokeScript("StopWait");
      }
      catch (Exception)
      {
      }
    }

    public void ClearDataPushpins()
    {
      try
      {
        deepEarthHost.InvokeScript("ClearDataPushpins");
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// A null viewport throws inside the try and the exception is swallowed, so the call does
    /// nothing.
    /// </summary>
    public void SetMapViewport(MapViewport mapViewport)
    {
      try
      {
        deepEarthHost.InvokeScript("SetMapViewport",
                                 new object[] { mapViewport.Latitude, mapViewport.Longitude, mapViewport.ZoomLevel });
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Returns null on any script or parse failure, and whenever the page returns other than
    /// exactly three items. Parsing uses the invariant culture, as the page writes the numbers:
    /// "47.6", "-122.3", "10" gives latitude 47.6, longitude -122.3 and zoom 10.
    /// </summary>
    public MapViewport GetMapViewport()
    {
      try
      {
        object viewport = deepEarthHost.InvokeScript("GetMapViewport");
        List<string> decodedViewport = DecodeJavascriptList(viewport);

        if (decodedViewport.Count == 3)
        {
          double latitude = Convert.ToDouble(decodedViewport[0], CultureInfo.InvariantCulture);
          double longitude = Convert.ToDouble(decodedViewport[1], CultureInfo.InvariantCulture);
          double zoomLevel = Convert.ToDouble(decodedViewport[2], CultureInfo.InvariantCulture);

          return new MapViewport(latitude, longitude, zoomLevel);
        }
      }
      catch (Exception)
      {
      }

      return null;
    }

    /// <summary>
    /// A null dictionary, or a null value inside it, throws and is swallowed.
    /// </summary>
    public void AddDataPushpin(double latitude, double longitude, Dictionary<string, object> measureValues)
    {
      try
      {
        deepEarthHost.InvokeScript("AddDataPushpin", EncodeDataPushpinParameters(latitude, longitude, measureValues).ToArray());
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Never returns null; on failure it returns the types gathered so far. A type's detail
    /// alternates field name and type name: "Sales", "Number", "Region", "Text" yields two
    /// properties. The loop stops at Count - 1, so an odd last item is dropped.
    /// </summary>
    public List<DataPushpinType> GetDataPushpinTypes()
    {
      List<DataPushpinType> dataPushpinTypes = new List<DataPushpinType>();

      try
      {
        object javascriptList = deepEarthHost.InvokeScript("GetDataPushpinTypes");

        List<string> dataPushpinTypeNames = DecodeJavascriptList(javascriptList);
        foreach (string dataPushpinTypeName in dataPushpinTypeNames)
        {
          List<string> dataPushpinTypeDetail = DecodeJavascriptList(deepEarthHost.InvokeScript("GetDataPushpinTypeDetail", new object[] { dataPushpinTypeName }));

          DataPushpinType dataPushpinType = new DataPushpinType(dataPushpinTypeName);
          for (int i = 0; i < dataPushpinTypeDetail.Count - 1; i += 2)
          {
            dataPushpinType.DataPushpinProperties.Add(new DataPushpinProperty(dataPushpinTypeDetail[i], dataPushpinTypeDetail[i + 1]));
          }

          dataPushpinTypes.Add(dataPushpinType);
        }
      }
      catch (Exception)
      {
      }

      return dataPushpinTypes;
    }

    /// <summary>
    /// Reverses the script array in place, then pops until no string comes back, which keeps the
    /// original order. For example, "a", "b", "c" becomes "c", "b", "a" and pops as "a", "b", "c".
    /// The script array ends up emptied, a non-string item ends the list early, and a null argument
    /// throws to the caller's catch.
    /// </summary>
    private static List<string> DecodeJavascriptList(object javascriptList)
    {
      List<string> decodedJavascriptList = new List<string>();

      Type type = javascriptList.GetType();
      type.InvokeMember("reverse", BindingFlags.InvokeMethod, null, javascriptList, null, CultureInfo.CurrentCulture);

      string value = type.InvokeMember("pop", BindingFlags.InvokeMethod, null, javascriptList, null, CultureInfo.CurrentCulture) as string;
      while (value != null)
      {
        decodedJavascriptList.Add(value);
        value = type.InvokeMember("pop", BindingFlags.InvokeMethod, null, javascriptList, null, CultureInfo.CurrentCulture) as string;
      }

      return decodedJavascriptList;
    }

    /// <summary>
    /// Latitude and longitude come first, then each key and value.ToString(). For example, 47.6,
    /// -122.3 and Sales = 12.5 give 47.6, -122.3, "Sales", "12.5".
    /// </summary>
    private static List<object> EncodeDataPushpinParameters(double latitude, double longitude, Dictionary<string, object> parameters)
    {
      List<object> encodedParameters = new List<object>();

      encodedParameters.Add(latitude);
      encodedParameters.Add(longitude);
      foreach (KeyValuePair<string, object> parameter in parameters)
      {
        encodedParameters.Add(parameter.Key);
        encodedParameters.Add(parameter.Value.ToString());
      }

      return encodedParameters;
    }

    /// <summary>
    /// Both raisers pass this control as sender.
    /// </summary>
    protected void OnGeographyLoaded()
    {
      if (GeographyLoaded != null)
      {
        GeographyLoaded(this, new EventArgs());
      }
    }

    protected void OnSelect()
    {
      if (Select != null)
      {
        Select(this, new EventArgs());
      }
    }
  }
}
