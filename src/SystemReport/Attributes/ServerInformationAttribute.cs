using System;

namespace CA.Core.SystemReport.Attributes
{
    /// <summary>
    /// The plugin is part of the 'server information' category 
    /// This means that the plugin is rendered necessary for data gathering 
    /// when the clients asks for 'generate server information'
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServerInformationAttribute : Attribute
    {
    }
}
