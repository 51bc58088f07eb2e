/*
 * Provides a base for plugin applications that holds the plugin name, customer data, platform
 * settings and a statistics collector, and builds usage records from them. Initialize reads a
 * telemetry server number from the current user's registry into a static field that every instance
 * shares. AddStatistics stamps that number on the collector each time it runs, and Close flushes
 * what was collected. The constructor does not set CustomerData or PlatformSettings, so both must
 * be assigned before AddStatistics is called. The file also reads the calling assembly's version
 * and title, runs a guarded update check, and holds a WPF template selector for document
 * properties.
 */
using System;

using BelviLix.Plugins.Application.Models;
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.AHU;
using BelviLix.Plugins.Models.Spaces;
using BelviLix.Plugins.Statistics;
using BelviLix.Plugins.Updater;

using Microsoft.Win32;

namespace BelviLix.Plugins.Application
{
  public abstract class BasePluginApplication
  {
    /// <summary>
    /// Static, so it is shared by every instance and subclass; once it is true, later
    /// CheckForUpdates calls skip the updater.
    /// </summary>
    private static bool updatesChecked = false;
    /// <summary>
    /// Static and process-wide, so the most recent Initialize call sets the telemetry server for
    /// all instances; it stays 0 until Initialize runs.
    /// </summary>
    private static int telemetryServer = 0;
    public string PluginName { get; set; }
    public CustomerData CustomerData { get; set; }
    public PlatformSettings PlatformSettings { get; set; }
    public BelviLixPluginStatistics PluginStats { get; set; }

    public BasePluginApplication(string pluginName)
    {
      PluginName = pluginName;
      // PluginStats is created here, so it is non-null from construction unless a caller replaces
      // it.
      PluginStats = new BelviLixPluginStatistics();
    }

    public void ShowException(Exception ex, string applicationNameVersion)
    {
      System.Windows.MessageBox.Show(ex.Message, applicationNameVersion);
    }

    public virtual void Initialize()
    {
      try
      {
        // Any exception while reading or converting the value lands in the catch, which falls back
        // to 0.
        telemetryServer = WinRegistryReader.GetRegistryValueDataCurrentUser<int>("Software\\Welvidor Oy\\Plugins", "Telemetry");
      }
      catch
      {
        telemetryServer = 0;
      }
    }

    public virtual void Close()
    {
      // Statistics gathered through AddStatistics are pushed out here, so subclasses overriding
      // Close should call the base.
      PluginStats.FlushStatistics();
    }

    /// <summary>
    /// Discipline is chosen from the caller's type; a null caller or an unlisted type leaves it
    /// empty. Only inserts (Insert, Inserted, DeviceInserted), Update, Resize and PropertyChange
    /// are recorded; other actions build a record and drop it.
    /// </summary>
    public void AddStatistics(object callingClass, BelviLix.Plugins.Statistics.Action action,
      string productFamilyCode, string productVariantCode, string productClass, string customClass)
    {
      var discipline = string.Empty;

      if (callingClass != null)
      {
        // Type patterns test the run-time type, so subclasses of the listed applications also
        // match; any other type leaves discipline empty.
        switch (callingClass)
        {
          case BelviLix.Plugins.Application.Ventilation.VentilationApplication _:
          case Application.AHU.AhuPluginApplication _:
          case Application.Hood.HoodApplication _:
          case Application.HoodProject.HoodProjectApplication _:
            discipline = "Ventilation";
            break;
          case Application.Shunt.ShuntApplication _:
          case Application.Piping.PipingApplication _:
            discipline = "Piping";
            break;
        }
      }

      // Dereferences PlatformSettings here and CustomerData in CreateStatistics, so both must
      // already be assigned or this throws.
      PluginStats stats = CreateStatistics(action, PlatformSettings.PlatformId, PlatformSettings.PlatformVersion,
        productFamilyCode, productVariantCode, discipline, productClass, customClass);
      // Casts the integer read by Initialize; a value with no named enum member still casts
      // without error.
      PluginStats.TelemetryServer = (TelemetryServer)telemetryServer;
      switch (action)
      {
        case BelviLix.Plugins.Statistics.Action.Insert:
        case BelviLix.Plugins.Statistics.Action.Inserted:
        case BelviLix.Plugins.Statistics.Action.DeviceInserted:
          PluginStats.AddInsertStatistics(stats);
          break;
        case BelviLix.Plugins.Statistics.Action.Update:
        case BelviLix.Plugins.Statistics.Action.Resize:
        case BelviLix.Plugins.Statistics.Action.PropertyChange:
          PluginStats.AddUpdateStatistics(stats);
          break;
      }
    }

    public string GetAssemblyPluginVersion(string format)
    {
      // GetCallingAssembly returns the assembly whose code called this method, so a derived plugin
      // in another assembly gets its own version.
      var assemblyVersion = System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
      switch (format)
      {
        case "{0}.{1}.{2}":
          return string.Format(format, assemblyVersion.Major, assemblyVersion.Minor, assemblyVersion.Build);
        case "{0}{1}{2}":
          return string.Format(format, assemblyVersion.Major,
                               assemblyVersion.Minor.ToString().PadLeft(2, '0'),
                               assemblyVersion.Build.ToString().PadLeft(2, '0'));
      }

      return assemblyVersion.ToString();
    }

    public Version GetAssemblyPluginVersion()
    {
      return System.Reflection.Assembly.GetCallingAssembly().GetName().Version;
    }

    public string GetAssemblyTitle()
    {
      // GetCustomAttribute returns null when the assembly has no AssemblyTitleAttribute, and
      // reading Title then throws.
      var assemblyTitle = (System.Reflection.AssemblyTitleAttribute)Attribute.GetCustomAttribute(
        System.Reflection.Assembly.GetCallingAssembly(), typeof(System.Reflection.AssemblyTitleAttribute), false);
      return assemblyTitle.Title;
    }

    public virtual void WriteLogComment(Exception e, string comment)
    {
      return;
    }

    /// <summary>
    /// Returns true only when the flag is still false and Check reports a positive count; in that
    /// case the flag is not set, so the next call checks again. A count of 0 or less sets the flag
    /// and returns false. An exception returns false and leaves the flag as it was.
    /// </summary>
    public virtual bool CheckForUpdates(BelviLix.Plugins.Updater.Updater updater)
    {
      try
      {
        if (!updatesChecked)
        {
          if (updater.Check(false) > 0)
            return true;
        }
        updatesChecked = true;
      }
      catch (Exception e)
      {
        var s = "Check for updates failed." + Environment.NewLine + e.Message;
        return false;
      }
      return false;
    }

    private PluginStats CreateStatistics(BelviLix.Plugins.Statistics.Action action, string platform,
      string platformVersion, string productCode, string productVariantCode, string discipline,
      string productClass, string customClass)
    {
      var stats = new PluginStats
      {
        Action = action,
        ManufacturerName = CustomerData.ManufacturerName,
        ManufacturerId = CustomerData.ManufacturerId,
        ModuleName = CustomerData.ModuleName,
        Platform = platform,
        PlatformVersion = platformVersion,
        PluginName = CustomerData.ApplicationName,
        PluginVersion = InstallationInfo.GetInstance().GetApplicationVersion().ToString(3),
        ProductCode = productCode,
        VariantCode = productVariantCode,
        Discipline = discipline,
        ProductClass = productClass,
        CustomClass = customClass
      };

      return stats;
    }
  }

  /// <summary>
  /// Chooses DocumentTemplate for a DocumentProperty whose Type is "pdf" in any letter case,
  /// HyperlinkTemplate for any other DocumentProperty, and PropertyTemplate for every other item,
  /// including null.
  /// </summary>
  public class TypeSelector : System.Windows.Controls.DataTemplateSelector
  {
    public System.Windows.DataTemplate DocumentTemplate { get; set; }
    public System.Windows.DataTemplate HyperlinkTemplate { get; set; }
    public System.Windows.DataTemplate PropertyTemplate { get; set; }

    public override System.Windows.DataTemplate SelectTemplate(object item, System.Windows.DependencyObject container)
    {
      if (item is DocumentProperty)
      {
        var document = item as DocumentProperty;

        // A DocumentProperty with a null Type throws here.
        if (document.Type.ToLower() == "pdf")
          return DocumentTemplate;
        else
          return HyperlinkTemplate;
      }
      return PropertyTemplate;
    }
  }
}
