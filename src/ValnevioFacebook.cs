using Facebook.Unity;

/// <summary>
/// Starts the Facebook SDK and reports the app launch to it.
/// </summary>
public static class ValnevioFacebook
{
    public static void Initialisation()
    {
        FB.Init(() => FB.ActivateApp());
    }
}
