/*
 * Builds the display data for a fan window from an AirDeviceVariant and CustomerData, all in the
 * constructor. Each visible additional property becomes a key/value pair, and the logo, product
 * code and a title made from the application name and version are copied alongside.
 */
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models;
using BelviLix.Plugins.Models.Ventilation;
using BrivoLin.ViewModels;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace BelviLix.Plugins.Application.ViewModels
{
  public class AxialFanViewModel : VMBase
  {

    public List<AdditionalProperty> AdditionalParameters = new List<AdditionalProperty>();

    public AxialFanViewModel(AirDeviceVariant fan, CustomerData customerData)
    {
      Fan = fan;
      foreach (var property in Fan.AdditionalProperties.Where(prop => prop.Visible))
      {
        // The value holds the literal two-character marker \n. It becomes a real line break only
        // when the value has more than one '/'; otherwise the marker is dropped. For example,
        // "a/b\nc/d" gives "a/b", a line break, then "c/d", while "a/b\nc" gives "a/bc".
        if (property.Value.Contains(@"\n"))
        {
          string valueUpd = property.Value.Replace(@"\n", @"");
          if (property.Value.Count(f => f == '/') > 1)
          {
            valueUpd = property.Value.Replace(@"\n", "\n");
          }
          // Drops a line break left at the end, for example when the marker ended the value.
          valueUpd = valueUpd.TrimEnd('\n');
          AdditionalParameters.Add(new AdditionalProperty() { AdditionalPropKey = property.Item, AdditionalPropValue = valueUpd });
        }
        else
        {
          AdditionalParameters.Add(new AdditionalProperty() { AdditionalPropKey = property.Item, AdditionalPropValue = property.Value });
        }
      }
      CustomerLogo = customerData.Logo;
      FanName = Fan.ProductCode;
      WindowTitle = customerData.ApplicationName + " - " + customerData.PluginAppVersion.ToStringType(".", 1);
    }

    public string FanName { get; set; }
    public string WindowTitle { get; set; }
    public Image CustomerLogo { get; set; }
    private AirDeviceVariant Fan { get; }

    public class AdditionalProperty
    {
      public string AdditionalPropKey { get; set; }
      public string AdditionalPropValue { get; set; }
    }
  }
}
