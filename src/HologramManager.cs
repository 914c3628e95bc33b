/*
 * Shows one cached model instance at a time in AR, swapping models with a shrink-then-grow
 * animation. SetHologram builds a rig on first use: GrandParent, scaled uniformly, holds Parent,
 * whose Follow tracks the markerless driver or the ghost, and Parent holds Son, which carries
 * touch control, the model and a hidden bubble. The model is fetched from the cache or
 * instantiated, given the user through its AvatarManagement components and handed to
 * TransitionAnimation. A model whose prefab isn't ready is shown as "Default" while a coroutine
 * waits to retry.
 */
using Kudan.AR;

using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class HologramManager : MonoBehaviour
{
    [SerializeField]
    private GameObject bubblePrefab;

    public static GameObject bubble;

    [SerializeField]
    private GameObject dirLight;

    /// <summary>
    /// Instances keyed by model name, and clones keyed by that name plus "(bis)"; each is made
    /// once, reused and never removed, so returning to a model shows the same object.
    /// </summary>
    private Dictionary<string, GameObject> holograms;

    private KudanObjects kudanObjects;

    public static HologramManager instance;

    /// <summary>
    /// Applied once to the grand parent when the rig is built; the default 2 doubles the local size
    /// of everything beneath it.
    /// </summary>
    [SerializeField]
    private float scale = 2f;

    [HideInInspector]
    public static GameObject hologram;

    private GameObject hologramSon;

    private GameObject hologramParent;

    private GameObject hologramGrandParent;

    private GameObject lastHolo;

    /// <summary>
    /// Name of the model last placed, which is "Default" while the requested one is loading; that
    /// mismatch lets the delayed retry pass the change check in SetHologram.
    /// </summary>
    private string lastModel;

    private UserData lastUser;

    public static string currentHologramName = string.Empty;

    /// <summary>
    /// Shared by both steps of TransitionAnimation: first the outgoing model's systems, then the
    /// incoming model's, which are switched back on at the end.
    /// </summary>
    private ParticleSystem[] particles;

    private bool transitionInProgress = false;

    /// <summary>
    /// Frames per step; a swap has two steps, so it lasts 6 frames at the default 3.
    /// </summary>
    private int animationLength = 3;

    //------------------------------------------
    /// FOLLOW
    public static bool followGhost;

    //------------------------------------------
    // Unity methods

    void Awake()
    {
        holograms = new Dictionary<string, GameObject>();

        kudanObjects = FindObjectOfType<KudanObjects>();

        instance = this;
    }

    void Update()
    {
        // Keeps the directional light in the opposite state to the ghost's visibility, calling
        // SetActive only when the two disagree.
        if (GhostManager.ghostIsVisible && dirLight.activeSelf)
        {
            dirLight.SetActive(false);
        }
        else if (!GhostManager.ghostIsVisible && !dirLight.activeSelf)
        {
            dirLight.SetActive(true);
        }
    }

    //------------------------------------------
    ///SET

    public void SetHologram(string modelName)
    {
        // Names not registered in ModelsManager are ignored; Temp.me is passed as the user.
        if (ModelsManager.models.ContainsKey(modelName))
        {
            SetHologram(modelName, Temp.me);
        }
    }

    //------------------------------------------
    // Implementation

    /// CALLED BY THE ENCHANTMENT SCREEN
    private void SetHologram(string model, UserData user)
    {
        // Recorded before the change check, so it holds the request even when the call does
        // nothing else.
        currentHologramName = model;
        if (model != lastModel || user != lastUser)
        {
            // Stopping first keeps the old coroutine from scaling objects the new transition also
            // drives. StopAllCoroutines also cancels any pending SetHologramDelayed or
            // LightLookAtCamera, so an earlier model whose prefab arrives late doesn't come back.
            if (transitionInProgress)
            {
                StopTransition();
            }
            else
            {
                StopAllCoroutines();
            }

            // A null user leaves lastUser as it was, though it is still passed to
            // ApplyCustomization.
            if (user != null)
            {
                lastUser = user;
            }

            // When model is empty this is also the incoming model, so the transition only resets
            // animators, positions and particles.
            lastHolo = hologram;

            CreateOrActiveParent();

            if (!string.IsNullOrEmpty(model)) {
                lastHolo = hologram;
                // May return the "Default" instance and queue a retry when the model or its prefab
                // isn't ready.
                hologram = GetHologram(model);
                if (hologram != null)
                {
                    lastModel = hologram.name;
                    hologram.transform.SetParent(hologramSon.transform);

                    // Reset to Son's origin at unit scale, so the rig alone decides placement,
                    // orientation and size.
                    hologram.transform.localPosition = Vector3.zero;
                    hologram.transform.localEulerAngles = Vector3.zero;
                    hologram.transform.localScale = Vector3.one;

                    ApplyCustomization(hologram, user);
                }
            }
            else if (hologram != null){
                model = hologram.name;
                user = hologram.GetComponentInChildren<AvatarManagement>(true).currentUser;
            }
            
            StartCoroutine(TransitionAnimation(lastHolo, hologram));
        }
    }

    private void CreateOrActiveParent()
    {
        //the hologram parent does not exist yet
        if (hologramGrandParent == null)
        {
            hologramParent = new GameObject("HologramParent");
            hologramParent.transform.localEulerAngles = Vector3.zero;
            // Follow starts on the markerless driver with this manager's position as its inactive
            // position; Init runs after both are set.
            hologramParent.AddComponent<Follow>();
            hologramParent.GetComponent<Follow>().inactivePosition = transform.position;
            hologramParent.GetComponent<Follow>().toFollow = kudanObjects.markerlessDriver;
            hologramParent.GetComponent<Follow>().Init();

            hologramSon = new GameObject("HologramSon");
            hologramSon.transform.SetParent(hologramParent.transform);
            hologramSon.transform.localScale = Vector3.one;
            hologramSon.transform.localPosition = Vector3.zero;
            hologramSon.transform.localEulerAngles = Vector3.zero;
            hologramSon.AddComponent<HologramTouchControl>();

            // Relies on the Follow setup above having given HologramParent a parent, which is
            // renamed and used as the grand parent; scaling it scales everything beneath.
            hologramGrandParent = hologramParent.transform.parent.gameObject;
            hologramGrandParent.name = "HologramGrandParent";
            hologramGrandParent.transform.localScale = Vector3.one * scale;
            hologramGrandParent.transform.localEulerAngles = Vector3.zero;

            bubble = Instantiate(bubblePrefab);
            bubble.name = "Bubble";
            bubble.transform.SetParent(hologramSon.transform);
            bubble.transform.localPosition = Vector3.zero;
            bubble.transform.localEulerAngles = Vector3.zero;
            bubble.transform.localScale = Vector3.one;
            bubble.SetActive(false);
        }
        //the hologram parent AND GRAND PARENT DOES exist
        else
        {
            hologramGrandParent.SetActive(true);
            hologramParent.SetActive(true);
            hologramSon.SetActive(true);
        }
    }

    public IEnumerator LookCameraAfterFrame()
    {
        // The call runs on the coroutine's first step, before the one-frame yield.
        hologramGrandParent.GetComponentInChildren<Follow>().StartLookAtCamera();
        yield return null;
    }

    public void MoveHologram(Vector3 point)
    {
        hologramGrandParent.GetComponentInChildren<Follow>().transform.position = point;
    }

    public void StartLookAtCamera()
    {
        hologramGrandParent.GetComponentInChildren<Follow>().StartLookAtCamera();
        // Parenting the light to Son makes it turn with touch rotation; LightLookAtCamera then
        // aligns it with HologramParent.
        dirLight.transform.SetParent(hologramSon.transform);
        StartCoroutine(LightLookAtCamera());
    }

    private IEnumerator LightLookAtCamera()
    {
        Debug.Log("LightLookAtCamera");
        // Copies HologramParent's position and rotation to the light at the end of five frames in
        // a row, then stops.
        for (int i = 0; i < 5; ++i)
        {
            dirLight.transform.position = hologramParent.transform.position;
            dirLight.transform.rotation = hologramParent.transform.rotation;
            yield return new WaitForEndOfFrame();
        }



    }

    private GameObject GetHologram(string modelName)
    {
        // Falls back to "Default", which must be registered with a prefab or the lookups below
        // throw; the queued retry shows the real model once it is ready.
        if (!ModelsManager.models.ContainsKey(modelName))
        {
            StartCoroutine(SetHologramDelayed(modelName));
            modelName = "Default";
        }

        if (!holograms.ContainsKey(modelName))
        {
            if (ModelsManager.models[modelName].prefab != null)
            {
                // The instance is named after its key, which lastModel relies on.
                GameObject go = Instantiate<GameObject>(ModelsManager.models[modelName].prefab);
                go.name = modelName;
                holograms.Add(modelName, go);
            }
            else
            {
                // Registered but its prefab isn't loaded yet: same retry and fallback.
                StartCoroutine(SetHologramDelayed(modelName));
                modelName = "Default";
            }
        }

        return holograms[modelName];
    }

    /// <summary>
    /// Polls every frame with no timeout until the model is registered with a prefab.
    /// StopAllCoroutines in SetHologram cancels it when another model is chosen.
    /// </summary>
    private IEnumerator SetHologramDelayed(string modelName)
    {
        while (!ModelsManager.models.ContainsKey(modelName) || ModelsManager.models[modelName].prefab == null)
        {
            yield return new WaitForEndOfFrame();
        }
        // Goes through the public SetHologram, so Temp.me becomes the user whatever user the first
        // call had.
        SetHologram(modelName);
    }

    /// <summary>
    /// Clones the cached instance of modelName once and caches the clone under the name plus
    /// "(bis)"; modelName must already be in holograms.
    /// </summary>
    private GameObject GetHologramBis(string modelName)
    {
        GameObject res;
        if (holograms.ContainsKey(modelName + "(bis)"))
        {
            res = holograms[modelName + "(bis)"];
        }
        else
        {
            res = Instantiate<GameObject>(holograms[modelName]);
            res.name = modelName + "(bis)";
            holograms.Add(modelName + "(bis)", res);
        }


        return res;
    }

    void ApplyCustomization(GameObject go, UserData user)
    {
        AvatarManagement[] avatarManagements = go.GetComponentsInChildren<AvatarManagement>(true) as AvatarManagement[];

        foreach (AvatarManagement avatarManagement in avatarManagements)
        {
            avatarManagement.SetUser(user);
        }
    }


    /// <summary>
    /// Each step lasts animationLength frames: the outgoing model shrinks and is hidden, then the
    /// incoming one is shown and grows. At the default 3, Lerp gives about 0.667, 0.333 and 0.0001,
    /// then 0.333, 0.667 and 1. When both arguments are the same object, nothing is scaled or
    /// hidden, but the frames still pass and ResetAvatarPositions still runs.
    /// </summary>
    public IEnumerator TransitionAnimation(GameObject lastHolo, GameObject newHolo)
    {
        transitionInProgress = true;
        //----------------------------------
        // STEP 1
        // Scale down last hologram (closing animation)

        // Disable all particles before the animation ends to ensure a smooth animation
        if (lastHolo != null && lastHolo != newHolo)
        {
            particles = lastHolo.GetComponentsInChildren<ParticleSystem>(true) as ParticleSystem[];
        }
        else
        {
            particles = null;
        }

        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].gameObject.SetActive(false);
            }
        }

        if (newHolo != null && newHolo != lastHolo)
        {
            // Hidden through step 1 so it doesn't appear at full size while the old model shrinks.
            newHolo.SetActive(false);
        }

        float initScale = 1;
        for (int i = 0; i < animationLength; ++i)
        {
            float scaleFactor = Mathf.Lerp(initScale, 0.0001f, (float)(i + 1) / animationLength);
            if (lastHolo != null && lastHolo != newHolo)
            {
                lastHolo.transform.localScale = scaleFactor * Vector3.one;
            }
            yield return new WaitForEndOfFrame();
        }

        //----------------------------------
        // STEP 2
        // Scale up new hologram (appear animation)
        if (newHolo != null && lastHolo != newHolo)
        {
            // The incoming model's particle objects stay off while it grows and come back after
            // the reset.
            particles = newHolo.GetComponentsInChildren<ParticleSystem>(true) as ParticleSystem[];
        }
        else
        {
            particles = null;
        }

        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                particles[i].gameObject.SetActive(false);
            }
        }
        if (lastHolo != null && newHolo != lastHolo)
        {
            // Its scale stays near 0.0001 until a later grow step or StopTransition sets it again.
            lastHolo.SetActive(false);
        }

        if (newHolo != null)
        {
            newHolo.SetActive(true);
        }

        initScale = 1;
        for (int i = 0; i < animationLength; ++i)
        {
            float scaleFactor = Mathf.Lerp(0.0001f, initScale, (float)(i + 1) / animationLength);

            if (newHolo != null && lastHolo != newHolo)
            {
                newHolo.transform.localScale = scaleFactor * Vector3.one;
            }
            yield return new WaitForEndOfFrame();
        }

        // Runs at full size on the static hologram, which is newHolo when SetHologram started this
        // coroutine.
        ResetAvatarPositions();

        if (particles != null)
        {
            for (int i = 0; i < particles.Length; ++i)
            {
                if (particles[i] != null)
                {
                    particles[i].gameObject.SetActive(true);
                }
            }
        }
        transitionInProgress = false;
        yield return null;
    }


    private void StopTransition()
    {
        // Cancels every coroutine on this component, pending retries and light alignment included,
        // and leaves both models at unit scale and inactive; SetHologram then starts a transition
        // that shows the new one.
        StopAllCoroutines();

        transitionInProgress = false;

        if (lastHolo != null)
        {
            lastHolo.transform.localScale = Vector3.one;
            lastHolo.SetActive(false);
        }

        if (hologram != null)
        {
            hologram.transform.localScale = Vector3.one;
            hologram.SetActive(false);
        }
    }

    //Make sure every animator of the hologram in AR reset their parameters and particles restart smoothly;
    public void ResetAvatarPositions()
    {
        if (hologram != null)
        {
            ResetAnimators(hologram);
            ResetPositions(hologram);
            ResetParticles(hologram);
        }
    }

    private void ResetPositions(GameObject go)
    {

        CustomizationManager[] customizationManagers = go.GetComponentsInChildren<CustomizationManager>(true) as CustomizationManager[];

        foreach (CustomizationManager customizationManager in customizationManagers)
        {
            // Includes inactive children; each CustomizationManager goes back to its parent's
            // origin and rotation.
            customizationManager.transform.localPosition = Vector3.zero;
            customizationManager.transform.localEulerAngles = Vector3.zero;
        }
    }

    private void ResetAnimators(GameObject go)
    {
        Animator[] animators = go.GetComponentsInChildren<Animator>(true) as Animator[];

        foreach (Animator animator in animators)
        {
            // After the rebind, replays whatever state layer 0 is then in from normalized time 0.
            animator.enabled = true;
            animator.Rebind();
            animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, 0f);
        }
    }

    private void ResetParticles(GameObject go)
    {
        ParticleSystem[] particleSystems = go.GetComponentsInChildren<ParticleSystem>(true) as ParticleSystem[];

        foreach (ParticleSystem particleSystem in particleSystems)
        {
            // Clear drops live particles before Play restarts emission.
            particleSystem.Clear();
            particleSystem.Play();
        }
    }

    //----------------------------------
    /// FOLLOW

    public void FollowGhost(bool _followGhost)
    {
        // Acts only on a change, so repeating a value neither re-targets nor re-pauses;
        // hologramParent must exist, so the rig has to be built first.
        if (followGhost != _followGhost)
        {
            followGhost = _followGhost;
            if (followGhost)
            {
                hologramParent.GetComponent<Follow>().toFollow = GhostManager.ghost;
                hologramParent.GetComponent<Follow>().ForceUpdate();
                hologramParent.GetComponent<Follow>().StartFollowCamera();
                PauseAnimation();
            }
            else
            {
                hologramParent.GetComponent<Follow>().toFollow = kudanObjects.markerlessDriver;
                hologramParent.GetComponent<Follow>().ForceUpdate();
                hologramParent.GetComponent<Follow>().StopFollowCamera();
                hologramParent.GetComponent<Follow>().StartLookAtCamera();
				ResumeAnimation();
			}
        }
    }

    void PauseAnimation()
    {
        // Without true, only active components are found, so inactive children are not paused.
        // Resuming includes inactive animators, so a model hidden while paused plays again.
        Animator[] animators = hologramParent.GetComponentsInChildren<Animator>();
        foreach (Animator anim in animators)
        {
            anim.speed = 0;
        }

        ParticleSystem[] particles = hologramParent.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particles)
        {
            particle.Pause(true);
        }
    }

    void ResumeAnimation()
    {
        Animator[] animators = hologramParent.GetComponentsInChildren<Animator>(true);
        foreach (Animator anim in animators)
        {
            anim.speed = 1;
        }

        // Without true, particles on inactive objects aren't found, unlike the animators above.
        ParticleSystem[] particles = hologramParent.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem particle in particles)
        {
            particle.Play(true);
        }
    }

}
