/*
 * Lists computers from a Jamf Pro server for synchronization. Every request goes through GetAsync.
 * On first use, GetAsync posts the user name and password as Basic credentials to get a bearer
 * token, keeps the token in a field, and sends it on every later call. SendAsync throws on a
 * non-success status and parses the body as JSON. GetComputersAsync pages through the inventory
 * endpoint, optionally with an RSQL filter. The group and advanced-search methods read member IDs
 * from Classic API paths and then keep only the matching computers from the full inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Daldevel.RemoteDesktopManager.Business.Synchronizers;

namespace Daldevel.RemoteDesktopManager.Business.Jamf
{
    public enum JamfFilteringTypes
    {
        AllComputers,
        ComputerGroup,
        AdvancedSearch,
        RSQL
    }

    /// <summary>
    /// Any keeps a computer found in one of the selections, All only one found in every selection.
    /// </summary>
    public enum JamfGroupMatchOption
    {
        Any,
        All
    }

    public class JamfComputerInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Udid { get; set; }
        public string IpAddress { get; set; }
        public string PrimaryUsername { get; set; }
    }

    /// <summary>
    /// Reads computers from Jamf Pro's API with a bearer token; a failed call throws.
    /// </summary>
    public class JamfApiClient
    {
        const int PageSize = 100;
        readonly IJamfSynchronizerExecutionContext context;
        readonly HttpClient httpClient;
        readonly string userName;
        readonly string password;
        /// <summary>
        /// Null until the first request. After that it is reused for as long as this client lives,
        /// and nothing in this class fetches it again.
        /// </summary>
        string token;

        public JamfApiClient(IJamfSynchronizerExecutionContext context, string url, string userName, string password)
        {
            this.context = context;
            this.httpClient = new HttpClient { BaseAddress = new Uri(url.TrimEnd('/') + "/") };
            this.userName = userName;
            this.password = password;
        }

        /// <summary>
        /// The unfiltered inventory. SelectAsync uses it to get every computer before filtering by
        /// membership.
        /// </summary>
        public Task<List<JamfComputerInfo>> GetComputersAsync() => GetComputersAsync(null);

        /// <summary>
        /// Every page of the computers inventory, filtered by the RSQL filter when there is one.
        /// </summary>
        public async Task<List<JamfComputerInfo>> GetComputersAsync(string rsqlFilter)
        {
            var computers = new List<JamfComputerInfo>();
            // The filter is URL-escaped and appended as a query parameter. A null or empty filter
            // adds nothing.
            var filter = string.IsNullOrEmpty(rsqlFilter) ? string.Empty : "&filter=" + Uri.EscapeDataString(rsqlFilter);
            // Pages start at 0 and the loop has no upper bound. It ends only through the break
            // below or an exception.
            for (var page = 0; ; page++)
            {
                // The GENERAL and USER_AND_LOCATION sections carry the name, last IP and user name
                // read below.
                var inventory = await GetAsync($"api/v1/computers-inventory?section=GENERAL&section=USER_AND_LOCATION&page={page}&page-size={PageSize}{filter}");
                var results = inventory.GetProperty("results");
                // The id is taken with ToString, so it works whether the JSON holds a number or a
                // string. A missing property throws KeyNotFoundException.
                computers.AddRange(results.EnumerateArray().Select(computer => new JamfComputerInfo
                {
                    Id = computer.GetProperty("id").ToString(),
                    Udid = computer.GetProperty("udid").GetString(),
                    Name = computer.GetProperty("general").GetProperty("name").GetString(),
                    IpAddress = computer.GetProperty("general").GetProperty("lastIpAddress").GetString(),
                    PrimaryUsername = computer.GetProperty("userAndLocation").GetProperty("username").GetString()
                }));
                // Stops on an empty page or once the count reaches totalCount. For example, with
                // totalCount 250, pages 0, 1 and 2 bring the count to 100, 200 and 250, and the
                // loop stops after page 2.
                if (results.GetArrayLength() == 0 || computers.Count >= inventory.GetProperty("totalCount").GetInt32())
                {
                    break;
                }
            }
            context.LogDebug($"Jamf returned {computers.Count} computers");
            return computers;
        }

        public Task<List<JamfComputerInfo>> GetComputersBySelectedGroupsAsync(IEnumerable<string> groupNames, JamfGroupMatchOption matchOption)
        {
            // Group names are escaped because they become part of the URL path.
            return SelectAsync(groupNames.Select(name => "JSSResource/computergroups/name/" + Uri.EscapeDataString(name)), "computer_group", matchOption);
        }

        public Task<List<JamfComputerInfo>> GetComputersBySelectedAdvancedSearchesAsync(IEnumerable<int> searchIds, JamfGroupMatchOption matchOption)
        {
            return SelectAsync(searchIds.Select(id => "JSSResource/advancedcomputersearches/id/" + id), "advanced_computer_search", matchOption);
        }

        /// <summary>
        /// The computers that are members of the selections read from the Classic API's paths.
        /// </summary>
        async Task<List<JamfComputerInfo>> SelectAsync(IEnumerable<string> selectionPaths, string selectionName, JamfGroupMatchOption matchOption)
        {
            // Holds one set of computer IDs per selection, in the order given.
            var selections = new List<HashSet<string>>();
            foreach (var path in selectionPaths)
            {
                // The JSON root holds an object named after selectionName, such as computer_group,
                // and its computers array lists the members.
                var members = (await GetAsync(path)).GetProperty(selectionName).GetProperty("computers").EnumerateArray();
                selections.Add(members.Select(computer => computer.GetProperty("id").ToString()).ToHashSet());
            }

            // Members are matched against the full inventory by ID. With All, a computer must be
            // in every set, so an empty selection list keeps every computer. With Any, an empty
            // selection list keeps none.
            return (await GetComputersAsync())
                .Where(computer => matchOption == JamfGroupMatchOption.All
                    ? selections.All(members => members.Contains(computer.Id))
                    : selections.Any(members => members.Contains(computer.Id)))
                .ToList();
        }

        async Task<JsonElement> GetAsync(string path)
        {
            if (token == null)
            {
                using var tokenRequest = new HttpRequestMessage(HttpMethod.Post, "api/v1/auth/token");
                // The Basic credentials are "user:password" encoded as UTF-8 and then base64.
                tokenRequest.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(userName + ":" + password)));
                // The token request goes straight to SendAsync, so it carries no bearer header.
                token = (await SendAsync(tokenRequest)).GetProperty("token").GetString();
            }

            using var request = new HttpRequestMessage(HttpMethod.Get, path);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            return await SendAsync(request);
        }

        async Task<JsonElement> SendAsync(HttpRequestMessage request)
        {
            using var response = await httpClient.SendAsync(request);
            // Any non-success status, including one from the token request, throws
            // HttpRequestException to the caller.
            response.EnsureSuccessStatusCode();
            // The JsonDocument is not disposed, so the returned root element stays readable after
            // the response is disposed.
            return JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement;
        }
    }
}
