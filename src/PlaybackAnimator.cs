/*
 * Plays a timeline of states against the audio position, calling each state's Enter, Update and
 * Exit hooks. SetStates sorts the states by Begin, links each one to the next, and jumps to the
 * state that covers the current position; after that, Update walks the Next chain while audio is
 * not paused. Assigning CurrentState closes the old state with Update(End) and then Exit, and
 * opens the new one with Enter and then Update(Begin), so every state sees both edges of its
 * range. A seek reported through OnSongPosition searches the list again.
 */
using System;
using System.Collections.Generic;

public class PlaybackAnimator : PlaybackBehaviour
{

  public class State : IComparable
  {
    public float Begin { get; private set; }

    public float End { get; private set; }

    public float Duration
    {
      get
      {
        return End - Begin;
      }
      private set
      {
        End = Begin + value;
      }
    }

    internal State Next { get; set; }

    public Action Enter;

    public Action Exit;

    public Action<float> Update;

    public State(float begin, float end, Action enter = null, Action<float> update = null, Action exit = null)
    {
      Begin = begin;
      End = end;
      Enter = enter;
      Update = update;
      Exit = exit;
    }

    public int CompareTo(object rhs)
    {
      // Orders by Begin only; two states with the same Begin compare as equal.
      return Begin < (rhs as State).Begin ? -1 : Begin > (rhs as State).Begin ? 1 : 0;
    }

    public override string ToString()
    {
      return string.Format("[{0}, {1}]", Begin, End);
    }
  }

  private State currentState;
  public State CurrentState
  {
    get
    {
      return currentState;
    }
    set
    {
      if(currentState != null)
      {
        if(currentState.Update != null)
          currentState.Update(currentState.End);
        
        if (currentState.Exit != null)
          currentState.Exit();
      }

      currentState = value;

      if(currentState != null)
      {
        if(currentState.Enter != null)
          currentState.Enter();

        if(currentState.Update != null)
          currentState.Update(currentState.Begin);
      }
    }
  }

  public IList<State> States { get; private set; }

  public void SetStates(IEnumerable<State> states)
  {
    // Closes the old state before its list is replaced.
    CurrentState = null;

    var list = new List<State>(states);
    list.Sort();

    State previous = null;
    foreach(State state in list)
    {
      if (previous != null)
        previous.Next = state;
      previous = state;
    }

    States = list.AsReadOnly();
    MoveToPosition(AudioSession.PlaybackPosition);
  }

  public void Refresh()
  {
    // Re-runs the exit and entry hooks of the same state.
    CurrentState = CurrentState;
  }

  protected override void Update()
  {
    base.Update();

    if (CurrentState != null && !AudioSession.IsPaused())
    {
      float position = AudioSession.PlaybackPosition;
      // Advances at most one state per frame; if the position has passed several states, later
      // frames keep moving along Next.
      if(position >= CurrentState.End)
      {
        CurrentState = CurrentState.Next;
      }

      if (CurrentState != null && CurrentState.Update != null)
      {
        CurrentState.Update(position);
      }
    }
  }

  protected override void OnSongPosition(float position)
  {
    MoveToPosition(AudioSession.PlaybackPosition);
  }

  private void MoveToPosition(float position)
  {
    CurrentState = null;

    foreach(State state in States)
    {
      // Ranges are half-open, so a state ending at 4 and one beginning at 4 never both match
      // position 4. If no state covers the position, none is current.
      if (state.Begin <= position && position < state.End)
      {
        CurrentState = state;

        if(CurrentState.Update != null)
          CurrentState.Update(position);
        break;
      }
    }
  }
}
