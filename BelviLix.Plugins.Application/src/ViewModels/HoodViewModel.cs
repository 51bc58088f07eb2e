/*
 * Edits a hood's height through three linked text fields: top level, bottom level and connection
 * level. Each setter parses its text, derives HoodHeight, and writes the other two backing fields
 * directly so the setters don't call one another. UpdateProperties then raises change
 * notifications for all three. Name, the selected systems and InsertHood read and write the
 * wrapped HoodData. IDataErrorInfo checks these fields only while InsertHood is true.
 */
using BelviLix.Plugins.Common;
using BelviLix.Plugins.Extensions;
using BelviLix.Plugins.Models.HoodProject;
using BrivoLin.ViewModels;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;

namespace BelviLix.Plugins.Application.ViewModels
{
  public class HoodViewModel : VMBase, IDataErrorInfo
  {
    private int hoodHeight;
    private string topOffset;
    private string connectionHeight;
    private string bottomOffset;

    public bool SupplySystemsEnabled { get; set; } = false;
    public bool ExtractSystemsEnabled { get; set; } = false;

    public HoodViewModel(HoodData hood)
    {
      // HoodData must be assigned first, because Name and the other pass-through setters write
      // into it.
      HoodData = hood;
      Name = hood.Name;
      DefaultHeight = hood.DefaultHeight;
      DefaultConnectionHeight = hood.DefaultConnectionHeight;
      SelectedSupplySystem = hood.SelectedSupplySystem;
      SelectedExtractSystem = hood.SelectedExtractSystem;
      // This must come after DefaultHeight and DefaultConnectionHeight, because the BottomOffset
      // setter uses both to derive HoodHeight, the top level and the connection level.
      BottomOffset = hood.HeightLevels.BottomLevel.ToString();
      InsertHood = hood.InsertHood;
      this.Properties = hood.Properties;
      SupplySystemsEnabled = hood.SupplySystemsEnabled;
      ExtractSystemsEnabled = hood.ExtractSystemsEnabled;
    }

    public HoodData HoodData { get; set; }
    public string Name
    {
      get
      {
        return HoodData.Name;
      }
      set
      {
        HoodData.Name = value;
        NotifyPropertyChanged(nameof(Name));
      }
    }
    public List<Property> Properties { get; set; }
    public int DefaultHeight { get; set; }
    public int HoodHeight
    {
      get
      {
        return hoodHeight;
      }
      set
      {
        // Keeps HoodData.HoodHeight in step with the view model.
        hoodHeight = value;
        HoodData.HoodHeight = value;
        UpdateProperties();
      }
    }
    public string TopOffset
    {
      get
      {
        return topOffset;
      }
      set
      {
        // The top level is HoodHeight itself. With DefaultHeight 2100 and DefaultConnectionHeight
        // 2000, a top of "2500" gives connection 2500 - 100 = 2400 and bottom 2500 - 2100 = 400.
        // Text that isn't an integer clears the other two fields but leaves HoodHeight at its last
        // value.
        if (value.IsValidInteger())
        {
          HoodHeight = int.Parse(value);
          connectionHeight = (HoodHeight - (DefaultHeight - DefaultConnectionHeight)).ToString();
          bottomOffset = (HoodHeight - DefaultHeight).ToString();
        }
        else
        {
          connectionHeight = string.Empty;
          bottomOffset = string.Empty;
        }
        topOffset = value;
        UpdateProperties();
      }
    }
    public string BottomOffset
    {
      get
      {
        return bottomOffset;
      }
      set
      {
        // Bottom "400" with DefaultHeight 2100 gives HoodHeight 2500, so the top is "2500" and the
        // connection is "2400".
        if (value.IsValidInteger())
        {
          HoodHeight = int.Parse(value) + DefaultHeight;
          topOffset = HoodHeight.ToString();
          connectionHeight = (HoodHeight - (DefaultHeight - DefaultConnectionHeight)).ToString();
        }
        else
        {
          topOffset = string.Empty;
          connectionHeight = string.Empty;
        }
        bottomOffset = value;
        UpdateProperties();
      }
    }
    public int DefaultConnectionHeight { get; set; }
    public string ConnectionHeight
    {
      get
      {
        return connectionHeight;
      }
      set
      {
        // Connection "2400" with defaults 2100 and 2000 adds 100, giving HoodHeight 2500 and
        // bottom "400".
        if (value.IsValidInteger())
        {
          HoodHeight = int.Parse(value) + (DefaultHeight - DefaultConnectionHeight);
          topOffset = HoodHeight.ToString();
          bottomOffset = (HoodHeight - DefaultHeight).ToString();
        }
        else
        {
          topOffset = string.Empty;
          bottomOffset = string.Empty;
        }
        connectionHeight = value;
        UpdateProperties();
      }
    }
    public BelviLixProjectSystem SelectedSupplySystem
    {
      get
      {
        return HoodData.SelectedSupplySystem;
      }
      set
      {
        HoodData.SelectedSupplySystem = value;
      }
    }
    public BelviLixProjectSystem SelectedExtractSystem
    {
      get
      {
        return HoodData.SelectedExtractSystem;
      }
      set
      {
        HoodData.SelectedExtractSystem = value;
      }
    }
    public bool InsertHood
    {
      get
      {
        return HoodData.InsertHood;
      }
      set
      {
        HoodData.InsertHood = value;
        NotifyPropertyChanged(nameof(InsertHood));

        // Update Name binding triggers IDataErrorInfo data validation.
        NotifyPropertyChanged(nameof(Name));

        UpdateProperties();
      }
    }
    public Visibility VisibilityPreview
    {
      // Visibility.Hidden keeps the preview's layout space while it is invisible on platforms
      // other than AutoCAD.
      get => PlatformSettings.Get().IsAutoCad ? Visibility.Visible : Visibility.Hidden;
    }

    #region IDataErrorInfo

    public string Error => string.Empty;

    /// <summary>
    /// Returns an empty string, meaning no error, for every field while InsertHood is false.
    /// InsertHood and Name share the name check, so changing InsertHood can flag a missing or
    /// invalid name.
    /// </summary>
    public string this[string name]
    {
      get
      {
        string result = string.Empty;
        // Allows ASCII letters, digits, underscore, space and the listed accented letters. It
        // matches an empty name too, but the whitespace check before it catches that case.
        Regex rx = new Regex(@"^[a-zA-Z0-9_ äöåÄÖÅ]*$");

        if (!InsertHood)
        {
          return result;
        }

        switch (name)
        {
          case nameof(InsertHood):
          case nameof(Name):
            if (string.IsNullOrWhiteSpace(Name))
            {
              result = "Please specify a hood name.";
            }
            else if (!rx.IsMatch(Name))
            {
              result = "The name can contain only letters, numbers, spaces and underscores.";
            }
            break;
          case nameof(TopOffset):
            if (!TopOffset.IsValidInteger())
            {
              result = "Please specify a positive or negative integer for top level.";
            }
            break;
          case nameof(ConnectionHeight):
            if (!ConnectionHeight.IsValidInteger())
            {
              result = "Please specify a positive or negative integer for connection level.";
            }
            break;
          case nameof(BottomOffset):
            if (!BottomOffset.IsValidInteger())
            {
              result = "Please specify a positive or negative integer for bottom level.";
            }
            break;
          default:
            break;
        }

        return result;
      }
    }

    #endregion

    /// <summary>
    /// Refreshes all three bound text boxes and their validation after any one of them changes,
    /// because each setter rewrites the other two.
    /// </summary>
    private void UpdateProperties()
    {
      NotifyPropertyChanged(nameof(TopOffset));
      NotifyPropertyChanged(nameof(BottomOffset));
      NotifyPropertyChanged(nameof(ConnectionHeight));
    }
  }
}
