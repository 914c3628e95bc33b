// Stand-in for the Facebook SDK (Facebook.Unity): initialisation and app activation, printed.
using UnityEngine;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null)
        {
            // Unlike the SDK, which initialises asynchronously, this sets IsInitialized and runs
            // the callback at once, before Init returns.
            IsInitialized = true;
            Debug.Log("[Facebook] Init");
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            Debug.Log("[Facebook] ActivateApp");
        }
    }
}
