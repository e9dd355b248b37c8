/*
 * Seeds three Azure tables (forms, formVersionHistory and formVersions) from JSON files in a
 * TableForms folder, using the storage account's first access key fetched through the management
 * client. AzureStorageAsync builds one table client and handles the tables in order. For each
 * table it creates the table if it is missing, reads all existing entities through segmented
 * queries, and inserts rows from the matching JSON file only when the table has no rows. LoadJson
 * turns each file into a RootObject whose value list of Value records supplies keys and
 * properties. An insert that throws is skipped, and the remaining rows still load.
 */
using Microsoft.Azure.Management.Storage;
using Microsoft.Azure.Management.Storage.Models;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Table;
using Microsoft.WindowsAzure.Storage.Table.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Net.Http;
using System.Reflection;

namespace CreateAzureResources
{
    public class DynamicFormsManagement
    {
         public async Task AzureStorageAsync(string resourcegroup, StorageManagementClient storageManagementClient, string storageaccname)
        {
            // READ STORAGEACCOUNT ACCESSKEY
            StorageAccountListKeysResult storageAccountKey = await storageManagementClient.StorageAccounts.ListKeysAsync(resourcegroup, storageaccname);
            // Only the first key in the returned list is used to build the connection string.
            string accountkey = storageAccountKey.Keys[0].Value;


            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The folder is found relative to the running assembly. For example,
            // C:\tools\CreateAzureResources\bin has every "\CreateAzureResources" removed, which
            // gives C:\tools\bin, and then C:\tools\bin\TableForms. Replace strips that text
            // wherever it appears in the path, not only at the end.
            string ToolPath=   Path.Combine(assemblyPath.Replace(Path.DirectorySeparatorChar + "CreateAzureResources", ""), "TableForms");

            // With an empty key, no table is created or seeded and the method simply returns.
            if (accountkey != "")
            {
        
                string path ="";
                // The format string is built by concatenation, so any {0} in
                // Program.StorageEndpoints is filled with the account name. The endpoint settings
                // follow AccountKey in the connection string.
                var storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName=" + storageaccname + ";AccountKey=" + accountkey + ";" + CreateAzureApplications.Program.StorageEndpoints, storageaccname);
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(storageConnectionString);
                CloudTableClient tableClient = storageAccount.CreateCloudTableClient();
                #region "FORMS"
                CloudTable FormsTable = tableClient.GetTableReference("forms");
                Console.WriteLine("Forms Table Records Creation Started :" + DateTime.Now);
                await FormsTable.CreateIfNotExistsAsync();
                path = Path.Combine(ToolPath, "formsDataTable.json");               
                RootObject json_forms = LoadJson(path);
                List<DynamicTableEntity> formsTableEntity = new List<DynamicTableEntity>();
                // A null token makes the first query start at the beginning of the table.
                TableContinuationToken token = null;
   
                // Segments are read until the service returns no continuation token. The collected
                // list is used only for its count, so one existing row anywhere in the table is
                // enough to skip seeding.
                do
                {
                    var result = await FormsTable.ExecuteQuerySegmentedAsync(new TableQuery(), token);
                    token = result.ContinuationToken;
                    formsTableEntity.AddRange(result.Results);

                } while (token != null);

                // Seeding only an empty table means a rerun does not duplicate rows. A partly
                // filled table is left as it is and is not completed.
                if (formsTableEntity.Count == 0)
                {
                    // If the file deserialized to null or had no "value" array, this loop throws a
                    // NullReferenceException. That only happens when the table was empty.
                    foreach (var form in json_forms.value)
                    {
                        // Only Name is copied besides the keys, and the other Value fields are
                        // ignored for this table.
                        DynamicTableEntity entity = new DynamicTableEntity() {  PartitionKey = form.PartitionKey, RowKey = form.RowKey};
                        Dictionary<string, EntityProperty> properties = new Dictionary<string, EntityProperty>();
                        properties.Add("Name", new EntityProperty(form.Name));
                        entity.Properties = properties;
                        // Insert fails when the PartitionKey and RowKey pair already exists. For
                        // example, if two JSON records share keys, the second throws and is
                        // skipped, so the first one stays.
                        TableOperation insertOperation = TableOperation.Insert(entity);
                        try
                        {
                            // Inserts are awaited one at a time, so rows are written in file
                            // order.
                            await FormsTable.ExecuteAsync(insertOperation);
                        }
                        catch (Exception ex)
                        {
                            ;
                        }
                    }                 
                    Console.WriteLine("Creation of FormsData Table is completed");
                }

                Console.WriteLine("Forms Table Records Creation Ended :" + DateTime.Now);

                #endregion

               #region "FORMSVERSIONHISTORY"

                // This runs after the forms section has finished. If this file is missing,
                // StreamReader throws, the method stops here, and the forms rows are already
                // written.
                path = Path.Combine(ToolPath, "formVersionHistoryDataTable.json");
                CloudTable FormVersionHistoryTable = tableClient.GetTableReference("formVersionHistory");
                Console.WriteLine("FormsVersionHistoryData Table Records Creation Started :" + DateTime.Now);
                await FormVersionHistoryTable.CreateIfNotExistsAsync();
                RootObject json_formVersionHistory = LoadJson(path);
                List<DynamicTableEntity> formsVersHistoryTableEntity = new List<DynamicTableEntity>();
                TableContinuationToken token1 = null;

                do
                {
                    var result = await FormVersionHistoryTable.ExecuteQuerySegmentedAsync(new TableQuery(), token1);
                    token1 = result.ContinuationToken;
                    formsVersHistoryTableEntity.AddRange(result.Results);

                } while (token1 != null);

                if (formsVersHistoryTableEntity.Count == 0)
                {
                    // The same empty-table check guards this loop. Its entities carry eight
                    // properties, including Operation, which the formVersions table does not
                    // receive.
                    foreach (Value formVersionHistory in json_formVersionHistory.value)
                    {
                        DynamicTableEntity entity = new DynamicTableEntity() {  PartitionKey = formVersionHistory.PartitionKey, RowKey = formVersionHistory.RowKey };
                        Dictionary<string, EntityProperty> properties = new Dictionary<string, EntityProperty>();
                        properties.Add("Operation", new EntityProperty(formVersionHistory.Operation));
                        properties.Add("FileName", new EntityProperty(formVersionHistory.FileName));
                        properties.Add("ParameterMappingReference", new EntityProperty(formVersionHistory.ParameterMappingReference));
                        // Fields absent from the JSON keep their defaults, so HasBarcode becomes
                        // false and the dates become DateTime.MinValue before they are stored.
                        properties.Add("HasBarcode", new EntityProperty(formVersionHistory.HasBarcode));
                        properties.Add("Timestamp", new EntityProperty(formVersionHistory.Timestamp));
                        properties.Add("ActivationDate", new EntityProperty(formVersionHistory.ActivationDate));
                        properties.Add("ExpirationDate", new EntityProperty(formVersionHistory.ExpirationDate));
                        properties.Add("EditionDate", new EntityProperty(formVersionHistory.EditionDate));
                        entity.Properties = properties;
                        TableOperation insertOperation = TableOperation.Insert(entity);
                        try
                        {
                            await FormVersionHistoryTable.ExecuteAsync(insertOperation);
                        }
                        catch (Exception ex)
                        {                            
                            ;
                        }
                    }
                    Console.WriteLine("FormVersionHistory Table Records Creation Ended");
                }
                


                #endregion

                #region "FORMSVERSIONS"

                path = Path.Combine(ToolPath, "formVersionsDataTable.json");
                CloudTable FormVersionsTable = tableClient.GetTableReference("formVersions");
                Console.WriteLine("FormVersions Table Records Creation Started :" + DateTime.Now);
                await FormVersionsTable.CreateIfNotExistsAsync();
                RootObject json_formVersions = LoadJson(path);
                List<DynamicTableEntity> formsVersionsTableEntity = new List<DynamicTableEntity>();
                TableContinuationToken token2 = null;

                do
                {
                    var result = await FormVersionsTable.ExecuteQuerySegmentedAsync(new TableQuery(), token2);
                    token2 = result.ContinuationToken;
                    formsVersionsTableEntity.AddRange(result.Results);

                } while (token2 != null);

                if (formsVersionsTableEntity.Count == 0)
                {
                    foreach (Value formVersions in json_formVersions.value)
                    {                        
                        // This table gets the same properties as the history table except
                        // Operation, built from the same Value shape.
                        DynamicTableEntity entity = new DynamicTableEntity() {  PartitionKey = formVersions.PartitionKey, RowKey = formVersions.RowKey,  };
                        Dictionary<string, EntityProperty> properties = new Dictionary<string, EntityProperty>();
                        properties.Add("FileName", new EntityProperty(formVersions.FileName));
                        properties.Add("ParameterMappingReference", new EntityProperty(formVersions.ParameterMappingReference));
                        properties.Add("HasBarcode", new EntityProperty(formVersions.HasBarcode));
                        properties.Add("Timestamp", new EntityProperty(formVersions.Timestamp));
                        properties.Add("ActivationDate", new EntityProperty(formVersions.ActivationDate));
                        properties.Add("ExpirationDate", new EntityProperty(formVersions.ExpirationDate));
                        properties.Add("EditionDate", new EntityProperty(formVersions.EditionDate));
                        entity.Properties = properties;
                        TableOperation insertOperation = TableOperation.Insert(entity);
                        try
                        {
                            await FormVersionsTable.ExecuteAsync(insertOperation);
                        }
                        catch (Exception ex)
                        {
                            
                            ;
                        }
                    }
                    Console.WriteLine("FormVersions Table Records Creation Ended");
                }
                #endregion
            }
        }
        /// <summary>
        /// The RootObject created first is replaced by the deserialized result. An empty file
        /// therefore gives null, not an empty object, and a missing file makes StreamReader throw.
        /// </summary>
        public RootObject LoadJson(string path)
        {
            RootObject rootObject = new RootObject();
            using (StreamReader r = new StreamReader(path))
            {
                string json = r.ReadToEnd();
                rootObject = JsonConvert.DeserializeObject<RootObject>(json);
            }
            return rootObject;
        }
    }
    /// <summary>
    /// One record type covers all three files. Each table section reads only its own subset of
    /// these properties.
    /// </summary>
    public class Value
    {
        public string PartitionKey { get; set; }
        public string RowKey { get; set; }
        /// <summary>
        /// DateTime properties that are missing from the JSON stay at DateTime.MinValue.
        /// </summary>
        public DateTime Timestamp { get; set; }
        public string Name { get; set; }
        public DateTime ActivationDate { get; set; }
        public DateTime EditionDate { get; set; }
        public DateTime ExpirationDate { get; set; }
        public string FileName { get; set; }
        public bool HasBarcode { get; set; }
        public string Operation { get; set; }
        public string ParameterMappingReference { get; set; }
    }

    /// <summary>
    /// This mirrors a JSON document whose top-level "value" array holds the records. Json.NET
    /// matches the property name case-insensitively by default.
    /// </summary>
    public class RootObject
    {
        public List<Value> value { get; set; }
    }
}
