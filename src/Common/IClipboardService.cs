/*
 * Contract for putting text on the clipboard and reporting success as a Boolean.
 */
using System;
namespace CA.Core.Common{
    public interface IClipboardService{
        Boolean TrySetText(String value);
    }
}
