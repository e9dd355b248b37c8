/*
 * Console entry point that provisions a set of Azure resources for one organisation and then seeds
 * its forms storage. Main loads AzureData.config into static fields through
 * ReadConfigurationValues, which also derives every resource name from a short org suffix.
 * CreateResources signs in with the service principal, creates the resource group if missing, and
 * lists existing resources once to decide which ones to create. It then ensures the forms and
 * mappings containers, uploads files through FormsStorageManagement, and calls
 * DynamicFormsManagement.AzureStorageAsync when both containers exist. The static fields are
 * shared state read by every creation helper, so ReadConfigurationValues must run before any of
 * them.
 */
using Microsoft.Azure.Management.ResourceManager;
using Microsoft.Azure.Management.ResourceManager.Models;
using Microsoft.Azure.Management.Storage;
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.Rest.Azure.Authentication;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml;


namespace CreateAzureApplications
{
    public class Program
    {
        /// <summary>
        /// Filled by ReadConfigurationValues and read by the creation helpers; a name left null
        /// there is passed as null into the Azure calls.
        /// </summary>
        public static string resourcegroupname;
        public static string imsformsstorage;
        public static string imsappstorage;
        /// <summary>
        /// Default plan name; createappserviceplan returns the same literal, and CreateWebApps
        /// builds each app's serverFarmId from this field.
        /// </summary>
        public static string AppServicePlan = "IMSAppServicePlan";
        public static string IMSAppWebJobs;
        public static string IMSAppPrintAll;
        public static string IMSAppBinder;
        public static string IMSFormsApp;
        public static string imskeyvaultname;
        public static HttpClient httpClient;
        public static string subscriptionId;
        public static string tenantId;
        public static string clientId;
        public static string clientSecret;
        public static string OrgUniqueName;
        public static string Location;
        public static string imsAppInsightsName;
        public static string AzureEndpoint;
        /// <summary>
        /// Appended to the storage connection string in FormsStorageManagement, where a {0} inside
        /// it is replaced by the account name.
        /// </summary>
        public static string StorageEndpoints;
        private static FormsStorageManagement uploadfiles = new FormsStorageManagement();
        /// <summary>
        /// Initialised before Main runs, so the errorlog file exists in the working directory
        /// before the first Write.
        /// </summary>
        private  static Log Errorlog = new Log("errorlog");
        /// <summary>
        /// ReadConfigurationValues can return early without stopping Main, so the four credentials
        /// are checked again here before provisioning. Wait blocks until CreateResources finishes;
        /// a fault that escapes it arrives wrapped in an AggregateException, and only its message
        /// is logged.
        /// </summary>
        public static void Main(string[] args)
        {
            try
            {
                ReadConfigurationValues();
                List<string> envVar = new List<string>() { tenantId, clientId, clientSecret, subscriptionId };
                if (envVar.Any(string.IsNullOrEmpty))
                {
                    Console.WriteLine($"Please provide ENV vars for AZURE_TENANT_ID, AZURE_CLIENT_ID, AZURE_SECRET and AZURE_SUBSCRIPTION_ID.");
                }
                else
                {
                    Errorlog.Write("Started creating resources");
                    CreateResources(tenantId, clientId, clientSecret, subscriptionId, Location).Wait();
                }
            }
            catch (Exception ex)
            {
                Errorlog.Write("Error in Main Method: " + ex.Message);
            }
        }

        /// <summary>
        /// Reads settings by position, not by key. The first nine add elements in document order
        /// must be resource group, tenant, subscription, client, secret, location, org name, Azure
        /// endpoint and storage endpoints. Each value is taken from the element's second attribute,
        /// such as a value attribute that follows key.
        /// </summary>
        public static void ReadConfigurationValues()
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                assemblyPath = assemblyPath.Replace(Path.DirectorySeparatorChar + "CreateAzureResources", "");
                XmlDocument document = new XmlDocument();
                document.Load(Path.Combine(assemblyPath, "AzureData.config"));

                XmlNodeList lstXML = document.GetElementsByTagName("add");
                XmlNode resourcegroup = lstXML.Item(0);
                XmlNode tennantID = lstXML.Item(1);
                XmlNode subscriptionID = lstXML.Item(2);
                XmlNode clientID = lstXML.Item(3);
                XmlNode clientsecret = lstXML.Item(4);
                XmlNode location = lstXML.Item(5);
                XmlNode orguniquename = lstXML.Item(6);
                // XmlNodeList.Item returns null past the end, so the last two entries are optional
                // and the ?. below leaves those fields null. A missing earlier entry throws at its
                // Attributes access, and the catch leaves the fields assigned after it unset.
                XmlNode azureendpoint = lstXML.Item(7);
                XmlNode storageendpoints = lstXML.Item(8);

                resourcegroupname = resourcegroup.Attributes[1].Value;
                subscriptionId = subscriptionID.Attributes[1].Value;
                tenantId = tennantID.Attributes[1].Value;
                clientId = clientID.Attributes[1].Value;
                clientSecret = clientsecret.Attributes[1].Value;
                OrgUniqueName = orguniquename.Attributes[1].Value;
                Location = location.Attributes[1].Value;
                AzureEndpoint = azureendpoint?.Attributes[1].Value;
                StorageEndpoints = storageendpoints?.Attributes[1].Value;

                Errorlog.Write("Reading configuration values completed");
            }
            catch(Exception ex)
            {
                Console.WriteLine("Error in reading configuration values");
                Errorlog.Write("Error in reading configuration values: " + ex.Message);
            }
            //Checking if credentials or Orgid is empty. If empty code is exiting
            try
            {
                // return only leaves this method, before any resource names are derived; ReadKey
                // holds the message on screen, and Main's own check decides whether to continue.
                List<string> MissingIds = new List<string>() { tenantId, clientId, clientSecret, subscriptionId };
                if (MissingIds.Any(string.IsNullOrEmpty))
                {
                    Console.WriteLine($"Please provide values for AZURE_TENANT_ID, AZURE_CLIENT_ID, AZURE_SECRET and AZURE_SUBSCRIPTION_ID in the AzureData.config file before running this application");
                    Console.ReadKey();
                    Errorlog.Write("Please provide values for AZURE_TENANT_ID, AZURE_CLIENT_ID, AZURE_SECRET and AZURE_SUBSCRIPTION_ID in the AzureData.config file before running this application");
                    return;
                }
                
                if (subscriptionId == "" || OrgUniqueName == "")
                {
                    Errorlog.Write("Please enter Subscription and OrgUniqueName Id in the AzureData.config before running this application");
                    Console.WriteLine("Please enter Subscription and OrgUniqueName Id in the AzureData.config before running this application");
                    Console.ReadKey();
                    return;
                }
                // Trim strips any run of the letters o, r and g, in any order, from both ends and
                // not just a leading org prefix. For example org12345 becomes 12345, and a name
                // ending in g or o also loses those letters.
                char[] charForTrim = { 'o', 'r', 'g' };
                OrgUniqueName = OrgUniqueName.Trim(charForTrim); //removing the prefix 'org' if probably there is any in the config file while the user has not deleted the example id
                // Keeps at most five characters: 12345abc gives 12345, while abc stays abc. The
                // lowercased result is the suffix of every resource name below.
                string Orgid = (OrgUniqueName.Length > 5) ? OrgUniqueName.Substring(0, 5) : OrgUniqueName;
                // Only an empty setting gets the default; a null one, left by a failed read, stays
                // null.
                if (resourcegroupname == "") resourcegroupname = "IMSAppResourceGroup";
                // Storage account names must be 3 to 24 lowercase letters or digits, hence
                // ToLower; with suffix 12345 this gives imsformstrge12345, which is 17 characters.
                imsformsstorage = "imsformstrge" + Orgid.ToLower();
                imsappstorage = "imsappstrge" + Orgid.ToLower();
                IMSAppWebJobs = "IMSAppWebJobs" + Orgid.ToLower();
                IMSAppPrintAll = "IMSAppPrintAll"+ Orgid.ToLower();
                IMSAppBinder = "IMSAppBinder"+ Orgid.ToLower();
                IMSFormsApp = "IMSAppForms"+ Orgid.ToLower();
                imskeyvaultname = "ImsAppKeyVaults"+ Orgid.ToLower();
                imsAppInsightsName = "IMSStrgeAppInsight"+ Orgid.ToLower();
            }
            catch(Exception ex)
            {
                Errorlog.Write("Error in appending orgname to azure resources : " + ex.Message);
            }
        }

        /// <summary>
        /// Runs the steps in dependency order: the group first, then one listing of existing
        /// resources, then the plan before the web apps, and storage before containers, uploads and
        /// the table step. Most helpers catch their own errors, so a failed step is logged and
        /// later steps still run. An exception from the container helpers instead ends the method
        /// at the outer catch.
        /// </summary>
        public static async Task CreateResources(string tenantId, string clientId, string secret, string subscriptionId, string Location)
        {
            try
            {
                Console.WriteLine("Started creating Azure Resources...Please Wait");
                // Without an AzureEndpoint setting, the default Active Directory settings are
                // used. With one, that single URI is both the authentication endpoint and the
                // token audience, and authority validation is turned off.
                var serviceCreds = string.IsNullOrEmpty(AzureEndpoint) ? await ApplicationTokenProvider.LoginSilentAsync(tenantId, clientId, secret)
                    : await ApplicationTokenProvider.LoginSilentAsync(tenantId, clientId, secret, new ActiveDirectoryServiceSettings { AuthenticationEndpoint = new Uri(AzureEndpoint), TokenAudience = new Uri(AzureEndpoint), ValidateAuthority = false });
                var resourceClient = new ResourceManagementClient(serviceCreds);
                resourceClient.SubscriptionId = subscriptionId;

                var storageManagementClient = new StorageManagementClient(serviceCreds);
                storageManagementClient.SubscriptionId = subscriptionId;
                if (!string.IsNullOrEmpty(AzureEndpoint))
                {
                    // The same endpoint also replaces the management base URI of both clients, so
                    // every call goes to the configured endpoint.
                    resourceClient.BaseUri = new Uri(AzureEndpoint);
                    storageManagementClient.BaseUri = new Uri(AzureEndpoint);
                }

                //Check Resourcegroup
                bool resgroupfound = false;
                Console.WriteLine("Listing resource groups:");
                try
                {
                    // A listing failure is only logged; resgroupfound stays false, so creating the
                    // group is attempted anyway.
                    resourceClient.ResourceGroups.List().ToList().ForEach(rg =>
                    {
                        Console.WriteLine($"\nName: {rg.Name}");
                        if (rg.Name==resourcegroupname)
                        {
                            Errorlog.Write("Resource group '" + resourcegroupname + "' is already found");
                            resgroupfound = true;
                        }
                    });
                }
                catch(Exception ex)
                {
                    Errorlog.Write("Error in listing resourcegroups: " + ex.Message);
                    Console.WriteLine("Error in listing resourcegroups.Please check the AzureData.config file again..");
                }
                if(!resgroupfound)
                    resourcegroupname = await Createresourcegroup(resourceClient, Location);//if resource group not found create new resource group

                Console.WriteLine("Created the following azure resources:");
                // Lists every resource in the subscription, not just the group, so a resource with
                // a matching name in another group counts as found and is not created.
                var AllAzResources = resourceClient.Resources.List();
                bool binderFound = false;
                bool printallFound = false;
                bool webjobsFound = false;
                bool formsappFound = false;
                bool appStorageFound = false;
                bool formsStorageFound = false;
                bool keyvaultFound = false;
                bool appinsightsfound = false;
                bool appserviceplanFound = false;
                foreach (GenericResource azResource in AllAzResources)
                {
                    // A match needs both the exact type and Kind app; a site with any other kind
                    // value counts as absent and is passed to CreateWebApps again.
                    if (azResource.Type == "Microsoft.Web/sites" && azResource.Kind == "app")
                    {
                        if (azResource.Name == IMSAppBinder)
                            binderFound = true;
                        else if (azResource.Name == IMSAppPrintAll)
                            printallFound = true;
                        else if ( azResource.Name == IMSAppWebJobs)
                            webjobsFound = true;
                        else if (azResource.Name == IMSFormsApp)
                            formsappFound = true;
                    }
                    // Only the Kind value Storage is recognised, which is the kind
                    // CreateStorageAccount sets.
                    if (azResource.Kind == "Storage")
                    {
                        if (azResource.Name == imsappstorage)
                            appStorageFound = true;
                        if (azResource.Name == imsformsstorage)
                            formsStorageFound = true;
                    }
                    if (azResource.Type == "Microsoft.KeyVault/vaults")
                    {
                        if (azResource.Name == imskeyvaultname)
                            keyvaultFound = true;
                    }
                    if (azResource.Type == "Microsoft.Insights/components")
                    {
                        if (azResource.Name == imsAppInsightsName)
                            appinsightsfound = true;
                    }
                    if(azResource.Type== "Microsoft.Web/serverFarms")
                    {
                        // Compares with the literal name rather than AppServicePlan; both hold
                        // IMSAppServicePlan at this point.
                        if (azResource.Name == "IMSAppServicePlan")
                            appserviceplanFound = true;
                    }
                }
                // The plan comes first because every web app below references it by resource ID
                // through serverFarmId.
                if (!appserviceplanFound)
                {
                    AppServicePlan = await createappserviceplan(resourceClient, Location, tenantId);
                }
                // These two helpers are synchronous and take the group name as an argument, while
                // the other helpers read the static field.
                if (!appinsightsfound) CreateAppInsights(resourceClient, Location, tenantId, resourcegroupname, imsAppInsightsName);
                if (!keyvaultFound) CreateKeyVaults(resourceClient, Location, tenantId, resourcegroupname, imskeyvaultname);
                if (!binderFound) await CreateWebApps(resourceClient, Location, tenantId,  IMSAppBinder);
                if (!webjobsFound) await CreateWebApps(resourceClient, Location, tenantId,  IMSAppWebJobs);
                if (!printallFound) await CreateWebApps(resourceClient, Location, tenantId,  IMSAppPrintAll);
                if (!formsappFound)  await CreateWebApps(resourceClient, Location, tenantId, IMSFormsApp);

                // Both accounts are requested before CreateBlobForStorageAcc lists and creates
                // containers on the forms account.
                if (!formsStorageFound) await CreateStorageAccount(resourceClient, Location, tenantId, imsformsstorage);
                if (!appStorageFound)  await CreateStorageAccount(resourceClient, Location, tenantId, imsappstorage);

                CreateBlobForStorageAcc(resourceClient, imsformsstorage,storageManagementClient);

               
                // Uploads run only after the containers are ensured; Createtables checks for both
                // containers again before it acts.
                await uploadfiles.PushFiles(resourcegroupname, imsformsstorage ,storageManagementClient);
                await Createtables(resourcegroupname, imsformsstorage, storageManagementClient);
                Console.WriteLine("\n All Azure resources are created. Please check in the azure portal. \n Press any key to end the session");
                Console.ReadKey();
            }
            catch (Exception ex)
            {
                Errorlog.Write("Error in 'Createresources' method " + ex.Message);
            }
        }

        /// <summary>
        /// Calls DynamicFormsManagement.AzureStorageAsync only when the account has both a forms
        /// and a mappings container, and otherwise does nothing. Listing failures are not caught
        /// here and propagate to CreateResources.
        /// </summary>
        private static async Task Createtables(string resourcegroupname, string storageaccname, StorageManagementClient storageManagementClient)
        {
            var checkblobs = storageManagementClient.BlobContainers.List(resourcegroupname, storageaccname);
            bool checkforms = false;
            bool checkmappings = false;
            foreach(var blob in checkblobs)
            {
                var containername = blob.Name;
                if (containername == "forms")
                    checkforms = true;
                if (containername == "mappings")
                    checkmappings = true;
            }
            if (checkforms&&checkmappings)
            {
                CreateAzureResources.DynamicFormsManagement Tables = new CreateAzureResources.DynamicFormsManagement();
                await Tables.AzureStorageAsync(resourcegroupname, storageManagementClient,storageaccname);
            }
        }

        /// <summary>
        /// Uses the static resourcegroupname rather than a parameter, and returns that same name on
        /// success or null on failure. Task.FromResult yields the value at once, so the method
        /// completes synchronously.
        /// </summary>
        public static async Task<string> Createresourcegroup(ResourceManagementClient resourceClient, string location)
        {
            try
            {
                Errorlog.Write("Creating resource group named " + resourcegroupname);
                var groupParams = new ResourceGroup
                {
                    Location = location
                };
                resourceClient.ResourceGroups.CreateOrUpdate(resourcegroupname, groupParams);
                Console.WriteLine(resourcegroupname + " -Resourcegroup");
                return await Task.FromResult(resourcegroupname);
            }
            catch(Exception ex)
            {
                Errorlog.Write("Error in creating Resourcegroup: " + ex.Message);
                Console.WriteLine("Error in creating Resourcegroup: " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Returns the fixed plan name whether or not creation succeeded, so AppServicePlan keeps
        /// that name after a failure.
        /// </summary>
        public static async Task<string> createappserviceplan(ResourceManagementClient resourceClient, string location, string tenantId)
        {
            string appserviceplanname = "IMSAppServicePlan";
            try
            {
                // The dictionary is sent as the resource's properties object, with sku nested
                // inside it as its own dictionary.
                var appserviceplanparams = new GenericResource()
                {
                    Location = location,
                    Properties = new Dictionary<string, object>
                        {
                            { "tenantId", tenantId },
                            { "sku", new Dictionary<string, object>
                                {
                                    { "family", "F" },
                                    { "name", "F1" },
                                    { "capacity", "1" },
                                    { "size", "F1" }
                                }
                            },
                            { "accessPolicies", new string[] {}
                            }
                        }
                };
                // The empty parent path addresses a top-level resource,
                // Microsoft.Web/serverfarms/IMSAppServicePlan, in the static resource group.
                var appserviceplan = resourceClient.Resources.CreateOrUpdate(resourcegroupname, "Microsoft.Web", "", "serverfarms", appserviceplanname, "2015-06-01", appserviceplanparams);
                Console.WriteLine("\n {0} -AppServicePlan",appserviceplan.Name);
            }
            catch(Exception ex)
            {
                Errorlog.Write("Error while creating appserviceplan " + ex.Message);
                Console.WriteLine("Error while creating appserviceplan  " + ex.Message);
            }

            return await Task.FromResult(appserviceplanname);
        }

        /// <summary>
        /// Returns the input name even after a logged failure; CreateResources ignores the returned
        /// value.
        /// </summary>
        public static async Task<string> CreateWebApps(ResourceManagementClient resourceClient, string location,string tenantId, string appname)
        {
            try
            {
                // The plan ID comes from static fields: subscription S, group IMSAppResourceGroup
                // and plan IMSAppServicePlan give
                // /subscriptions/S/resourceGroups/IMSAppResourceGroup/providers/Microsoft.Web/serverfarms/IMSAppServicePlan.
                var webappparams = new GenericResource()
                {
                    Location = location,
                    Properties = new Dictionary<string, object>
                        {
                            {"tenantId", tenantId},
                            {"serverFarmId", string.Format("/subscriptions/{0}/resourceGroups/{1}/providers/Microsoft.Web/serverfarms/{2}", subscriptionId, resourcegroupname, AppServicePlan)}
                        }
                };
                var webapp = resourceClient.Resources.CreateOrUpdate(resourcegroupname, "Microsoft.Web", "", "sites", appname, "2016-08-01", webappparams);
                Console.WriteLine("\n {0} -AppService ", webapp.Name);
            }
            catch(Exception ex)
            {
                Errorlog.Write(string.Format("Error while creating Webapp {0} : {1}", appname, ex.Message));
                Console.WriteLine("Error while creating Webapps  " + ex.Message);
            }
            
            return await Task.FromResult(appname);
        }

        /// <summary>
        /// Requests an account of kind Storage with locally redundant Standard_LRS, given both as
        /// the resource SKU and as accountType. The name must already meet the storage naming
        /// rules, since it is passed unchanged.
        /// </summary>
        public static async Task<string> CreateStorageAccount(ResourceManagementClient resourceClient, string location, string tenantId, string storageaccname)
        {
            try
            {
            
                var storageaccountparams = new GenericResource
                {
                    Location = location,
                    Kind = "Storage",
                    Sku = new Sku() { Name = "Standard_LRS" },
                    Properties = new Dictionary<string, object>()
                        {
                            { "tenantId", tenantId },
                            { "accountType", "Standard_LRS"}
                        }
                };
                var storageacc = resourceClient.Resources.CreateOrUpdate(resourcegroupname, "Microsoft.Storage", "", "storageAccounts", storageaccname, "2019-04-01", storageaccountparams);
                Console.WriteLine("\n {0} -storage account", storageacc.Name);
            }
            catch(Exception ex)
            {
                Errorlog.Write(string.Format("Error while creating Storageaccounts {0} : {1}" , storageaccname , ex.Message));
                Console.WriteLine("Error while creating Storageaccounts  "+ex.Message);
            }
            
            return await Task.FromResult(storageaccname);
        }

        /// <summary>
        /// Lists the account's containers once and creates forms and mappings only if they are
        /// missing. There is no try/catch, so a failure here propagates to CreateResources and
        /// skips the upload and table steps.
        /// </summary>
        private static void CreateBlobForStorageAcc(ResourceManagementClient resourceClient, string storageaccname, StorageManagementClient storageManagementClient)
        {
            bool formsfound = false;
            bool mappingsfound = false;
            var blobs = storageManagementClient.BlobContainers.List(resourcegroupname, storageaccname);
            foreach (var blob in blobs)
            {
                var containername = blob.Name;
                if(containername=="forms") {
                    formsfound = true;
                    Console.WriteLine("'forms' Blob Already found");
                }
                if(containername=="mappings") {
                    mappingsfound = true;
                    Console.WriteLine("'mappings' Blob Already found");
                }

            }
            if (!formsfound)
            {
                storageManagementClient.BlobContainers.Create(resourcegroupname, storageaccname, "forms");
                Console.WriteLine("Created 'forms' blob");
            }
            if (!mappingsfound)
            {
                storageManagementClient.BlobContainers.Create(resourcegroupname, storageaccname, "mappings");
                Console.WriteLine("Created 'mappings' blob");
            }
        }
        
        /// <summary>
        /// Requests the vault with an empty accessPolicies list and with deployment, template
        /// deployment and disk encryption enabled; errors are logged and not rethrown.
        /// </summary>
        public static void CreateKeyVaults(ResourceManagementClient resourceClient, string location, string tenantId, string resourceGroupName, string imskeyvaultname)
        {
            try
            {
                var keyvaultsParams = new GenericResource()
                {
                    Location = location,
                    Properties = new Dictionary<string, object>
                    {
                        { "tenantId", tenantId },
                        { "sku", new Dictionary<string, object>
                            {
                                { "family", "A" },
                                { "name", "standard" }
                            }
                        },
                        { "accessPolicies", new string[]{}
                        },
                        { "enabledForDeployment", true},
                        { "enabledForTemplateDeployment", true },
                        { "enabledForDiskEncryption", true  }
                    }
                };
                var keyvault = resourceClient.Resources.CreateOrUpdate(resourceGroupName, "Microsoft.KeyVault", "", "vaults",imskeyvaultname, "2015-06-01", keyvaultsParams);
                Console.WriteLine("\n {0} - KeyVault", keyvault.Name);
            }
            catch(Exception ex)
            {
                Errorlog.Write("Error in creating Keyvault: " + ex.Message);
                Console.WriteLine("Error in creating Keyvault");
            }
        }

        /// <summary>
        /// Requests a web-kind Application Insights component; like CreateKeyVaults it is
        /// synchronous, and its errors are logged here rather than reaching CreateResources.
        /// </summary>
        public static void CreateAppInsights(ResourceManagementClient resourceClient, string location, string tenantId, string resourceGroupName, string imsAppInsightsName)
        {
            try { 
            var appinsightsparams = new GenericResource()
            {
                Location = location,
                Kind="web",
                Properties = new Dictionary<string, object>
                    {
                        { "tenantId", tenantId },
                        { "Request_Source", "rest" }, 
                        { "Application_Type", "web" }
                    }
            };
            var appinsights = resourceClient.Resources.CreateOrUpdate(resourceGroupName, "Microsoft.Insights", "", "components", imsAppInsightsName, "2015-05-01", appinsightsparams);
            Console.WriteLine("\n {0}- Application Insights", appinsights.Name);
            }
            catch(Exception ex)
            {
                Errorlog.Write("Error in creating AppInsight: " + ex.Message);
                Console.WriteLine("Error in creating AppInsight. Please check the errorlog file or try again later");
            }
        }
    }
}
