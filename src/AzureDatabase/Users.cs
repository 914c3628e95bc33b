/*
 * Serializable user row carrying profile, device and notification ids, with constructors that fill
 * different subsets of fields. Any field a constructor does not set stays null.
 */
using System;
using AzureServicesForUnity.AppService;

namespace AzureDatabase
{
	[Serializable]
	public class Users : AppServiceObjectBase
	{
		public string id;
		public string username;
		public string firstname;
		public string lastname;
		public string phonenumber;
		public string deviceid;
		public string appversion;
		public string pushid;
		public string onesignalid;

		public Users ()
		{
		}

		/// <summary>
		/// Device registration: the profile fields start as empty strings, while id and appversion
		/// stay null.
		/// </summary>
		public Users (string _deviceid, string _onesignalid, string _pushid)
		{
			username = string.Empty;
			firstname = string.Empty;
			lastname = string.Empty;
			phonenumber = string.Empty;
			deviceid = _deviceid;
			onesignalid = _onesignalid;
			pushid = _pushid;
		}

		public Users (string _username, string _firstname, string _lastname, string _phonenumber)
		{
			username = _username;
			firstname = _firstname;
			lastname = _lastname;
			phonenumber = _phonenumber;
		}

		public Users (string _id, string _username, string _firstname, string _lastname, string _phonenumber)
		{
			id = _id;
			username = _username;
			firstname = _firstname;
			lastname = _lastname;
			phonenumber = _phonenumber;
		}

		public Users (string _id, string _username, string _firstname, string _lastname, string _phonenumber, string _appversion)
		{
			id = _id;
			username = _username;
			firstname = _firstname;
			lastname = _lastname;
			phonenumber = _phonenumber;
			appversion = _appversion;
		}

		public Users (string _id, string _username, string _firstname, string _lastname, string _phonenumber, string _appversion, string _pushid)
		{
			id = _id;
			username = _username;
			firstname = _firstname;
			lastname = _lastname;
			phonenumber = _phonenumber;
			appversion = _appversion;
			pushid = _pushid;
		}

		/// <summary>
		/// Copies seven fields; deviceid and onesignalid are not copied and stay null in the new
		/// object.
		/// </summary>
		public Users (Users original)
		{
			id = original.id;
			username = original.username;
			firstname = original.firstname;
			lastname = original.lastname;
			phonenumber = original.phonenumber;
			appversion = original.appversion;
			pushid = original.pushid;
		}
	}
}
