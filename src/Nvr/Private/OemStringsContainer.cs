/*
 * Wraps a list of OEM strings that is set once in the constructor.
 */
using System.Collections.Generic;

namespace CA.Core.Nvr.Private;

internal class OemStringsContainer
{
    public OemStringsContainer(IList<string> oemString)
    {
        OemString = oemString;
    }

    public IList<string> OemString
    {
        get;
    }
}
