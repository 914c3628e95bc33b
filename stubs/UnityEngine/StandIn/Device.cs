// Stand-in host API: what the phone does that we can't, logged where a person running it sees it.
using System;
using System.Collections.Generic;

namespace StandIn
{
	public static class Device
	{
		public static List<string> Log = new List<string>();

		public static void Record(string what)
		{
			Log.Add(what);
			Console.WriteLine("[device] " + what);
		}
	}
}
