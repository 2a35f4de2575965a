using System;

namespace CA.Core.SystemReport.Attributes
{
    /// <summary>
    /// The plugin is part of the 'database information' category 
    /// This means that the plugin is rendered necessary for data gathering 
    /// when the clients asks for 'generate database information'
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DatabaseInformationAttribute : Attribute
    {
    }
}
