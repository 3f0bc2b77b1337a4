// Stand-in for the engine's (Monocle) wiggler component: a decaying oscillation reported through Value and onChange.
using System;

namespace Monocle;

public class Wiggler : Component
{
    private float duration;
    private float frequency;
    private Action<float> onChange;
    private bool removeSelfOnFinish;
    private float counter;
    private float time;

    /// <summary>Start from 0 (a sine) instead of 1 (a cosine).</summary>
    public bool StartZero;

    private Wiggler() : base(false, false)
    {
    }

    public float Value { get; private set; }

    public static Wiggler Create(float duration, float frequency, Action<float> onChange = null, bool start = false, bool removeSelfOnFinish = false)
    {
        var wiggler = new Wiggler
        {
            duration = duration,
            frequency = frequency,
            onChange = onChange,
            removeSelfOnFinish = removeSelfOnFinish,
        };
        if (start)
            wiggler.Start();
        return wiggler;
    }

    public void Start()
    {
        counter = 1f;
        time = 0f;
        Active = true;
        Value = StartZero ? 0f : 1f;
        onChange?.Invoke(Value);
    }

    public override void Update()
    {
        time += Engine.DeltaTime;
        counter -= duration > 0f ? Engine.DeltaTime / duration : 1f;
        if (counter <= 0f)
        {
            counter = 0f;
            Value = 0f;
            Active = false;
            onChange?.Invoke(Value);
            if (removeSelfOnFinish)
                RemoveSelf();
            return;
        }
        float angle = time * frequency * Calc.DoublePI;
        Value = (StartZero ? MathF.Sin(angle) : MathF.Cos(angle)) * counter;
        onChange?.Invoke(Value);
    }
}
