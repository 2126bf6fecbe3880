/*
 * Keeps a list of API base addresses, each with a rating, and picks the one to use. The static
 * constructor loads the list from a file protected with DPAPI at machine scope, and falls back to
 * two built-in endpoints when that fails. save writes the list back in the same
 * url,rating-per-line form. Callers take getHighestRatedEndpoint and call reduceRating when an
 * endpoint fails. The first such call also starts a one-time asynchronous download of extra
 * addresses, which are added at the default rating. One lock object guards the list across all of
 * these methods.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Eldenix.utils;
using Newtonsoft.Json;

namespace Eldenix.api {
    internal static class ApiEndpointsManager {
        /// <summary>
        /// Tried in order. If downloading or parsing the first one fails, the next one is fetched,
        /// until the list runs out.
        /// </summary>
        private static readonly List<String> EXTERNAL_STORAGE_URLS = new List<String>() {
            "https://docs.example/document/endpoints/export?format=txt",
            "https://files.example/endpoints.txt?dl=1",
        };

        private static readonly List<ApiEndpoint> DEFAULT_ENDPOINTS = new List<ApiEndpoint>() {
            new ApiEndpointBase64("aHR0cHM6Ly93d3cuaGlkZW1hbi5uZXQvYXBpL2NhbGwv", ApiEndpoint.HIGH_RATING),
            new ApiEndpointBase64("aHR0cDovL3d3dy5oaWRlbWFuLm5ldC9hcGkvY2FsbC8=", ApiEndpoint.DEFAULT_RATING),
        };

        /// <summary>
        /// Passed as optional entropy to both Protect and Unprotect. The two must match, or the
        /// saved file can no longer be read.
        /// </summary>
        private static readonly Byte[] ENTROPY = new Byte[] { 0, 0, 0, 0, 0, 0, 0 };

        private static Object mutex = new Object();
        
        /// <summary>
        /// Makes sure the external list is fetched at most once per process, however many failures
        /// are reported.
        /// </summary>
        private static Boolean isFirstTimeRatingReducing = true;
        private static List<ApiEndpoint> apiEndpoints;
        
        static ApiEndpointsManager() {
            load();
        }

        private static void load() {
            lock (mutex) {
                try {
                    Byte[] protectedData = Paths.readAllBytesIgnoringErrors(Paths.API_ENDPOINTS);
                    // Any failure from here on lands in the catch and discards everything parsed
                    // so far. That covers an unreadable file, data protected on another machine, a
                    // line without a comma, or a non-numeric rating.
                    Byte[] data = ProtectedData.Unprotect(protectedData, ENTROPY, DataProtectionScope.LocalMachine);
                    String dataString = Encoding.UTF8.GetString(data);
                    String[] dataStringParts = dataString.Split('\n');
                    apiEndpoints = new List<ApiEndpoint>();
                    foreach (String dataStringPart in dataStringParts) {
                        // Skips the empty piece left after the trailing newline that save writes.
                        // For example, "a,3\nb,0\n" splits into "a,3", "b,0" and "".
                        if (!String.IsNullOrEmpty(dataStringPart)) {
                            String[] parts = dataStringPart.Split(',');
                            String url = parts[0];
                            Int32 rating = Int32.Parse(parts[1]);
                            apiEndpoints.Add(new ApiEndpoint(url, rating));
                        }
                    }
                } catch (Exception) {
                    // This is a new list, but it holds the same ApiEndpoint objects as
                    // DEFAULT_ENDPOINTS. Later rating changes therefore also change those default
                    // objects.
                    apiEndpoints = new List<ApiEndpoint>(DEFAULT_ENDPOINTS);
                }
            }
        }

        /// <summary>
        /// Writes every endpoint as url,rating followed by a newline, which is the format load
        /// parses. Encoding and protection errors are caught and dropped silently.
        /// </summary>
        public static void save() {
            lock (mutex) {
                StringBuilder data = new StringBuilder();
                foreach (ApiEndpoint apiEndpoint in apiEndpoints) {
                    data.Append(apiEndpoint.url).Append(',').Append(apiEndpoint.getRating()).Append('\n');
                }
                try {
                    Byte[] dataBytes = Encoding.UTF8.GetBytes(data.ToString());
                    Byte[] protectedData = ProtectedData.Protect(dataBytes, ENTROPY, DataProtectionScope.LocalMachine);
                    Paths.writeAllBytesIgnoringErrors(Paths.API_ENDPOINTS, protectedData);
                } catch (Exception) {
                }
            }
        }

        /// <summary>
        /// Returns the first endpoint with the largest rating, because only a strictly higher value
        /// replaces the pick. For example, ratings 3, 0, 3 give index 0. With an empty list, the
        /// final indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static ApiEndpoint getHighestRatedEndpoint() {
            lock (mutex) {
                Int32 highestRating = Int32.MinValue;
                Int32 foundId = 0;
                for (Int32 i = 0; i < apiEndpoints.Count; i++) {
                    ApiEndpoint apiEndpoint = apiEndpoints[i];
                    if (apiEndpoint.getRating() > highestRating) {
                        highestRating = apiEndpoint.getRating();
                        foundId = i;
                    }
                }

                return apiEndpoints[foundId];
            }
        }

        /// <summary>
        /// Lowers the given endpoint's rating by one, so two failures take a rating-3 endpoint down
        /// to 1. loadFromUrl returns before its download finishes, so the lock is not held while
        /// downloading.
        /// </summary>
        public static void reduceRating(ApiEndpoint _endpoint) {
            lock (mutex) {
                if (isFirstTimeRatingReducing) {
                    isFirstTimeRatingReducing = false;
                    loadFromUrl(EXTERNAL_STORAGE_URLS[0]);
                }
                _endpoint.reduceRating();
            }
        }

        private static void loadFromUrl(String _url) {
            Uri uri = new Uri(_url);
            using (WebClient webClient = new WebClient()) {
                webClient.DownloadStringCompleted += (sender, e) => {
                    try {
                        // Reading e.Result throws when the download failed, and deserialization
                        // throws unless the reply is a JSON array of strings. Either way, the
                        // catch moves on to the next storage address.
                        String result = e.Result;
                        String[] apiEndpointUrls = JsonConvert.DeserializeObject<String[]>(result);
                        foreach (String apiEndpointUrl in apiEndpointUrls) {
                            addEndpointIfNotExists(apiEndpointUrl);
                        }
                    } catch (Exception) {
                        // The next address is found by position in the list, so the storage list
                        // must not contain duplicates.
                        Int32 index = EXTERNAL_STORAGE_URLS.IndexOf(_url);
                        Int32 nextIndex = index + 1;
                        if (nextIndex < EXTERNAL_STORAGE_URLS.Count) {
                            loadFromUrl(EXTERNAL_STORAGE_URLS[nextIndex]);
                        }
                    }
                };
                webClient.DownloadStringAsync(uri);
            }
        }

        /// <summary>
        /// Compares URLs by exact, case-sensitive string equality. New entries start at
        /// DEFAULT_RATING and are only written to disk on the next save.
        /// </summary>
        private static void addEndpointIfNotExists(String _url) {
            lock (mutex) {
                foreach (ApiEndpoint apiEndpoint in apiEndpoints) {
                    if (apiEndpoint.url == _url) {
                        return;
                    }
                }
                apiEndpoints.Add(new ApiEndpoint(_url, ApiEndpoint.DEFAULT_RATING));
            }
        }
    }

    /// <summary>
    /// One address plus a mutable rating. The url never changes after construction, and the rating
    /// only goes down, through reduceRating, with no lower limit.
    /// </summary>
    public class ApiEndpoint {
        public const Int32 LOW_RATING     = -3;
        public const Int32 DEFAULT_RATING =  0;
        public const Int32 HIGH_RATING    =  3;

        public readonly String url;
        private Int32 rating;

        public Int32 getRating() {
            return rating;
        }

        public ApiEndpoint(String _url, Int32 _rating) {
            url = _url;
            rating = _rating;
        }

        public void reduceRating() {
            rating--;
        }
    }

    /// <summary>
    /// Takes the address as Base64 and stores the decoded text as url, so the rest of the code only
    /// sees plain addresses.
    /// </summary>
    public class ApiEndpointBase64 : ApiEndpoint {
        public ApiEndpointBase64(String _url, Int32 _rating) : base(Base64.decode(_url), _rating) {
        }
    }
}
