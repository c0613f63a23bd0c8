using System.Collections;
using UnityEngine;

/// <summary>
/// A coroutine that any class can start and kill. It runs on a hidden runner object that is kept
/// across scene loads, so it does not stop when the object that started it is disabled.
/// </summary>
public class Job
{
	private static Runner runner;

	private readonly IEnumerator routine;
	private Coroutine coroutine;

	public bool running { get; private set; }

	public Job(IEnumerator routine, bool shouldStart = true)
	{
		this.routine = routine;
		if (shouldStart)
		{
			Start();
		}
	}

	private void Start()
	{
		if (runner == null)
		{
			GameObject go = new GameObject("JobRunner");
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
		}
		running = true;
		coroutine = runner.StartCoroutine(Run());
	}

	/// <summary>
	/// The routine's first step waits for the next frame, so a job handed to State.AddJob is
	/// listed there before it can change the state that started it.
	/// </summary>
	private IEnumerator Run()
	{
		yield return null;
		while (running && routine.MoveNext())
		{
			yield return routine.Current;
		}
		running = false;
	}

	/// <summary>
	/// Stops the routine where it is; it is not resumed.
	/// </summary>
	public void Kill()
	{
		running = false;
		if (runner != null && coroutine != null)
		{
			runner.StopCoroutine(coroutine);
		}
	}

	private class Runner : MonoBehaviour
	{
	}
}
