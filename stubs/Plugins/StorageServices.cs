// Stand-in for Unity3dAzure.StorageServices (Azure blob storage): a blob is PUT to accountUrl/container/name
// through the host's HTTP path.
using System;
using System.Collections;

namespace Unity3dAzure.StorageServices
{
    public class RestResponse
    {
        public bool IsError;
        public long StatusCode;
        public string ErrorMessage;
        public string Content;
    }

    public class BlobService
    {
        string accountUrl;

        public BlobService(string accountUrl)
        {
            this.accountUrl = accountUrl.TrimEnd('/');
        }

        public IEnumerator PutImageBlob(Action<RestResponse> callback, byte[] bytes, string container, string name, string contentType)
        {
            var response = StandIn.Http.Send("PUT", accountUrl + "/" + container + "/" + Uri.EscapeDataString(name), bytes, contentType);
            callback(new RestResponse
            {
                IsError = response.Error != null,
                StatusCode = response.Status,
                ErrorMessage = response.Error,
                Content = response.Text
            });
            yield break;
        }
    }
}
