/*
 * Fetches a site's assets from the Lansweeper GraphQL API page by page and maps each returned item
 * to a LansweeperAsset. GetAssets sends one POST per page with the fixed query, the field list and
 * an AND filter of EQUAL conditions. It passes the identity code in a Token authorization header
 * and follows the pagination cursor until none comes back. Errors are not thrown: they go to
 * logError and, unless silent, to showError, and the partial list is returned. Get and GetDate
 * read each item's values by dotted path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Daldevel.RemoteDesktopManager.Managers;

namespace Daldevel.Synchronizers.Synchronizers.Lansweeper
{
    public class LansweeperAsset
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Host { get; set; }
        public string Description { get; set; }
        public string Url { get; set; }
        public string IP { get; set; }
        public string Domain { get; set; }
        public string MAC { get; set; }
        public string Manufacturer { get; set; }
        public string Model { get; set; }
        public string SerialNumber { get; set; }
        public string OrderNumber { get; set; }
        public DateTime? PurchaseDate { get; set; }
        public DateTime? WarrantyDate { get; set; }
    }

    /// <summary>
    /// Reads a site's assets through the Lansweeper Data API's GraphQL endpoint; LANSWEEPER_API_URL
    /// names another endpoint.
    /// </summary>
    public class LansweeperApiClient
    {
        const int PageSize = 100;
        const string DefaultApiUrl = "https://api.lansweeper.com/api/v2/graphql";
        const string AssetResourcesQuery = """
            query getAssetResources($siteId: ID!, $pagination: AssetsPaginationInputValidated, $fields: [String!]!, $filters: AssetsFilterGroupInput) {
              site(id: $siteId) {
                assetResources(assetPagination: $pagination, fields: $fields, filters: $filters) {
                  total
                  pagination { limit current next page }
                  items
                }
              }
            }
            """;
        /// <summary>
        /// These dotted names are requested from the API and then read back with the same paths in
        /// ToAsset, so the two lists must stay in step.
        /// </summary>
        static readonly string[] Fields =
        {
            "key", "url", "assetBasicInfo.name", "assetBasicInfo.fqdn", "assetBasicInfo.description", "assetBasicInfo.ipAddress",
            "assetBasicInfo.domain", "assetBasicInfo.mac", "assetCustom.manufacturer", "assetCustom.model", "assetCustom.serialNumber",
            "assetCustom.orderNumber", "assetCustom.purchaseDate", "assetCustom.warrantyDate"
        };

        readonly Action<string> showError;
        readonly Action<string> logError;

        public LansweeperApiClient(Action<string> showError, Action<string> logError)
        {
            this.showError = showError;
            this.logError = logError;
        }

        /// <summary>
        /// Every page from pageToken on; an HTTP or GraphQL error is logged and, unless silent, shown,
        /// and the assets read so far are returned.
        /// </summary>
        public List<LansweeperAsset> GetAssets(string siteId, string identityCode, string pageToken, LansweeperAssetQueryParameters[] queryParameters, bool isSilent)
        {
            var assets = new List<LansweeperAsset>();
            // When the environment variable is set, it replaces the default endpoint for every
            // page of this call.
            var apiUrl = Environment.GetEnvironmentVariable("LANSWEEPER_API_URL") ?? DefaultApiUrl;
            // Each query parameter becomes one EQUAL condition on its path. Together with the AND
            // conjunction below, an asset must match all of them. An empty array yields no
            // conditions.
            var conditions = queryParameters.Select(p => new { @operator = "EQUAL", path = p.Path, value = p.Value }).ToArray();
            // A null or empty pageToken starts from the first page.
            var cursor = pageToken;
            using var httpClient = new HttpClient();

            try
            {
                do
                {
                    // Without a cursor, the page is FIRST and the cursor is sent as null.
                    // Otherwise the page is NEXT with the cursor from the previous answer.
                    var pagination = new { limit = PageSize, page = string.IsNullOrEmpty(cursor) ? "FIRST" : "NEXT", cursor = string.IsNullOrEmpty(cursor) ? null : cursor };
                    var body = new { query = AssetResourcesQuery, variables = new { siteId, pagination, fields = Fields, filters = new { conjunction = "AND", conditions } } };
                    using var request = new HttpRequestMessage(HttpMethod.Post, apiUrl) { Content = new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json") };
                    request.Headers.Authorization = new AuthenticationHeaderValue("Token", identityCode);
                    using var response = httpClient.Send(request);
                    // The body is parsed before the status is checked, so GraphQL error messages
                    // can be read even from a failed response. A body that is not JSON throws
                    // JsonException, which is caught below.
                    var answer = JsonDocument.Parse(response.Content.ReadAsStringAsync().Result).RootElement;

                    var hasErrors = answer.TryGetProperty("errors", out var errors);

                    // GraphQL can report errors alongside a success status, so both checks are
                    // needed. Either one stops paging and keeps the assets already read.
                    if (!response.IsSuccessStatusCode || hasErrors)
                    {
                        // Without an errors array, the message list is empty. For example, a 401
                        // gives "Lansweeper returned 401: ".
                        var messages = hasErrors ? errors.EnumerateArray().Select(e => Get(e, "message")) : Array.Empty<string>();
                        Report($"Lansweeper returned {(int)response.StatusCode}: {string.Join("; ", messages)}");
                        break;
                    }

                    var resources = answer.GetProperty("data").GetProperty("site").GetProperty("assetResources");
                    assets.AddRange(resources.GetProperty("items").EnumerateArray().Select(ToAsset));
                    // A missing or null pagination.next gives null and ends the loop.
                    cursor = Get(resources, "pagination.next");
                }
                while (!string.IsNullOrEmpty(cursor));
            }
            catch (Exception ex) when (ex is HttpRequestException or JsonException)
            {
                // Only HTTP and JSON failures are caught. Others propagate, such as a
                // KeyNotFoundException when the data path is missing.
                Report(ex.Message);
            }

            return assets;

            // As a local function it sees isSilent, so it always logs and shows the message only
            // when not silent.
            void Report(string message)
            {
                logError(message);
                if (!isSilent)
                {
                    showError(message);
                }
            }
        }

        static LansweeperAsset ToAsset(JsonElement item) => new()
        {
            Key = Get(item, "key"),
            Url = Get(item, "url"),
            Name = Get(item, "assetBasicInfo.name"),
            Host = Get(item, "assetBasicInfo.fqdn"),
            Description = Get(item, "assetBasicInfo.description"),
            IP = Get(item, "assetBasicInfo.ipAddress"),
            Domain = Get(item, "assetBasicInfo.domain"),
            MAC = Get(item, "assetBasicInfo.mac"),
            Manufacturer = Get(item, "assetCustom.manufacturer"),
            Model = Get(item, "assetCustom.model"),
            SerialNumber = Get(item, "assetCustom.serialNumber"),
            OrderNumber = Get(item, "assetCustom.orderNumber"),
            PurchaseDate = GetDate(item, "assetCustom.purchaseDate"),
            WarrantyDate = GetDate(item, "assetCustom.warrantyDate")
        };

        /// <summary>
        /// The value at a dotted path, or null where the path ends early or holds null.
        /// </summary>
        static string Get(JsonElement element, string path)
        {
            foreach (var part in path.Split('.'))
            {
                // Stops at the first step that is not an object or lacks the property. For
                // example, "assetCustom.model" returns null when assetCustom is null.
                if (element.ValueKind != JsonValueKind.Object || !element.TryGetProperty(part, out element))
                {
                    return null;
                }
            }
            // Non-null values come back as their JSON text, so the number 42 becomes "42".
            return element.ValueKind == JsonValueKind.Null ? null : element.ToString();
        }

        static DateTime? GetDate(JsonElement item, string path)
        {
            // A missing date gives null. Text that is not a date throws FormatException, which
            // GetAssets does not catch. RoundtripKind keeps the kind the text states.
            return Get(item, path) is string text ? DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind) : null;
        }
    }
}
