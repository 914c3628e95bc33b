using System;
using AzureServicesForUnity.AppService;

namespace AzureDatabase
{
	/// <summary>
	/// Serializable record of a user's avatar, keyed by user id. gender is "M" or "F", updateDate is
	/// "yyyy-MM-dd HH:mm:ss", and colours are written by CustomColors.ColorToString.
	/// </summary>
	[Serializable]
	public class Customization : AppServiceObjectBase
	{
		public string id;
		public string updateDate;
		public string gender;

		public string face;
		public string hairs;
		public string eye;
		public string nose;
		public string lips;
		public string top;
		public string pants;
		public string shoes;
		public string beard;
		public string glasses;

		public string skinColor;
		public string hairsColor;
		public string eyeColor;
		public string lipsColor;
		public string topColor;
		public string pantsColor;
		public string shoesColor;
		public string beardColor;
		public string glassesColor;

		public Customization (string _id)
		{
			id = _id;
		}
	}
}
