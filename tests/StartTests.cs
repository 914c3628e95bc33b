/*
 * A new device registers as user 100000, gets Users and Customization rows and lands on Avatar.
 * After a restart with the same backend and device data, the stored UserID alone leads to AR with
 * that id.
 */
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
	static bool Reached(string scene)
	{
		return Engine.RunUntil(() => SceneManager.GetActiveScene().name == scene);
	}

	[Fact]
	public void NewDeviceRegistersAndLoadsAvatarThenLogsInToARWithTheSameId()
	{
		World.Fresh();
		Program.BuildFirstScene();
		Assert.True(Reached("Avatar"));
		string id = PlayerPrefs.GetString("UserID");
		Assert.Equal("100000", id);
		Assert.Equal(200, Http.Send("GET", "http://backend.example/tables/Users/" + id).Status);
		Assert.Contains("MTTshirt", Http.Send("GET", "http://backend.example/tables/Customization/" + id).Text);

		World.Restart();
		Program.BuildFirstScene();
		Assert.True(Reached("AR"));
		Assert.Equal(id, Temp.me.id);
	}
}
