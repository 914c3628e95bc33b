/*
 * Plays paired forward and reverse Animator states, where the reverse of a state named X is named
 * "rX". animsDone records which forward states were played and not yet reversed. Each play call
 * waits for the opposing clip to pass 99% before starting. A tutorial dependency can hold back the
 * forward play until TutoState reports it done; this is checked on enable and then every frame
 * until it has played once.
 */
using UnityEngine;
using System.Collections.Generic;

public class AnimPlayer : MonoBehaviour
{
	[SerializeField]
	private string animName;
	[SerializeField]
	private string tutoDependancy = string.Empty;
	public bool hasTutoDependancy;
	private bool wasDone;
	[HideInInspector]
	public bool tutoDone;
	[SerializeField]
	private bool playOnEnable;
	[SerializeField]
	private bool canLoop;

	private List<string> animsDone = new List<string>();

	private void OnEnable()
	{
		if(playOnEnable)
		{
			if(animsDone.Contains(animName))
			{
				animsDone.Remove(animName);
			}

			PlayAnim();
		}
		else if(hasTutoDependancy)
		{
			if(TutoState.IsDone(tutoDependancy))
			{
				if(this.GetComponent<HideWhenGhost>() != null)
				{
					if(GhostManager.ghostIsVisible)
					{
						// wasDone stays false here, so the next Update sees the finished tutorial
						// and plays the animation anyway.
						return;
					}
				}
				PlayAnim();
				wasDone = true;
			}
		}
	}
	
	// Update is called once per frame
	private void Update () 
	{
		if(hasTutoDependancy)
		{
			if(!wasDone)
			{
				tutoDone = TutoState.IsDone(tutoDependancy);
				if(tutoDone && !wasDone)
				{
					PlayAnim();
				}
				wasDone = tutoDone;
			}
		}
	}

	public void PlayDefault()
	{
		GetComponent<Animator>().Play("Default");
	}

	public void PlayAnim()
	{
		PlayAnim(animName);
	}

	public void PlayRAnim()
	{
		PlayRAnim(animName);
	}

	public void ToggleAnim()
	{
		ToggleAnim(animName);
	}

	public void PlayAnim(string name)
	{
		// Being in the Default state allows a replay even when name is already recorded. The inner
		// check keeps a running reverse clip from being cut off before it passes 0.99 normalized
		// time.
		if(!animsDone.Contains(name) || GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("Default"))
		{
			if(!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName("r" + name) || GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > .99f)
			{
				if(!animsDone.Contains(name))
					animsDone.Add(name);
				GetComponent<Animator>().Play(name, 0, 0);
			}
		}
	}

	public void PlayRAnim(string name)
	{
		if(animsDone.Contains(name))
		{
			if(!GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).IsName(name) || GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).normalizedTime > .99f)
			{
				animsDone.Remove(name);
				GetComponent<Animator>().Play("r" + name, 0, 0);
			}
		}
	}

	public void ForcePlayAnim()
	{
		GetComponent<Animator>().Play(animName, 0, 0);
	}

	public void ForcePlayRAnim()
	{
		GetComponent<Animator>().Play("r" + animName, 0, 0);
	}

	/// <summary>
	/// Picks the direction from animsDone: a name never played or already reversed goes forward,
	/// and a played name goes back.
	/// </summary>
	public void ToggleAnim(string name)
	{
		if(!animsDone.Contains(name))
		{
			PlayAnim(name);
		}
		else
		{
			PlayRAnim(name);
		}
	}
}
