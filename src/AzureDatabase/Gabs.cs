/*
 * Holds a user id and an update date as a serializable record, with the date kept as text by
 * either constructor.
 */
using AzureServicesForUnity.AppService;
using System;
using System.Linq.Expressions;

namespace AzureDatabase
{
    [Serializable]
    public class Gabs : AppServiceObjectBase
    {
        public string id;
        public string updateDate;

        public Gabs(string _userid, string _updateDate)
        {
            id = _userid;
            updateDate = _updateDate;
        }

        public Gabs(string _userid, DateTime _updateDate)
        {
            id = _userid;
            // DateTime.ToString() formats with the current culture.
            updateDate = _updateDate.ToString();
        }
    }
}
