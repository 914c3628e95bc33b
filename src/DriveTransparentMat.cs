/*
 * While enabled, replaces the beard or hair materials on the body mesh with a material that
 * matches the avatar's user type, and takes it off again when disabled. On the first enable it
 * finds its parent managers and fetches the stranger and other variants from CustomColors, keyed
 * by mat's name. It also runs in edit mode.
 */
using UnityEngine;
using System.Linq;

[ExecuteInEditMode]
public class DriveTransparentMat : MonoBehaviour
{
    AvatarManagement avatarManagement;
    CustomizationManager customizationManager;

    [SerializeField] SkinnedMeshRenderer bodySMR;
    [SerializeField] Material mat;
    Material strangerMat;
    Material otherMat;

    public enum TransparentType { BEARD, HAIRS }

    [SerializeField] TransparentType type;

    bool wasActive;

    void OnEnable()
    {
        // The lookup runs once; customizationManager is only used here to tell whether it has been
        // done.
        if(customizationManager == null)
        {
            customizationManager = GetComponentInParent<CustomizationManager>();
            avatarManagement = GetComponentInParent<AvatarManagement>();
            strangerMat = CustomColors.strangerMaterials[mat.name];
            otherMat = CustomColors.otherMaterials[mat.name];
        }

		var mats = bodySMR.sharedMaterials.ToList();
		var toRemove = new System.Collections.Generic.List<Material>();
        foreach (Material material in mats)
        {
			// Matching uses lowercase substrings: "Beard_01" is removed for BEARD, and any name
			// containing "mh" is removed for HAIRS.
			if(type == TransparentType.BEARD && material.name.ToLower().Contains("beard"))
			{
				toRemove.Add(material);
			}
            else if(type == TransparentType.HAIRS && material.name.ToLower().Contains("mh"))
            {
                toRemove.Add(material);
            }
        }

        // Removal happens in a second pass because a list cannot change while it is being
        // enumerated.
        foreach (Material material in toRemove)
        {
            mats.Remove(material);
        }
		
		// Exactly one material is appended, chosen by the current user type; a type outside these
		// three adds nothing.
		switch (avatarManagement.currentType)
        {
            case CustomColors.UserType.ME:
			mats.Add(mat);
            break;
            case CustomColors.UserType.STRANGER:
			mats.Add(strangerMat);
            break;
            case CustomColors.UserType.OTHER:
			mats.Add(otherMat);
            break;
        }
        bodySMR.sharedMaterials = mats.ToArray();
    }

	void OnDisable()
	{
		// Only the material added for the current type is removed; the materials taken off in
		// OnEnable are not put back here.
		var mats = bodySMR.sharedMaterials.ToList();
		switch (avatarManagement.currentType)
		{
		case CustomColors.UserType.ME:
			if(mats.Contains(mat))
				mats.Remove(mat);
			break;
		case CustomColors.UserType.STRANGER:
			if(mats.Contains(strangerMat))
			mats.Remove(strangerMat);
			break;
		case CustomColors.UserType.OTHER:
			if(mats.Contains(otherMat))
				mats.Remove(otherMat);
			break;
		}
		bodySMR.sharedMaterials = mats.ToArray();
	}
}
