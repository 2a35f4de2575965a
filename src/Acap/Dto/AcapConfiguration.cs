/*
 * Data shapes for Newtonsoft.Json deserialization: the "acapPackageConf" object holds a "setup"
 * object. The setup object's "appName", "friendlyName", "appId" and "version" strings map onto the
 * SetUp properties.
 */
using System;
using Newtonsoft.Json;

namespace CA.Core.Acap.Dto
{
   public class AcapConfiguration
   {
      [JsonProperty("acapPackageConf")]
      public AcapPackage AcapPackage { get; set; }
   }

   public class AcapPackage
   {
      [JsonProperty("setup")]
      public SetUp SetUp { get; set; }
   }

   public class SetUp
   {
      [JsonProperty("appName")]
      public string ApplicationName { get; set; }

      [JsonProperty("friendlyName")]
      public string FriendlyName { get; set; }

      [JsonProperty("appId")]
      public string ApplicationId { get; set; }

      [JsonProperty("version")]
      public string Version { get; set; }
   }
}
