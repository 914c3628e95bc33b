using AzureServicesForUnity.AppService;
using System;

namespace AzureDatabase
{
    /// <summary>
    /// A pending request: firstuser sent it to seconduser.
    /// </summary>
    [Serializable]
    public class FriendRequest : AppServiceObjectBase
    {
        public string id;
        public string firstuser;
        public string seconduser;

        public FriendRequest(string _firstuser, string _seconduser)
        {
            firstuser = _firstuser;
            seconduser = _seconduser;
        }
    }
}
