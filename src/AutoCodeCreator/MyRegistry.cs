using System;
using System.Windows.Forms;
using Microsoft.Win32;

/// <summary>
/// Reads and writes string values under HKEY_LOCAL_MACHINE\SubKey. When ShowError is set, a
/// failure is shown in a message box.
/// </summary>
public class MyRegistry
{
    public string SubKey = "";
    public bool ShowError = false;

    /// <summary>
    /// Returns the value, or null when the sub key or the value is absent.
    /// </summary>
    public string Read(string KeyName)
    {
        try
        {
            using (RegistryKey sk = Registry.LocalMachine.OpenSubKey(SubKey))
            {
                if (sk == null)
                {
                    return null;
                }
                return (string)sk.GetValue(KeyName);
            }
        }
        catch (Exception e)
        {
            Show_Error(e, "Reading registry " + KeyName);
            return null;
        }
    }

    /// <summary>
    /// Creates the sub key as needed.
    /// </summary>
    public bool Write(string KeyName, string Value)
    {
        try
        {
            using (RegistryKey sk = Registry.LocalMachine.CreateSubKey(SubKey))
            {
                sk.SetValue(KeyName, Value);
            }
            return true;
        }
        catch (Exception e)
        {
            Show_Error(e, "Writing registry " + KeyName);
            return false;
        }
    }

    private void Show_Error(Exception e, string Title)
    {
        if (ShowError)
        {
            MessageBox.Show(e.Message, Title);
        }
    }
}
