/*
 * Declares an internal read of the OEM strings as a list.
 */
using System.Collections.Generic;

namespace CA.Core.Nvr.Private
{
	internal interface IBiosAccess
	{
		IList<string> ReadOemStringArray();
	}
}
