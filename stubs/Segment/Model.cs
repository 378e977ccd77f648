// Stand-in for Segment's Analytics.NET models: the options, context and properties sent with an event.
using System.Collections.Generic;

namespace Segment.Model
{
    public class Options
    {
        public string AnonymousId { get; private set; }

        public Context Context { get; private set; }

        public Dictionary<string, object> Integrations { get; } = new Dictionary<string, object>();

        public Options SetAnonymousId(string anonymousId)
        {
            AnonymousId = anonymousId;
            return this;
        }

        public Options SetContext(Context context)
        {
            Context = context;
            return this;
        }

        public Options SetIntegration(string integration, bool enabled)
        {
            Integrations[integration] = enabled;
            return this;
        }
    }

    public class Context : Dictionary<string, object>
    {
    }

    public class Properties : Dictionary<string, object>
    {
    }
}
