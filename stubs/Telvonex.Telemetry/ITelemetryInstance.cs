// Stand-in for the outside Telvonex.Telemetry.ITelemetryInstance: the sender behind the static Telemetry facade.
using System;
using System.Collections.Generic;

namespace Telvonex.Telemetry
{
    public interface ITelemetryInstance
    {
        void Event(string category, string name, IDictionary<string, string> properties, bool limitBypass, bool feedbackBypass = false);

        void Exception(string category, Exception exception, bool isFatal, IDictionary<string, string> properties, bool limitBypass);

        void Flush();
    }
}
