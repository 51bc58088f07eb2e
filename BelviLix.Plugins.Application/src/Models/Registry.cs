/*
 * Wraps the Windows registry's static GetValue and SetValue, which take a full key name that
 * starts with the hive. Any exception is turned into a modal error box over the application's main
 * window and a false result.
 */
using System;

namespace BelviLix.Plugins.Application.Models
{
  using Microsoft.Win32;

  public static class Registry
  {
    public static bool ReadString(string keyName, string valueName, ref string value)
    {
      try
      {
        string keyValue = null;

        // A value that is not a string makes the cast throw and reach the catch; a missing key or
        // value yields null, returns false and leaves value as it was.
        keyValue = (string)Microsoft.Win32.Registry.GetValue(keyName, valueName, null);

        if (keyValue != null)
        {
          // The ref argument changes only when a string was read.
          value = string.Copy(keyValue);
        }
        else
        {
          return false;
        }
      }
      catch (Exception e)
      {
        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, e.Message,
            "Windows registry handling error",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Hand);
        return false;
      }
      return true;
    }

    public static bool WriteString(string keyName, string valueName, string value)
    {
      try
      {
        Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
      }
      catch (Exception e)
      {
        System.Windows.MessageBox.Show(System.Windows.Application.Current.MainWindow, e.Message,
            "Windows registry handling error",
            System.Windows.MessageBoxButton.OK,
            System.Windows.MessageBoxImage.Hand);
        return false;
      }
      return true;
    }
  }
}
