/*
 * Holds one avatar's look as part names and colors, with empty marking that no look is loaded. It
 * is filled from another instance, from a database Customization record, or from a
 * semicolon-separated string. ToFriendlyString writes that same string format, and
 * WriteInPlayerPrefs stores it under a key. Colors are read with AvatarManagement.ParseColor and
 * written with CustomColors.ColorToString.
 */
using UnityEngine;

public class AvatarCustomization
{
	/// <summary>
	/// True until a successful load. LoadFromString sets it back to true when the string is too
	/// short.
	/// </summary>
	public bool empty = true;
	public AvatarManagement.Gender gender;

	//Strings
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

	//Colors
	public Color skinColor;
	public Color hairsColor;
	public Color eyeColor;
	public Color lipsColor;
	public Color topColor;
	public Color pantsColor;
	public Color shoesColor;
	public Color beardColor;
	public Color glassesColor;

	public AvatarCustomization()
	{
		empty = true;
	}

	/// <summary>
	/// Copies every field, including empty, so copying an empty instance makes this one empty too.
	/// </summary>
	public void Copy(AvatarCustomization original)
	{
		empty = original.empty;
		gender = original.gender;
		face = original.face;
		hairs = original.hairs;
		eye = original.eye;
		nose = original.nose;
		lips = original.lips;
		top = original.top;
		pants = original.pants;
		shoes = original.shoes;
		beard = original.beard;
		glasses = original.glasses;
		skinColor = original.skinColor;
		hairsColor = original.hairsColor;
		eyeColor = original.eyeColor;
		lipsColor = original.lipsColor;
		topColor = original.topColor;
		pantsColor = original.pantsColor;
		shoesColor = original.shoesColor;
		beardColor = original.beardColor;
		glassesColor = original.glassesColor;
	}

	public void Copy(AzureDatabase.Customization original)
	{
		empty = false;
		// Any value other than "F", including null, becomes male.
		if(original.gender == "F")
		{
			gender = AvatarManagement.Gender.FEMALE;
		}
		else
		{
			gender = AvatarManagement.Gender.MALE;
		}
		face = original.face;
		hairs = original.hairs;
		eye = original.eye;
		nose = original.nose;
		lips = original.lips;
		top = original.top;
		pants = original.pants;
		shoes = original.shoes;
		beard = original.beard;
		glasses = original.glasses;
		skinColor = AvatarManagement.ParseColor(original.skinColor);
		hairsColor = AvatarManagement.ParseColor(original.hairsColor);
		eyeColor = AvatarManagement.ParseColor(original.eyeColor);
		lipsColor = AvatarManagement.ParseColor(original.lipsColor);
		topColor = AvatarManagement.ParseColor(original.topColor);
		pantsColor = AvatarManagement.ParseColor(original.pantsColor);
		shoesColor = AvatarManagement.ParseColor(original.shoesColor);
		beardColor = AvatarManagement.ParseColor(original.beardColor);
		glassesColor = AvatarManagement.ParseColor(original.glassesColor);
	}

	public void LoadFromPlayerPrefs(string key)
	{
		// A missing key gives an empty string, which splits into one field, so the result is an
		// empty customization.
		string customizationString = PlayerPrefs.GetString(key);
		LoadFromString(customizationString);
	}

	public void LoadFromString(string customizationString)
	{
		// Field order: gender, skin color, then item and color pairs for hairs, beard, top, pants
		// and shoes (indices 0 to 11). After these come the optional glasses, eye, face, lips and
		// nose.
		string[] data = customizationString.Split(';');
		// Fewer than 12 fields leaves every other field as it was and only marks the customization
		// empty.
		if(data.Length >= 12)
		{
			// "M" and "H" both read as male; any other first field reads as female.
			if(data[0] == "M" || data[0] == "H")
			{
				gender = AvatarManagement.Gender.MALE;
			}
			else
			{
				gender = AvatarManagement.Gender.FEMALE;
			}
			skinColor = AvatarManagement.ParseColor(data[1]);
			hairs = data[2];
			hairsColor = AvatarManagement.ParseColor(data[3]);
			beard = data[4];
			beardColor = AvatarManagement.ParseColor(data[5]);
			top = data[6];
			topColor = AvatarManagement.ParseColor(data[7]);
			pants = data[8];
			pantsColor = AvatarManagement.ParseColor(data[9]);
			shoes = data[10];
			shoesColor = AvatarManagement.ParseColor(data[11]);
			// A shorter string gets gender-specific defaults for the missing tail, so a 12-field
			// string still yields a complete avatar. Each threshold covers an item together with
			// its color: a 15-field string keeps glasses but takes the default eye and eye color.
			if(data.Length >= 14)
			{
				glasses = data[12];
				glassesColor = AvatarManagement.ParseColor(data[13]);
			}
			else
			{
				switch(gender)
				{
				case AvatarManagement.Gender.MALE:
					glasses = "MGNothing";
					break;
				case AvatarManagement.Gender.FEMALE:
					glasses = "FGNothing";
					break;
				}
				glassesColor = Color.black;
			}
			if(data.Length >= 16)
			{
				eye = data[14];
				eyeColor = AvatarManagement.ParseColor(data[15]);
			}
			else
			{
				switch(gender)
				{
				case AvatarManagement.Gender.MALE:
					eye = "MEDefault";
					break;
				case AvatarManagement.Gender.FEMALE:
					eye = "FEDefault";
					break;
				}
				eyeColor = Color.black;
			}
			// Face has no color, so 17 fields are enough for it.
			if(data.Length >= 17)
			{
				face = data[16];
			}
			else
			{
				switch(gender)
				{
				case AvatarManagement.Gender.MALE:
					face = "MFDefault";
					break;
				case AvatarManagement.Gender.FEMALE:
					face = "FFDefault";
					break;
				}
			}
			if(data.Length >= 19)
			{
				lips = data[17];
				lipsColor = AvatarManagement.ParseColor(data[18]);
			}
			else
			{
				switch(gender)
				{
				case AvatarManagement.Gender.MALE:
					lips = "MLDefault";
					break;
				case AvatarManagement.Gender.FEMALE:
					lips = "FLDefault";
					break;
				}
				lipsColor = new Color(.8f, .65f, .65f, .3f);
			}
			if(data.Length >= 20)
			{
				nose = data[19];
			}
			else
			{
				switch(gender)
				{
				case AvatarManagement.Gender.MALE:
					nose = "MNDefault";
					break;
				case AvatarManagement.Gender.FEMALE:
					nose = "FNDefault";
					break;
				}
			}
			empty = false;
		}
		else
		{
			empty = true;
		}
	}

	public void WriteInPlayerPrefs(string key)
	{
		PlayerPrefs.SetString(key, ToFriendlyString());
	}

	public string ToFriendlyString()
	{
		string customizationString = string.Empty;
		// MALE gives 'M' and FEMALE gives 'F', which LoadFromString reads back as the same gender.
		customizationString = gender.ToString()[0] + ";";
		customizationString += CustomColors.ColorToString(skinColor) + ";";

		customizationString += hairs + ";";
		customizationString += CustomColors.ColorToString(hairsColor) + ";";

		customizationString += beard + ";";
		customizationString += CustomColors.ColorToString(beardColor) + ";";

		customizationString += top + ";";
		customizationString += CustomColors.ColorToString(topColor) + ";";

		customizationString += pants + ";";
		customizationString += CustomColors.ColorToString(pantsColor) + ";";

		customizationString += shoes + ";";
		customizationString += CustomColors.ColorToString(shoesColor) + ";";

		customizationString += glasses + ";";
		customizationString += CustomColors.ColorToString(glassesColor) + ";";

		customizationString += eye + ";";
		customizationString += CustomColors.ColorToString(eyeColor) + ";";

		// Face is written without a color field, matching the single index 16 that LoadFromString
		// reads.
		customizationString += face + ";";
		customizationString += lips + ";";
		customizationString += CustomColors.ColorToString(lipsColor) + ";";
		// Twenty fields each end in ';', so Split yields 21 entries with an empty last one, which
		// passes every length check in LoadFromString. Part names must not contain ';', or every
		// later field would shift.
		customizationString += nose + ";";

		return customizationString;
	}
}
