// Stand-in for the engine's (Monocle) state machine component: numbered states with update, coroutine, begin and end callbacks.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Monocle;

public class StateMachine : Component
{
    private readonly List<string> names;
    private readonly List<Func<int>> updates;
    private readonly List<Func<IEnumerator>> coroutines;
    private readonly List<Action> begins;
    private readonly List<Action> ends;
    private readonly Coroutine currentCoroutine;

    private int state;

    /// <summary>While true, setting State does nothing.</summary>
    public bool Locked;

    /// <summary>True when the state changed during this frame's Update.</summary>
    public bool ChangedStates;

    public StateMachine(int maxStates = 10) : base(true, false)
    {
        names = new List<string>(maxStates);
        updates = new List<Func<int>>(maxStates);
        coroutines = new List<Func<IEnumerator>>(maxStates);
        begins = new List<Action>(maxStates);
        ends = new List<Action>(maxStates);
        currentCoroutine = new Coroutine(false);
    }

    public int PreviousState { get; private set; }

    /// <summary>
    /// Setting it runs the old state's end, the new state's begin and starts the new state's coroutine;
    /// setting the current state again does nothing. A new machine is in state 0 without having entered it.
    /// </summary>
    public int State
    {
        get => state;
        set
        {
            if (Locked || state == value)
                return;
            Enter(value);
        }
    }

    private void Enter(int toState)
    {
        ChangedStates = true;
        PreviousState = state;
        Get(ends, state)?.Invoke();
        state = toState;
        Get(begins, toState)?.Invoke();
        if (state != toState)
            return; // the begin callback moved on to another state already
        Func<IEnumerator> coroutine = Get(coroutines, toState);
        if (coroutine != null)
            currentCoroutine.Replace(coroutine());
        else
            currentCoroutine.Cancel();
    }

    private static T Get<T>(List<T> list, int index) where T : class
    {
        return index >= 0 && index < list.Count ? list[index] : null;
    }

    /// <summary>Adds a state (any number of them) and returns its index.</summary>
    public int AddState(string name, Func<int> onUpdate, Func<IEnumerator> coroutine = null, Action begin = null, Action end = null)
    {
        names.Add(name);
        updates.Add(onUpdate);
        coroutines.Add(coroutine);
        begins.Add(begin);
        ends.Add(end);
        return names.Count - 1;
    }

    public override void Update()
    {
        ChangedStates = false;
        Func<int> update = Get(updates, state);
        if (update != null)
            State = update();
        if (currentCoroutine.Active)
            currentCoroutine.Update();
    }
}
