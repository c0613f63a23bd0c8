using UnityEngine;

/// <summary>
/// A finite state machine whose states own coroutine jobs. Setting state exits the old state
/// (killing its jobs), stores the new one and then enters it; a state may be set again from inside
/// EnterState, and setting null just leaves the current state.
/// </summary>
public abstract class SimpleFSM : MonoBehaviour
{
	private State currentState;

	protected State state
	{
		get
		{
			return currentState;
		}
		set
		{
			State previous = currentState;
			if (previous != null)
			{
				ExitState(previous);
			}

			// Stored before EnterState, which reads state and may set it again.
			currentState = value;

			if (value != null)
			{
				EnterState(value);
			}
		}
	}

	protected abstract void EnterState(State stateEntered);

	protected virtual void ExitState(State stateExited)
	{
		stateExited.ClearJobs();
	}

	/// <summary>
	/// Jobs run on their own runner, so a disabled or destroyed machine stops its current state's
	/// work here; enabling it again starts from whatever state OnEnable sets.
	/// </summary>
	private void OnDisable()
	{
		if (currentState != null)
		{
			currentState.ClearJobs();
		}
	}
}
