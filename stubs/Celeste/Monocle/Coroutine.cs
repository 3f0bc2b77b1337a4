// Stand-in for the engine's (Monocle) coroutine component: runs an IEnumerator a step a frame (null = next frame, float = wait seconds, IEnumerator = run nested).
using System.Collections;
using System.Collections.Generic;

namespace Monocle;

public class Coroutine : Component
{
    private readonly Stack<IEnumerator> enumerators = new Stack<IEnumerator>();
    private readonly bool removeOnComplete;
    private float waitTimer;
    private int version;

    // Float rounding must not add a frame to a wait of whole frames (0.1 s is 6 frames).
    private const float WaitEpsilon = 0.0001f;

    /// <summary>Wait with Engine.RawDeltaTime instead of Engine.DeltaTime.</summary>
    public bool UseRawDeltaTime;

    public Coroutine(IEnumerator functionCall, bool removeOnComplete = true) : base(true, false)
    {
        this.removeOnComplete = removeOnComplete;
        if (functionCall != null)
            enumerators.Push(functionCall);
        else
            Finish();
    }

    public Coroutine(bool removeOnComplete = true) : base(false, false)
    {
        this.removeOnComplete = removeOnComplete;
        Finished = true;
    }

    public bool Finished { get; private set; }

    public override void Update()
    {
        if (waitTimer > 0f)
        {
            waitTimer -= UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime;
            if (waitTimer > WaitEpsilon)
                return;
            waitTimer = 0f;
        }

        int started = version;
        // Runs until the routine yields something that waits (null or a time) or it ends; a nested
        // IEnumerator starts at once and its parent carries on, in the same frame, when it ends.
        while (enumerators.Count > 0 && Active && version == started)
        {
            IEnumerator now = enumerators.Peek();
            bool more = now.MoveNext();
            if (version != started)
                return; // Replace or Cancel was called from inside the routine.
            if (!more)
            {
                enumerators.Pop();
                continue;
            }
            object current = now.Current;
            if (current is IEnumerator nested)
            {
                enumerators.Push(nested);
                continue;
            }
            if (current is float seconds)
                waitTimer = seconds;
            else if (current is int wholeSeconds)
                waitTimer = wholeSeconds;
            return;
        }

        if (enumerators.Count == 0 && version == started && !Finished)
            Finish();
    }

    private void Finish()
    {
        Finished = true;
        Active = false;
        waitTimer = 0f;
        if (removeOnComplete)
            RemoveSelf();
    }

    /// <summary>Stops the routine; it does not run again until Replace.</summary>
    public void Cancel()
    {
        version++;
        enumerators.Clear();
        waitTimer = 0f;
        Active = false;
        Finished = true;
    }

    /// <summary>Starts over with a new routine (from the next Update).</summary>
    public void Replace(IEnumerator functionCall)
    {
        version++;
        enumerators.Clear();
        waitTimer = 0f;
        Finished = false;
        Active = true;
        if (functionCall != null)
            enumerators.Push(functionCall);
        else
            Finish();
    }
}
