// Stand-in for AzureServicesForUnity (the Azure Mobile Apps table client): each call does its HTTP on the
// backend protocol through the host's HTTP path, synchronously, and calls back before returning.
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace AzureServicesForUnity.Shared
{
    public static class Globals
    {
        public static bool DebugFlag;
    }
}

namespace AzureServicesForUnity.Shared.QueryHelpers.Other
{
    public class EasyTableQueryHelper<T>
    {
    }
}

namespace AzureServicesForUnity.AppService
{
    [Serializable]
    public class AppServiceObjectBase
    {
    }

    public enum CallBackResult
    {
        Success,
        Failure
    }

    public class CallbackResponse<T>
    {
        public T Result;
        public CallBackResult Status;
        public Exception Exception;
    }

    public class EasyTables
    {
        public static EasyTables Instance;

        public string Url;

        // Public fields; records without a parameterless constructor are made empty, then filled.
        static readonly JsonSerializerOptions Json = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver
            {
                Modifiers =
                {
                    info =>
                    {
                        if (info.Kind == JsonTypeInfoKind.Object && info.Type.GetConstructor(Type.EmptyTypes) == null)
                        {
                            info.CreateObject = () => RuntimeHelpers.GetUninitializedObject(info.Type);
                        }
                    }
                }
            }
        };

        public EasyTables(string url)
        {
            Url = url;
            Instance = this;
        }

        public void Insert<T>(T item, Action<CallbackResponse<T>> onInsertCompleted) where T : AppServiceObjectBase
        {
            var response = Send<T>("POST", null, item);
            onInsertCompleted(Answer<T>(response, true));
        }

        public void UpdateObject<T>(T item, Action<CallbackResponse<T>> onUpdateCompleted) where T : AppServiceObjectBase
        {
            var response = Send<T>("PATCH", IdOf(item), item);
            onUpdateCompleted(Answer<T>(response, true));
        }

        public void DeleteByID<T>(string id, Action<CallbackResponse<object>> onDeleteCompleted) where T : AppServiceObjectBase
        {
            var response = Send<T>("DELETE", id, null);
            onDeleteCompleted(Answer<object>(response, false));
        }

        /// <summary>Result null and Success when there is no such row.</summary>
        public void SelectByID<T>(string id, Action<CallbackResponse<T>> onSelectByIDCompleted) where T : AppServiceObjectBase
        {
            var response = Send<T>("GET", id, null);
            if (response.Status == 404)
            {
                onSelectByIDCompleted(new CallbackResponse<T> { Status = CallBackResult.Success });
                return;
            }
            onSelectByIDCompleted(Answer<T>(response, true));
        }

        /// <summary>Reads the whole table and keeps the rows the predicate accepts.</summary>
        public void SelectFiltered<T>(Expression<Func<T, bool>> predicate, Action<CallbackResponse<T[]>> onSelectCompleted) where T : AppServiceObjectBase
        {
            var response = Send<T>("GET", null, null);
            var answer = Answer<T[]>(response, true);
            if (answer.Status == CallBackResult.Success)
            {
                try
                {
                    answer.Result = answer.Result.Where(predicate.Compile()).ToArray();
                }
                catch (Exception e)
                {
                    answer = new CallbackResponse<T[]> { Status = CallBackResult.Failure, Exception = e };
                }
            }
            onSelectCompleted(answer);
        }

        StandIn.Http.Response Send<T>(string method, string id, object item)
        {
            string url = Url.TrimEnd('/') + "/tables/" + typeof(T).Name;
            if (id != null)
            {
                url += "/" + Uri.EscapeDataString(id);
            }
            byte[] body = item == null ? null : Encoding.UTF8.GetBytes(JsonSerializer.Serialize(item, item.GetType(), Json));
            if (Shared.Globals.DebugFlag)
            {
                UnityEngine.Debug.Log("[EasyTables] " + method + " " + url);
            }
            return StandIn.Http.Send(method, url, body, body == null ? null : "application/json");
        }

        static string IdOf(object item)
        {
            var field = item.GetType().GetField("id");
            return field == null ? null : (string)field.GetValue(item);
        }

        /// <summary>Success with the body read as T when ok; otherwise Failure with the error.</summary>
        static CallbackResponse<T> Answer<T>(StandIn.Http.Response response, bool readBody)
        {
            if (response.Error != null)
            {
                return new CallbackResponse<T> { Status = CallBackResult.Failure, Exception = new Exception(response.Status + " " + response.Error) };
            }
            try
            {
                return new CallbackResponse<T> { Status = CallBackResult.Success, Result = readBody ? JsonSerializer.Deserialize<T>(response.Text, Json) : default(T) };
            }
            catch (Exception e)
            {
                return new CallbackResponse<T> { Status = CallBackResult.Failure, Exception = e };
            }
        }
    }
}
