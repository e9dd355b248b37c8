/*
 * Runs the tool's Program.Main end to end and then reads back what it made, through the resource
 * manager client, the storage client and the storage data clients. A class fixture runs Main twice
 * before any test and keeps both console outputs, so tests can check what the first run created
 * and that the second created nothing again. Tests needing other settings rewrite entries of
 * AzureData.config by position and restore its text afterwards. Tests that must see an empty
 * subscription use their own subscription IDs, so the fixture's resources stay apart from theirs.
 */
using CreateAzureApplications;
using Microsoft.Azure.Management.ResourceManager;
using Microsoft.Azure.Management.ResourceManager.Models;
using Microsoft.Azure.Management.Storage;
using Microsoft.Rest;
using Microsoft.Rest.Azure.Authentication;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Table;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Xunit;

namespace JobTests
{
    // Two runs of Program.Main against the stand-ins of stubs/, as a user runs the tool twice.
    public class TwoRuns
    {
        /// <summary>
        /// xUnit builds this fixture once, before the class's first test, and field initializers
        /// run in order, so First is always the earlier run and both see AzureData.config before
        /// any test rewrites it.
        /// </summary>
        public string First = JobTests.RunMain();
        public string Second = JobTests.RunMain();
    }

    public class JobTests : IClassFixture<TwoRuns>
    {
        static readonly string ToolFolder = AppContext.BaseDirectory;
        static readonly string ConfigPath = Path.Combine(ToolFolder, "AzureData.config");
        private readonly TwoRuns runs;

        public JobTests(TwoRuns runs)
        {
            this.runs = runs;
        }

        /// <summary>
        /// The finally puts the real console back even when Main throws; the exception still
        /// reaches the caller and fails the fixture or the test.
        /// </summary>
        public static string RunMain()
        {
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                Program.Main(new string[0]);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>
        /// Reloads the file on each call, so it sees whatever WithConfig has just written. From how
        /// the tests use it, 0 is the resource group name, 1, 3 and 4 the sign-in domain, client ID
        /// and secret, 2 the subscription, 6 the org unique name, 7 the address used both for
        /// sign-in and as the base URI, and 8 the tail of the storage connection string.
        /// </summary>
        static string Setting(int index)
        {
            var document = new XmlDocument();
            document.Load(ConfigPath);
            return document.GetElementsByTagName("add")[index].Attributes["value"].Value;
        }

        // Runs the body with the values given by position written into AzureData.config, then puts the file back.
        static void WithConfig(Dictionary<int, string> values, Action body)
        {
            // The raw text is kept, not the parsed document, so the finally writes the same text
            // back even when the body deleted or rewrote the file.
            string original = File.ReadAllText(ConfigPath);
            try
            {
                var document = new XmlDocument();
                document.LoadXml(original);
                foreach (var value in values)
                    document.GetElementsByTagName("add")[value.Key].Attributes["value"].Value = value.Value;
                document.Save(ConfigPath);
                body();
            }
            finally
            {
                File.WriteAllText(ConfigPath, original);
            }
        }

        static ServiceClientCredentials SignIn()
        {
            var endpoint = new Uri(Setting(7));
            // The one address serves as both the token endpoint and the audience; authority
            // validation is off, so that address is taken as the authority just as it stands.
            return ApplicationTokenProvider.LoginSilentAsync(Setting(1), Setting(3), Setting(4),
                new ActiveDirectoryServiceSettings { AuthenticationEndpoint = endpoint, TokenAudience = endpoint, ValidateAuthority = false }).Result;
        }

        static CloudStorageAccount StorageAccount(string name)
        {
            var client = new StorageManagementClient(SignIn()) { BaseUri = new Uri(Setting(7)), SubscriptionId = Setting(2) };
            // The account must already exist in IMSAppResourceGroup, as made by the fixture's
            // runs; otherwise the listKeys call fails and this line throws.
            string key = client.StorageAccounts.ListKeysAsync("IMSAppResourceGroup", name).Result.Keys[0].Value;
            // For imsformstrge4f2a9 this gives "AccountName=imsformstrge4f2a9;AccountKey=<first
            // key>;" followed by setting 8.
            return CloudStorageAccount.Parse(string.Format("AccountName={0};AccountKey={1};" + Setting(8), name, key));
        }

        [Fact]
        public void ConfigurationDerivesTheResourceNamesFromOrgUniqueName()
        {
            // Calls only ReadConfigurationValues, so nothing is created. A blank group name must
            // fall back to IMSAppResourceGroup, and for orgAbCdEfG9 every derived name must end in
            // abcde.
            WithConfig(new Dictionary<int, string> { [0] = "", [6] = "orgAbCdEfG9" }, Program.ReadConfigurationValues);

            Assert.Equal("IMSAppResourceGroup", Program.resourcegroupname);
            Assert.Equal(new[] { "imsformstrgeabcde", "imsappstrgeabcde", "IMSAppWebJobsabcde", "IMSAppPrintAllabcde", "IMSAppBinderabcde", "IMSAppFormsabcde", "ImsAppKeyVaultsabcde", "IMSStrgeAppInsightabcde" },
                new[] { Program.imsformsstorage, Program.imsappstorage, Program.IMSAppWebJobs, Program.IMSAppPrintAll, Program.IMSAppBinder, Program.IMSFormsApp, Program.imskeyvaultname, Program.imsAppInsightsName });
        }

        [Fact]
        public void MissingClientSecretStopsTheToolBeforeItCreatesAnything()
        {
            string subscription = "00000000-0000-0000-0000-0000000000e1";
            string output = null;
            WithConfig(new Dictionary<int, string> { [2] = subscription, [4] = "" }, () => output = RunMain());

            Assert.Contains("Please provide values for AZURE_TENANT_ID, AZURE_CLIENT_ID, AZURE_SECRET and AZURE_SUBSCRIPTION_ID", output);
            // SignIn runs after WithConfig has restored the file, so it uses the configured secret
            // again.
            var client = new ResourceManagementClient(SignIn()) { BaseUri = new Uri(Setting(7)), SubscriptionId = subscription };
            Assert.Empty(client.ResourceGroups.List());
        }

        [Fact]
        public void MainCreatesTheResourceGroupAndTheTenResourcesOnlyOnce()
        {
            // Only the fixture's two runs create anything in the configured subscription, so a
            // duplicate from the second run would show in these lists.
            var client = new ResourceManagementClient(SignIn()) { BaseUri = new Uri(Setting(7)), SubscriptionId = Setting(2) };
            var resources = client.Resources.List().ToList();
            Assert.Contains("IMSAppResourceGroup -Resourcegroup", runs.First);
            Assert.Equal(new[] { "IMSAppResourceGroup" }, client.ResourceGroups.List().Select(group => group.Name));
            Assert.Equal(new[]
                {
                    "IMSAppServicePlan Microsoft.Web/serverFarms ", "IMSStrgeAppInsight4f2a9 Microsoft.Insights/components web", "ImsAppKeyVaults4f2a9 Microsoft.KeyVault/vaults ",
                    "IMSAppBinder4f2a9 Microsoft.Web/sites app", "IMSAppWebJobs4f2a9 Microsoft.Web/sites app", "IMSAppPrintAll4f2a9 Microsoft.Web/sites app", "IMSAppForms4f2a9 Microsoft.Web/sites app",
                    "imsformstrge4f2a9 Microsoft.Storage/storageAccounts Storage", "imsappstrge4f2a9 Microsoft.Storage/storageAccounts Storage"
                }.OrderBy(resource => resource),
                resources.Select(resource => resource.Name + " " + resource.Type + " " + resource.Kind).OrderBy(resource => resource));
            var plan = resources.Single(resource => resource.Type == "Microsoft.Web/serverFarms");
            foreach (var site in resources.Where(resource => resource.Type == "Microsoft.Web/sites"))
                Assert.Equal(plan.Id, (string)((JObject)site.Properties)["serverFarmId"], ignoreCase: true);
            // The second run must find every resource already there and print none of these
            // creation messages.
            foreach (string created in new[] { "-Resourcegroup", "-AppServicePlan", "- Application Insights", "- KeyVault", "-AppService", "-storage account" })
                Assert.DoesNotContain(created, runs.Second);
        }

        [Fact]
        public void MainCreatesTheConfiguredResourceGroupWhenIMSAppResourceGroupAlreadyExists()
        {
            // Subscription e2 already holds IMSAppResourceGroup, so Main, set to IMSFormsGroup,
            // must create that group rather than use the existing one.
            var client = new ResourceManagementClient(SignIn()) { BaseUri = new Uri(Setting(7)), SubscriptionId = "00000000-0000-0000-0000-0000000000e2" };
            client.ResourceGroups.CreateOrUpdate("IMSAppResourceGroup", new ResourceGroup { Location = "westeurope" });
            WithConfig(new Dictionary<int, string> { [0] = "IMSFormsGroup", [2] = client.SubscriptionId }, () => RunMain());

            Assert.Contains("IMSFormsGroup", client.ResourceGroups.List().Select(group => group.Name));
            Assert.Contains(client.Resources.List(), resource => resource.Id.Contains("/resourceGroups/IMSFormsGroup/"));
        }

        [Fact]
        public async Task MainUploadsFormsAndMappingsIntoTheirContainers()
        {
            Assert.Contains("Created 'forms' blob", runs.First);
            Assert.Contains("Created 'mappings' blob", runs.First);
            var blobs = StorageAccount("imsformstrge4f2a9").CreateCloudBlobClient();
            foreach (var folder in new Dictionary<string, string> { ["forms"] = "Forms", ["mappings"] = "Mappings" })
            {
                var uploaded = (await blobs.GetContainerReference(folder.Key).ListBlobsSegmentedAsync(null)).Results.Cast<CloudBlockBlob>().ToList();
                var files = Directory.GetFiles(Path.Combine(ToolFolder, folder.Value));
                // Names are compared as sorted lists, so a missing or extra upload fails; only the
                // top-level files of each folder count, because Directory.GetFiles doesn't
                // recurse.
                Assert.Equal(files.Select(Path.GetFileName).OrderBy(name => name), uploaded.Select(blob => blob.Name).OrderBy(name => name));
                foreach (string file in files)
                    Assert.Equal(File.ReadAllText(file), await blobs.GetContainerReference(folder.Key).GetBlockBlobReference(Path.GetFileName(file)).DownloadTextAsync());
            }
        }

        [Fact]
        public async Task MainFillsTheThreeTablesFromTableFormsOnlyOnce()
        {
            var tables = StorageAccount("imsformstrge4f2a9").CreateCloudTableClient();
            foreach (var table in new Dictionary<string, string> { ["forms"] = "formsDataTable.json", ["formVersionHistory"] = "formVersionHistoryDataTable.json", ["formVersions"] = "formVersionsDataTable.json" })
            {
                var records = JObject.Parse(File.ReadAllText(Path.Combine(ToolFolder, "TableForms", table.Value)))["value"].Cast<JObject>().ToList();
                var rows = (await tables.GetTableReference(table.Key).ExecuteQuerySegmentedAsync(new TableQuery(), null)).Results;
                // With equal counts and a matching row for every record, the table can hold no
                // extra rows.
                Assert.Equal(records.Count, rows.Count);
                foreach (JObject record in records)
                {
                    var row = rows.Single(entity => entity.PartitionKey == (string)record["PartitionKey"] && entity.RowKey == (string)record["RowKey"]);
                    // Timestamp is skipped because the table service sets it on each write.
                    foreach (var property in record.Properties().Where(property => property.Name != "PartitionKey" && property.Name != "RowKey" && property.Name != "Timestamp"))
                        Assert.Equal(((JValue)property.Value).Value, row.Properties[property.Name].PropertyAsObject);
                }
            }
            // Each message must appear after the first run and not after the second, so the tables
            // are filled only once.
            foreach (string filled in new[] { "Creation of FormsData Table is completed", "FormVersionHistory Table Records Creation Ended", "FormVersions Table Records Creation Ended" })
            {
                Assert.Contains(filled, runs.First);
                Assert.DoesNotContain(filled, runs.Second);
            }
        }

        [Fact]
        public void WithoutAzureDataConfigMainReportsTheErrorAndCreatesNothing()
        {
            // Cleared so that values left by earlier runs in this process can't stand in for the
            // missing file.
            Program.tenantId = Program.clientId = Program.clientSecret = Program.subscriptionId = null;
            string output = null;
            WithConfig(new Dictionary<int, string>(), () =>
            {
                // Deleted inside WithConfig, so its finally writes the file back for the tests
                // that follow.
                File.Delete(ConfigPath);
                output = RunMain();
            });

            Assert.Contains("Error in reading configuration values", output);
            Assert.DoesNotContain("Started creating Azure Resources", output);
        }

        [Fact]
        public void GetAllFilesOfAMissingFolderReturnsNoFileAndLogsTheError()
        {
            string folder = Path.Combine(ToolFolder, "NoSuchFolder");
            // A relative path: this empties the log in the current directory, leaving only this
            // call's lines in it.
            File.WriteAllText("Fileslog", "");

            Assert.Empty(FormsStorageManagement.GetAllFiles(folder));
            Assert.Contains("Error in getting the files from the given path  " + folder, File.ReadAllText("Fileslog"));
        }

        [Fact]
        public async Task UploadingAMissingFileLogsTheErrorAndUploadsNothing()
        {
            var account = StorageAccount("imsformstrge4f2a9");
            File.WriteAllText("Fileslog", "");
            // ToString(true) puts the account key into the connection string; the call is awaited
            // directly, so it has to log the missing file rather than throw.
            await FormsStorageManagement.UploadDocumentsToBlob(Path.Combine(ToolFolder, "Forms", "Missing.pdf"), "Missing.pdf", "forms", account.ToString(true));

            Assert.Contains("Error in this file upload: Missing.pdf", File.ReadAllText("Fileslog"));
            // No blob named Missing.pdf, not even an empty one, may be left in forms.
            Assert.False(await account.CreateCloudBlobClient().GetContainerReference("forms").GetBlockBlobReference("Missing.pdf").ExistsAsync());
        }
    }
}
