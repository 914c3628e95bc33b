/*
 * Tracks whether the device can fetch a fixed page, keeping static connected, wasConnected and
 * init flags for other code. ForceCheck, started from Start, makes one request without a timeout,
 * updates the flags, then after checkFrenquency seconds hands over to CheckPeriodically, which
 * polls on that interval with a timeout and retries. Loss and found events fire, and the indicator
 * animation plays forward or in reverse, only when the state flips, which wasConnected records
 * after each check.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class InternetConnection : MonoBehaviour
{
    [SerializeField]
    private GameObject noInternetIndicator;

    /// <summary>
    /// Set once ForceCheck has its first result, so readers can tell the flags reflect a real
    /// request.
    /// </summary>
    public static bool init = false;

    public static bool wasConnected = true;

    public static bool connected = true;

    private bool stop = false;

    public delegate void InternetConnectionLossAction();
    public static event InternetConnectionLossAction OnInternetConnectionLoss;

    public delegate void InternetConnectionFoundAction();
    public static event InternetConnectionFoundAction OnInternetConnectionFound;

    [SerializeField]
    private string htmlToCheck = "http://www.google.com";

    [SerializeField]
    private int checkFrenquency = 3;

    [SerializeField]
    private float timeOut = 4;

    /// <summary>
    /// Consecutive failed polls needed before going offline.
    /// </summary>
    [SerializeField]
    private int nbTries = 3;

    private int currentTry = 1;

    private Coroutine checkPeriodically;

    void Start()
    {
        StartCoroutine(ForceCheck());
    }

    private IEnumerator CheckPeriodically()
    {
        while (!stop)
        {
            WWW www = new WWW(htmlToCheck);

            float timer = 0;
            bool failed = false;

            while (!failed && !www.isDone)
            {
                // timer grows by deltaTime after each frame, so a request still running after
                // timeOut seconds (4 by default) is given up.
                if (timer > timeOut)
                {
                    failed = true;
                }

                yield return new WaitForEndOfFrame();
                timer += Time.deltaTime;
            }

            if (failed)
            {
                // Disposing aborts the timed-out request.
                www.Dispose();
            }

            if (failed || www.error != null)
            {
                // With nbTries 3, the first two failures only advance currentTry from 1 to 3; the
                // third in a row marks the connection lost, and any success resets the count to 1.
                if (currentTry < nbTries)
                {
                    ++currentTry;
                }
                else
                {
                    connected = false;

                    if (wasConnected)
                    {
                        if (OnInternetConnectionLoss != null)
                        {
                            OnInternetConnectionLoss();
                        }

                        if (noInternetIndicator != null)
                        {
                            noInternetIndicator.GetComponent<AnimPlayer>().PlayAnim();
                        }
                    }
                    currentTry = 1;
                }
            }
            else
            {
                connected = true;

                if (!wasConnected)
                {
                    if (OnInternetConnectionFound != null)
                    {
                        OnInternetConnectionFound();
                    }

                    if (noInternetIndicator != null)
                    {
                        noInternetIndicator.GetComponent<AnimPlayer>().PlayRAnim();
                    }
                }
                currentTry = 1;
            }

            if (!failed)
            {
                // A finished request is released too.
                www.Dispose();
            }

            wasConnected = connected;
            yield return new WaitForSeconds(checkFrenquency);
        }
        yield return null;
    }

    public IEnumerator ForceCheck()
    {
        // Stops a running poll loop so calling ForceCheck again doesn't leave two loops running.
        if (checkPeriodically != null)
        {
            StopCoroutine(checkPeriodically);
        }

        WWW www = new WWW(htmlToCheck);

        yield return www;

        // Unlike the poll loop, a single error here marks the connection lost, with no retry or
        // timeout.
        if (www.error != null)
        {
            connected = false;
            Debug.Log("Offline");
            if (wasConnected)
            {
                if (OnInternetConnectionLoss != null)
                {
                    OnInternetConnectionLoss();
                }

                if (noInternetIndicator != null)
                {
                    noInternetIndicator.GetComponent<AnimPlayer>().PlayAnim();
                }
            }

            currentTry = 1;
        }
        else
        {
            connected = true;
            Debug.Log("Online");
            if (!wasConnected)
            {
                if (OnInternetConnectionFound != null)
                {
                    OnInternetConnectionFound();
                }

                if (noInternetIndicator != null)
                {
                    noInternetIndicator.GetComponent<AnimPlayer>().PlayRAnim();
                }
            }
            currentTry = 1;
        }

        wasConnected = connected;
        init = true;

        yield return new WaitForSeconds(checkFrenquency);

        // The handle is kept so a later ForceCheck can stop this loop.
        checkPeriodically = StartCoroutine(CheckPeriodically());
        yield return null;
    }
}
