// Stand-in for the DalneRio SDK's analytics REST server (rest-api.example), which is not here. It
// records each event that SWRestApiHelper sends (GET /v1/<event>?<query>) and answers ok.
using System.Collections.Generic;

namespace Servers
{
    public sealed class RestEvent
    {
        public string Event { get; private set; }
        public IReadOnlyDictionary<string, string> Query { get; private set; }

        internal RestEvent(string name, Dictionary<string, string> query)
        {
            Event = name;
            Query = query;
        }

        public override string ToString()
        {
            return Event + " " + string.Join("&", Query);
        }
    }

    internal sealed class RestApiServer
    {
        public const string Host = "rest-api.example";

        public readonly List<RestEvent> Events = new List<RestEvent>();

        public Reply Handle(Request request)
        {
            string[] parts = request.Path.Trim('/').Split('/');
            if (parts.Length != 2 || parts[0] != "v1" || parts[1].Length == 0)
            {
                return Reply.Json(new Dictionary<string, object> { { "status", 0 }, { "error", "no such path" } }, 404);
            }
            Events.Add(new RestEvent(parts[1], new Dictionary<string, string>(request.Query)));
            return Reply.Json(new Dictionary<string, object> { { "status", 1 } });
        }
    }
}
