/*
 * Contract for deriving a Guid from one or several identifying strings.
 */
using System;
namespace CA.Core.Common{
    public interface IGuidHelpers{
        Guid CreateType3Guid(String identifyingString);
        Guid CreateType3Guid(params String[] identifyingStrings);
    }
}
