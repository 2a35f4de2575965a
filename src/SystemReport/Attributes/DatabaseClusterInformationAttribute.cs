using System;

namespace CA.Core.SystemReport.Attributes
{
    /// <summary>
    /// The plugin is part of the 'database cluster information' category 
    /// This means that the plugin is rendered necessary for data gathering 
    /// when the clients asks for 'generate database cluster information'
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseClusterInformationAttribute : Attribute
    {
    }
}
