// Stand-in for the engine's (Monocle) sine wave component: a counter turning at a frequency, read through Value.
namespace Monocle;

public class SineWave : Component
{
    private float counter;

    /// <summary>Cycles per second.</summary>
    public float Frequency;

    public SineWave(float frequency, float offset = 0f) : base(true, false)
    {
        Frequency = frequency;
        counter = offset;
    }

    public float Value => System.MathF.Sin(counter);

    public float ValueOverTwo => System.MathF.Sin(counter / 2f);

    /// <summary>Starts at a random point of the wave.</summary>
    public SineWave Randomize()
    {
        counter = Calc.Random.NextFloat(Calc.DoublePI);
        return this;
    }

    public override void Update()
    {
        counter += Calc.DoublePI * Frequency * Engine.DeltaTime;
    }
}
