// Replacement for the unserved Microsoft.Azure.Management.Storage package: the models CreateAzureResources reads.
using System.Collections.Generic;

namespace Microsoft.Azure.Management.Storage.Models
{
    /// <summary>
    /// The library's classes carry many more members.
    /// </summary>
    public class StorageAccountListKeysResult
    {
        public IList<StorageAccountKey> Keys { get; set; }
    }

    public class StorageAccountKey
    {
        public string Value { get; set; }
    }

    public class ListContainerItem
    {
        public string Name { get; set; }
    }
}
