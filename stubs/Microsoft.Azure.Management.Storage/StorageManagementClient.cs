// Replacement for the unserved Microsoft.Azure.Management.Storage package: the members CreateAzureResources calls,
// sent as the resource manager's REST calls and signed with the credentials it was given.
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.Rest;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Microsoft.Azure.Management.Storage
{
    public class StorageManagementClient : ServiceClient<StorageManagementClient>
    {
        public Uri BaseUri { get; set; } = new Uri("https://management.azure.com/");
        public string SubscriptionId { get; set; }
        public ServiceClientCredentials Credentials { get; }
        public StorageAccountsOperations StorageAccounts { get; }
        public BlobContainersOperations BlobContainers { get; }

        public StorageManagementClient(ServiceClientCredentials credentials)
        {
            Credentials = credentials;
            StorageAccounts = new StorageAccountsOperations(this);
            BlobContainers = new BlobContainersOperations(this);
        }

        internal async Task<JObject> SendAsync(HttpMethod method, string resourceGroupName, string accountName, string path, string body)
        {
            var url = string.Format("{0}subscriptions/{1}/resourceGroups/{2}/providers/Microsoft.Storage/storageAccounts/{3}{4}?api-version=2019-04-01",
                BaseUri, Uri.EscapeDataString(SubscriptionId), Uri.EscapeDataString(resourceGroupName), Uri.EscapeDataString(accountName), path);
            using (var request = new HttpRequestMessage(method, url))
            {
                if (body != null)
                    request.Content = new StringContent(body, System.Text.Encoding.UTF8, "application/json");
                await Credentials.ProcessHttpRequestAsync(request, default);
                using (var response = await HttpClient.SendAsync(request))
                {
                    string text = await response.Content.ReadAsStringAsync();
                    if (!response.IsSuccessStatusCode)
                        throw new HttpOperationException(string.Format("Operation returned an invalid status code '{0}': {1}", response.StatusCode, text));
                    return text == "" ? new JObject() : JObject.Parse(text);
                }
            }
        }
    }

    public class StorageAccountsOperations
    {
        private readonly StorageManagementClient client;
        internal StorageAccountsOperations(StorageManagementClient client) { this.client = client; }

        public async Task<StorageAccountListKeysResult> ListKeysAsync(string resourceGroupName, string accountName)
        {
            var result = await client.SendAsync(HttpMethod.Post, resourceGroupName, accountName, "/listKeys", null);
            return result.ToObject<StorageAccountListKeysResult>();
        }
    }

    public class BlobContainersOperations
    {
        private readonly StorageManagementClient client;
        internal BlobContainersOperations(StorageManagementClient client) { this.client = client; }

        public IList<ListContainerItem> List(string resourceGroupName, string accountName)
        {
            var result = client.SendAsync(HttpMethod.Get, resourceGroupName, accountName, "/blobServices/default/containers", null).GetAwaiter().GetResult();
            return result["value"].ToObject<List<ListContainerItem>>();
        }

        public void Create(string resourceGroupName, string accountName, string containerName)
        {
            // Returns nothing and always sends empty properties, while the real Create takes an
            // optional public access level and returns the created container.
            client.SendAsync(HttpMethod.Put, resourceGroupName, accountName, "/blobServices/default/containers/" + Uri.EscapeDataString(containerName), "{\"properties\":{}}").GetAwaiter().GetResult();
        }
    }
}
