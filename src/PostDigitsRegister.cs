/*
 * Runs the sign-up form as a coroutine. It requires all three fields, shows a loading animation,
 * and rejects the username if the Azure lookup or OVHDatabaseUtilities reports it taken. Otherwise
 * it copies the fields into Temp.me and creates the user. On success it saves the customization,
 * calls the ValnevioBranch, ValnevioAmplitude and push-tag updates, marks the session as logged in
 * and loads the Avatar scene. Every failure writes a message to errorText and removes the loading
 * object.
 */
using System.Collections;
using System.Collections.Generic;
using AzureDatabase;
using OVHDatabase;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class PostDigitsRegister : MonoBehaviour
{
    #region Unity Inspector
    [SerializeField]
    private InputField usernameIF;
    [SerializeField]
    private InputField firstnameIF;
    [SerializeField]
    private InputField lastnameIF;
    [SerializeField]
    private Text errorText;
    [SerializeField]
    private GameObject loadingPrefab;
    #endregion

    public void TryRegister()
    {
        StartCoroutine(Register());
    }

    private IEnumerator Register()
    {
        // An empty field stops here, before any network call or loading animation.
        if(usernameIF.text.Length == 0 || 
            firstnameIF.text.Length == 0 || 
            lastnameIF.text.Length == 0)
        {
            errorText.text = "Oops.. something's missing";
        }
        else
        {
            GameObject loading = Instantiate(loadingPrefab) as GameObject;
            loading.GetComponentInChildren<AnimPlayer>().PlayAnim();

            //Check if the username is already taken
            yield return UsersUtilities.GetUserFromUsername(usernameIF.text);
            if(UsersUtilities.userFromUsername.ContainsKey(usernameIF.text))
            {
                errorText.text = "Oops.. " + usernameIF.text + " is already taken";
                Destroy(loading);
            }
            else
            {
                // This second check runs only after the Azure lookup found no user with this name.
                yield return OVHDatabaseUtilities.CheckUsernameUniqueness(usernameIF.text);
                if(!OVHDatabaseUtilities.usernameUnique)
                {
                    errorText.text = "Oops.. " + usernameIF.text + " is already taken";
                    Destroy(loading);
                }
                else
                {
                    // Temp.me is changed before creation, so the new names stay on it even if
                    // creation fails.
                    var temp = Temp.me;
                    temp.username = usernameIF.text;
                    temp.firstname = firstnameIF.text;
                    temp.lastname = lastnameIF.text;

                    Users newUser = new Users(temp.username, temp.firstname, temp.lastname, temp.phoneNumber);
                    yield return UsersUtilities.CreateNewUser(newUser);
                    if(!UsersUtilities.newUserCreated)
                    {
                        errorText.text = "Oops.. an error occurred, please try again";
                        Destroy(loading);
                    }
                    else
                    {
                        // Temp.me gets its id only after creation succeeds, and every call below
                        // uses that id.
                        Temp.me.id = newUser.id;
                        yield return Temp.me.UpdateCustomization();

                        ValnevioBranch.SetIdentity(Temp.me.id);
                        ValnevioAmplitude.CreatedAccount(Temp.me.id, firstnameIF.text, lastnameIF.text);
                        PushNotifications.UpdateTags();
                        Temp.isLogin = true;
                        // A CustomizationUpdater must exist in the loaded scenes, or this line
                        // throws.
                        FindObjectOfType<CustomizationUpdater>().Init();
                        SceneManager.LoadSceneAsync("Avatar");
                    }
                }
            }
        }
        yield return null;
    }
}
