/*
 * A named tutorial step whose completion count is saved in PlayerPrefs under stateName. Each
 * instance registers by name in a static dictionary in Awake, and a later one replaces an earlier
 * one. That lets the static SetAsDone, Show and IsDone reach it by name. Start marks it done once
 * the saved count reaches nbTimes. If showOnEnable is set or the dependancy is met, Start shows or
 * hides the children through ChildrenVisibility. Done raises the count, hides the children and
 * reports to analytics, once per instance.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutoState : MonoBehaviour {

    public static Dictionary<string, TutoState> instances;

    [SerializeField]
    private string stateName;

    [SerializeField]
    bool showOnEnable = true;

    [SerializeField]
    private string dependancy = string.Empty;

    [SerializeField]
    private int nbTimes = 1;

    [HideInInspector]
    public bool done = false;

    [HideInInspector]
    public ChildrenVisibility childrenVisibility;

    
    void Awake()
    {
        if (instances == null)
        {
            instances = new Dictionary<string, TutoState>();
        }
        // Singleton like initialisation
        if (!instances.ContainsKey(stateName))
        {
            instances.Add(stateName, this);
        }
        else
        {
            instances[stateName] = this;
        }
    }
    void Start()
    {
        if (childrenVisibility == null)
        {
            childrenVisibility = GetComponent<ChildrenVisibility>();
        }
        // With nbTimes 3, the step keeps showing in new sessions until Done has run in three of
        // them, because done stops repeat counts within one session.
        if (PlayerPrefs.GetInt(stateName, 0) >= nbTimes)
        {
            done = true;
        }
        else
        {
            done = false;
        }
        // The dependancy counts only when its saved count is exactly 1, which is the value after
        // one Done.
        if (showOnEnable || (!string.IsNullOrEmpty(dependancy) && PlayerPrefs.GetInt(dependancy, 0) == 1))
        {
            if (done)
            {
                childrenVisibility.Hide();
            }
            else
            {
                childrenVisibility.Show();
            }
        }
    }

    public void Done()
    {
        if (!done)
        {
            PlayerPrefs.SetInt(stateName, PlayerPrefs.GetInt(stateName, 0) + 1);
            childrenVisibility.Hide();
            ValnevioAnalytics.TutoDone(Temp.me.id.ToString(), stateName);
            ValnevioAmplitude.TutoDone(Temp.me.id.ToString(), stateName);
            done = true;
        }
    }

    public static void SetAsDone(string tutoName)
    {
        if (instances != null && instances.ContainsKey(tutoName))
        {
            instances[tutoName].Done();
        }
    }

    public static void Show(string tutoName)
    {
        // Only steps that are not done are shown, so a completed step stays hidden.
        if (instances != null && instances.ContainsKey(tutoName) && !instances[tutoName].done)
        {
            instances[tutoName].childrenVisibility.Show();
        }
    }

    public static bool IsDone(string tutoName)
    {
        // Returns false for an unknown name, or before Awake has registered the step.
        if (instances != null && instances.ContainsKey(tutoName) && instances[tutoName].done)
        {
            return true;
        }
        return false;
    }

}
