/// <summary>
/// Temp class used to store data
/// </summary>
public static class Temp
{
    /// <summary>
    /// The logged in user information
    /// </summary>
	public static UserData me = new UserData();

    /// <summary>
    /// Does the value of me changed since last writing of the player pref ?
    /// </summary>
    public static bool dirty = false;

    /// <summary>
    /// Check whether a user is logged in
    /// </summary>
    public static bool isLogin = false;
}
