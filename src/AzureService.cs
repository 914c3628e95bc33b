using UnityEngine;
using AzureServicesForUnity.AppService;
using Unity3dAzure.StorageServices;

/// <summary>
/// Sits in the first scene: sets up the table client and the blob service, and hosts the
/// database coroutines that outlive their caller.
/// </summary>
public class AzureService : MonoBehaviour
{
    public static AzureService instance;

    [SerializeField]
    private bool _simulateAndroid = false;

    /// <summary>
    /// In the editor, use the Android workaround (delete then insert) for updates.
    /// </summary>
    public static bool simulateAndroid;

    public static BlobService blobService;

    void Awake()
    {
        instance = this;
        simulateAndroid = _simulateAndroid;

        new EasyTables("http://backend.example");
        blobService = new BlobService("https://storage.example");
    }
}
