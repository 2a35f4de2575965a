/*
 * Reads and writes named values under one registry key per product, passing full key paths to the
 * static Registry.GetValue and Registry.SetValue. The product name and type are copied from
 * IProductInformation once, at construction. Every member builds its path from that stored type,
 * except the GetBooleanValue overload that takes a product type. Server paths go under the
 * local-machine hive and Client paths under the current-user hive. Booleans and ints are stored as
 * DWORDs, GUIDs and text as strings, and dates as QWORD tick counts. Each getter maps a missing
 * value to its own fallback: a default, null or Guid.Empty.
 */
using System;
using CA.Core.ApplicationSettings;
using CA.Core.Extensions;
using CA.Core.Text;
using Microsoft.Win32;

namespace CA.Core.Telemetring.Private
{
  internal class TelemetryRegistryIO : ITelemetryRegistryIO
  {
    private const string TelvonexUserRegistrySubPath = @"HKEY_CURRENT_USER\SOFTWARE\Telvonex Communications";
    private const string TelvonexMachineRegistrySubPath = @"HKEY_LOCAL_MACHINE\SOFTWARE\Telvonex Communications";

    /// <summary>
    /// Only the name and type are kept; later changes to productInformation are not seen by this
    /// instance.
    /// </summary>
    public TelemetryRegistryIO(IProductInformation productInformation)
    {
      ProductName = productInformation.ProductName;
      ProductType = productInformation.TelvonexProductType;
    }

    public string ProductName { get; }

    public TelvonexProductType ProductType { get; }

    public int GetInt32Value(string valueName, int defaultValue)
    {
      // Registry.GetValue returns null when the key is missing and the given default when only the
      // value is missing. The is-int test turns null and any non-int data into defaultValue.
      var value = Registry.GetValue(CreateRegistryPath(ProductType), valueName, defaultValue);
      if (value is int)
      {
        return (int)value;
      }

      return defaultValue;
    }

    public DateTime? GetDateTimeValue(string valueName)
    {
      // Passing null as the default makes a missing key and a missing value both come back as
      // null. Otherwise the data is read as the tick count that SetValue(string, DateTime) writes.
      var value = Registry.GetValue(CreateRegistryPath(ProductType), valueName, null);
      if (value == null)
      {
        return null;
      }
      
      return new DateTime((long)value);
    }

    public bool GetBooleanValue(string valueName, bool defaultValue = false)
    {
      return GetBooleanValue(ProductType, valueName, defaultValue);
    }

    public bool GetBooleanValue(TelvonexProductType productType, string valueName, bool defaultValue = false)
    {
      // The default is passed as 1 or 0, so a missing value reads back as defaultValue. Any
      // positive int counts as true. For example, stored 2 gives true, stored 0 gives false, and
      // string data "1" gives false.
      var value = Registry.GetValue(CreateRegistryPath(productType), valueName, defaultValue ? 1 : 0);
      if (value == null)
      {
        // Reached when the key itself does not exist, since a missing value under an existing key
        // returns the 1 or 0 default instead.
        return defaultValue;
      }

      if (value is int)
      {
        return ((int) value) > 0;
      }

      return false;
    }

    public bool IsKeySet(string key)
    {
      // True when the value exists with data of any type; a missing key or value yields null.
      return Registry.GetValue(CreateRegistryPath(ProductType), key, null) != null;
    }

    public string GetStringValue(string valueName)
    {
      // Data of any kind other than a string, such as a DWORD, gives null, just as a missing value
      // does.
      if (Registry.GetValue(CreateRegistryPath(ProductType), valueName, null) is string value)
      {
        return value;
      }

      return null;
    }

    public Guid GetGuidValue(string valueName)
    {
      // Only string data that parses as a GUID is returned; a missing value, non-string data or
      // unparsable text all give Guid.Empty.
      if (Registry.GetValue(CreateRegistryPath(ProductType), valueName, null) is string value && Guid.TryParse(value, out var guid))
      {
        return guid;
      }

      return Guid.Empty;
    }

    public void SetValue(string valueName, bool value)
    {
      // Written as DWORD 1 or 0, which is the form GetBooleanValue reads back.
      Registry.SetValue(CreateRegistryPath(ProductType), valueName, value ? 1 : 0);
    }

    public void SetValue(string valueName, Guid value)
    {
      // Stored as a string so that GetGuidValue can parse it back.
      Registry.SetValue(CreateRegistryPath(ProductType), valueName, value.ToString());
    }

    public void SetValue(string valueName, int value)
    {
      Registry.SetValue(CreateRegistryPath(ProductType), valueName, value);
    }

    public void SetValue(string valueName, string value)
    {
      Registry.SetValue(CreateRegistryPath(ProductType), valueName, value);
    }

    public void SetValue(string valueName, DateTime dateTime)
    {
      // The QWORD kind is given explicitly so the long tick count is not stored as a string. new
      // DateTime(ticks) in GetDateTimeValue rebuilds the value, but DateTimeKind is not stored.
      Registry.SetValue(CreateRegistryPath(ProductType), valueName, dateTime.Ticks, RegistryValueKind.QWord);
    }

    /// <summary>
    /// The key name is "&lt;ProductName&gt; &lt;type&gt;", for example "...\SOFTWARE\Telvonex
    /// Communications\&lt;ProductName&gt; Server". Any product type other than Server or Client
    /// throws.
    /// </summary>
    private string CreateRegistryPath(TelvonexProductType telvonexProductType)
    {
      switch (telvonexProductType)
      {
        case TelvonexProductType.Server:
          return Txt.I($@"{TelvonexMachineRegistrySubPath}\{ProductName} {telvonexProductType}");
        case TelvonexProductType.Client:
          return Txt.I($@"{TelvonexUserRegistrySubPath}\{ProductName} {telvonexProductType}");
        default:
          throw new NotImplementedException();
      }
    }
  }
}
