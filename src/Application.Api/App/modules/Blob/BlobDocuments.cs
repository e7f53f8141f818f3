/*
 * Uploads one posted file to the "documents" blob container, creating it with public blob read
 * access if it is absent, under a GUID-prefixed name so two uploads with the same file name get
 * different blobs, and returns the blob's absolute URI.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System;
using System.Configuration;
using System.IO;
using System.Web;

namespace Application.Api.App.modules.Blob
{
    public static class BlobDocuments
    {
        public static string GetDocumentorfileUri(HttpPostedFile file)
        {
            CloudStorageAccount account = CloudStorageAccount.Parse(ConfigurationManager.AppSettings["StorageConnectionString"]);
            CloudBlobContainer container = account.CreateCloudBlobClient().GetContainerReference("documents");
            container.CreateIfNotExists(BlobContainerPublicAccessType.Blob);

            CloudBlockBlob blob = container.GetBlockBlobReference(Guid.NewGuid().ToString("N") + "-" + Path.GetFileName(file.FileName));
            blob.Properties.ContentType = file.ContentType;
            // Rewinding before the upload sends the whole stream even if it was read earlier, and
            // rewinding after leaves it readable again for the caller.
            file.InputStream.Position = 0;
            blob.UploadFromStream(file.InputStream);
            file.InputStream.Position = 0;
            return blob.Uri.AbsoluteUri;
        }
    }
}
