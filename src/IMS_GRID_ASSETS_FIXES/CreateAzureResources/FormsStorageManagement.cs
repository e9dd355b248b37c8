/*
 * Uploads the files in the Forms and Mappings folders to the forms and mappings blob containers of
 * a storage account, and appends errors to a text log. PushFiles lists the account's keys through
 * the management client and builds a connection string from the first key. It lists each folder
 * with GetAllFiles and passes each file in turn to UploadDocumentsToBlob. Each method catches its
 * own errors and writes them through the shared static Log, so one failed file does not stop the
 * files after it.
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
using WindowsAzureStorage = Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage;

namespace CreateAzureApplications
{
    public class FormsStorageManagement
    {
        public async Task PushFiles(string resourcegroup, string storageaccname,StorageManagementClient storageManagementClient)
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                // Removes every occurrence of a separator followed by CreateAzureResources, so a
                // path such as C:\tools\CreateAzureResources\bin becomes C:\tools\bin, and Forms
                // and Mappings are looked up under that path.
                assemblyPath = assemblyPath.Replace(Path.DirectorySeparatorChar + "CreateAzureResources", "");
                var storageAccountKey = await storageManagementClient.StorageAccounts.ListKeysAsync(resourcegroup, storageaccname);
                // Only the first key is used; an empty key list throws here and lands in the catch
                // below, so nothing is uploaded.
                var accountkey = storageAccountKey.Keys[0].Value;
                // The concatenated text is the format string, so a {0} inside StorageEndpoints is
                // replaced by the account name, a null StorageEndpoints adds nothing, and any
                // other brace in it makes Format throw.
                string storageConnectionString = string.Format("DefaultEndpointsProtocol=https;AccountName=" + storageaccname + ";AccountKey=" + accountkey + ";" + Program.StorageEndpoints, storageaccname);
                string formsPath = Path.Combine(assemblyPath, "Forms");
                string mappingsPath = Path.Combine(assemblyPath, "Mappings");
                List<string> Forms = new List<string>();
                List<string> Mappings=new List<string>();
                // A folder that cannot be read yields an empty list, so its loop uploads nothing.
                Forms = GetAllFiles(formsPath);
                Mappings=GetAllFiles(mappingsPath);
                foreach (string Form in Forms)
                {
                    string fileName = Path.GetFileName(Form);
                    await UploadDocumentsToBlob(Form, fileName, "forms", storageConnectionString);
                }
                Console.WriteLine("Forms Upload Finished");
                foreach(string Mapping in Mappings)
                {
                    string fileName = Path.GetFileName(Mapping);
                    await UploadDocumentsToBlob(Mapping, fileName, "mappings", storageConnectionString);
                }
                Console.WriteLine("Mappings Upload Finished");
            }
            catch (Exception ex)
            {
                filesLog.Write("Error in uploding files to blob: " + ex.Message);
            }
        }

        /// <summary>
        /// Lists only the files directly in the folder, not those in subfolders, and returns an
        /// empty list instead of throwing when the folder cannot be read.
        /// </summary>
        public static List<string> GetAllFiles(string path)
        {
            List<string> FilesinFolder = new List<string>();
            try
            {
                foreach (string file in Directory.GetFiles(path))
                {
                    FilesinFolder.Add(file);
                }
            }
            catch (Exception ex)
            {
                filesLog.Write(string.Format("Error in getting the files from the given path  {0} : {1}", path, ex.Message));
            }
            return FilesinFolder;
        }


        /// <summary>
        /// Each call parses the connection string again and ensures the container exists, creating
        /// it with anonymous read access to blobs. It then streams the local file into a block blob
        /// named fileName; any failure is logged with that name and not rethrown.
        /// </summary>
        public static async Task UploadDocumentsToBlob(string filePath, string fileName, string containername, string storageConnectionString)
        {
            try
            {
                CloudStorageAccount storageAccount = CloudStorageAccount.Parse(storageConnectionString);
                CloudBlobClient blobClient = storageAccount.CreateCloudBlobClient();
                CloudBlobContainer container = blobClient.GetContainerReference(containername);
                await container.CreateIfNotExistsAsync(BlobContainerPublicAccessType.Blob, null, null);
                CloudBlockBlob blockBlob = container.GetBlockBlobReference(fileName);
                using (var fileStream = System.IO.File.OpenRead(filePath))
                {
                    await blockBlob.UploadFromStreamAsync(fileStream);
                }
            }
            catch (Exception ex)
            {
                filesLog.Write(string.Format("Error in this file upload: {0} : {1}", fileName, ex.Message));
            }
        }
        private static Log filesLog = new Log("Fileslog");
    }

    /// <summary>
    /// Appends text lines to one file named in the constructor; a bare name such as errorlog
    /// resolves against the current working directory.
    /// </summary>
    class Log
    {
        private string LogFile;
        public Log(string logFile)
        {
            string logpath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // logpath is used only in the fallback below, which creates that directory and retries
            // when creating the file fails with DirectoryNotFoundException.
            logpath = logpath.Replace("\\Debug", "");
            LogFile = logFile;
            if (!File.Exists(LogFile))
            {
                try
                {
                    StreamWriter sw = File.CreateText(LogFile);
                    sw.Close();
                }
                catch (DirectoryNotFoundException)
                {
                    Directory.CreateDirectory(logpath);
                    StreamWriter sw = File.CreateText(LogFile);
                    sw.Close();
                }
            }
        }

        public void Write(string text)
        {
            StreamWriter log = File.AppendText(LogFile);
            log.WriteLine(text);
            log.Close();
        }
    }

}
