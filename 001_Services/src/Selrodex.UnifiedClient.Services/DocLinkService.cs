using System.Text.RegularExpressions;
using Selrodex.UnifiedClient.Services.Models.Search;

namespace Selrodex.UnifiedClient.Services
{
    public partial class DocLinkProvider : IDocLinkProvider
    {
        // Setting a timeout on the regex to flag users' ongoing matching attempts
        // that don't complete in a reasonable amount of time
        const int REGEX_TIMEOUT = 500; // in miliseconds

        private readonly HttpClient httpClient;
        private readonly ISettingsProvider settingsProvider;

        public DocLinkProvider(IHttpClientFactory httpClientFactory, ISettingsProvider settingsProvider)
        {
            httpClient = httpClientFactory.CreateClient("DOCLINK_API");
            this.settingsProvider = settingsProvider;
        }

        public static string GetRegex(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return null;
            }

            // Last instance of '}}' in the url gives us the end of our regex
            int regexEndIndex = url.LastIndexOf("}}");
            if (regexEndIndex == -1)
            {
                return null;
            }

            // First instance of '{{' in the url gives us the beginning of our regex
            int regexBeginIndex = url.IndexOf("{{");
            if (regexBeginIndex == -1)
            {
                return null;
            }

            // Calculate the length
            int regexLength = regexEndIndex - regexBeginIndex - 2;

            if( regexLength > 0)
            {
                // Our regex is everything between the '{{' and '}}'
                return url.Substring(regexBeginIndex + 2, regexLength);
            }

            return null;
        }
        public string GetDocLink(string searchTerm)
        {
            var url = settingsProvider.RegexDocLinkUrl;
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(searchTerm))
            {
                return null;
            }

            var regexString = GetRegex(url);
            if (string.IsNullOrEmpty(regexString))
            {
                return null;
            }

            var match = Regex.Match(searchTerm.Trim(), regexString, RegexOptions.NonBacktracking, TimeSpan.FromMilliseconds(REGEX_TIMEOUT));
            if (match.Success)
            {
                // if our regex matched a reference number format
                // return the full link
                return url.Replace("{{" + regexString + "}}", match.Value);
            }

            return null;
        }
        public async Task<DoclinkResult> GetDocLinkInfoAsync(string searchTerm, CancellationToken cancellationToken)
        {
            var docLinkString = GetDocLink(searchTerm);
            if(docLinkString == null)
            {
                return null;
            }

            string url = String.Empty;
            string title = String.Empty;
            try
            {
                (url, title) = await GetMetadataAsync(docLinkString, cancellationToken);
            }
            catch (HttpRequestException ex)
            {
                Console.WriteLine("GetDocLinkInfoAsync: " + ex.Message);
                // Fallback: If metadata does not exists use search term as the title
                title = searchTerm;
            }
            
            return new DoclinkResult { Url = docLinkString, Image = url, Title = title };
        }
        public async Task<(string, string)> GetMetadataAsync(string url, CancellationToken cancellationToken)
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, url);

            HttpResponseMessage response = await httpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();

            var content = await response.Content.ReadAsStringAsync(cancellationToken);

            // Extract og:image
            var ogImageMatch = GetImageRegex().Match(content);
            var imgUrl = ogImageMatch.Success ? ogImageMatch.Groups[1].Value : string.Empty;

            // Extract og:title (Asset Name)
            var ogContentMatch = GetContentRegex().Match(content);
            var title = ogContentMatch.Success ? ogContentMatch.Groups[1].Value : string.Empty;

            return (imgUrl, title);
        }

        [GeneratedRegex(@"<meta\sproperty=""og:image""\s+content=""([^""]+)""")]
        private static partial Regex GetImageRegex();

        [GeneratedRegex(@"<meta\sproperty=""og:title""\s+content=""([^""]+)""")]
        private static partial Regex GetContentRegex();
    }
}
