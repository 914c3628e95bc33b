/*
 * Represents one friendship as a serializable record with an id and a pair of user strings, built
 * on AppServiceObjectBase.
 */
using AzureServicesForUnity.AppService;
using System;

namespace AzureDatabase
{
    [Serializable]
    public class Friendship : AppServiceObjectBase
    {
        public string id;
        public string firstuser;
        public string seconduser;
        /// <summary>
        /// The constructor sets only the two users and leaves id null.
        /// </summary>
        public Friendship(string _firstuser, string _seconduser)
        {
            firstuser = _firstuser;
            seconduser = _seconduser;
        }
    }
}
