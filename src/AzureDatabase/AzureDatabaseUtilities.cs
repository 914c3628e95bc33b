using System;
using System.Linq.Expressions;
using AzureServicesForUnity.AppService;

namespace AzureDatabase
{
    /// <summary>
    /// Generic access to the Azure Mobile App tables, one table per record class (named after T).
    /// Every call reports through its callback whether or not it succeeded.
    /// </summary>
    public class AzureDatabaseUtilities
    {
        /// <summary>
        /// Shared by every filtered select: false from the call until the answer, then the
        /// matching rows as a T[] (null on error).
        /// </summary>
        public static bool filteredSelectionDone = true;
        public static object filteredSelectionResult = null;

        public static void InsertEntryWithResult<T>(T entry, Action<bool> onDone) where T : AppServiceObjectBase
        {
            EasyTables.Instance.Insert<T>(entry, (response) => onDone(response.Status == CallBackResult.Success));
        }

        public static void UpdateEntryWithResult<T>(T entry, Action<bool> onDone) where T : AppServiceObjectBase
        {
            EasyTables.Instance.UpdateObject<T>(entry, (response) => onDone(response.Status == CallBackResult.Success));
        }

        public static void DeleteEntryWithResult<T>(string id, Action<bool> onDone) where T : AppServiceObjectBase
        {
            EasyTables.Instance.DeleteByID<T>(id, (response) => onDone(response.Status == CallBackResult.Success));
        }

        /// <summary>
        /// Gives null when the row is absent or the select failed.
        /// </summary>
        public static void SelectByIDWithResult<T>(string id, Action<T> onDone) where T : AppServiceObjectBase
        {
            EasyTables.Instance.SelectByID<T>(id, (response) => onDone(response.Status == CallBackResult.Success ? response.Result : null));
        }

        public static void SelectFiltered<T>(Expression<Func<T, bool>> predicate) where T : AppServiceObjectBase
        {
            filteredSelectionDone = false;
            filteredSelectionResult = null;
            EasyTables.Instance.SelectFiltered<T>(predicate, (response) =>
            {
                filteredSelectionResult = response.Status == CallBackResult.Success ? response.Result : null;
                filteredSelectionDone = true;
            });
        }
    }
}
