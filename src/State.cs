using System.Collections.Generic;

/// <summary>
/// A named state of a SimpleFSM. The jobs started while the state is current are kept here, so
/// leaving the state can kill them all at once.
/// </summary>
public class State
{
	public readonly string name;

	private readonly List<Job> jobs = new List<Job>();

	public State(string name)
	{
		this.name = name;
	}

	/// <summary>
	/// Jobs that have already finished are dropped as new ones come in, so the list only holds
	/// live work.
	/// </summary>
	public void AddJob(Job job)
	{
		if (job == null)
		{
			return;
		}
		jobs.RemoveAll(j => !j.running);
		jobs.Add(job);
	}

	/// <summary>
	/// Kills every job of this state. A job may be the one running this call (a job that changes
	/// the state), so the list is copied first.
	/// </summary>
	public void ClearJobs()
	{
		List<Job> killed = new List<Job>(jobs);
		jobs.Clear();
		foreach (Job job in killed)
		{
			job.Kill();
		}
	}
}
