/*
 * Loads URI history and user agents once, in the static constructor, and keeps them as sorted
 * sequences and a name-to-agent dictionary for the rest of the application.
 */
using System.Collections.Generic;
using System.Linq;
using BraviNo.Core.DataAccess;
using BraviNo.Tresi.DataAccess;

namespace BraviNo.Tresi
{
    public static class Data
    {
        public static IOrderedEnumerable<UriHistoryDTO> allUriHistory { get; }
        internal static UriHistoryDAO UriHistoryAccess { get; }
        public static Dictionary<string, string> allUserAgents { get; }
        internal static UserAgentsDAO UserAgentsAccess { get; }
        internal static Dictionary<string, string> UserAgentIndex { get; }
        internal static IOrderedEnumerable<UserAgentsDTO> SortedUserAgents { get; }
        internal static IEnumerator<UserAgentsDTO> UserAgentEnumerator { get; }

        static Data()
        {
            // cache uriHistory
            UriHistoryAccess = new UriHistoryDAO();
            // Sorted newest first by ID. OrderByDescending is deferred, so the sort runs each time
            // the sequence is enumerated.
            allUriHistory = UriHistoryAccess.allUriHistory.OrderByDescending(f => ((IDataTransferObject)f).ID);

            // cache User Agents
            UserAgentsAccess = new UserAgentsDAO();
            UserAgentIndex = new Dictionary<string, string>();
            // Dictionary.Add throws on a repeated name, which would make the type's initialization
            // fail.
            foreach (var c in UserAgentsAccess.allUserAgents)
                UserAgentIndex.Add(c.name, c.agent);
            allUserAgents = UserAgentIndex;

            SortedUserAgents = UserAgentsAccess.allUserAgents.OrderByDescending(c => c.name);

            // This single enumerator is shared by every caller. It starts before the first
            // element, so MoveNext must be called before Current is read.
            UserAgentEnumerator = SortedUserAgents.GetEnumerator();
        }
    }
}
