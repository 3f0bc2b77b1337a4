// Stand-in for the engine's (Monocle) animated sprite: plays the animations a SpriteBank gives it (frame counts, delays, goto), draws nothing.
using System;
using System.Collections.Generic;

namespace Monocle;

/// <summary>
/// Each Update advances the current animation by Engine.DeltaTime (or RawDeltaTime) times Rate.
/// When the last frame's delay has run out: OnLastFrame(id) is called; then, unless the callback
/// played something else, an animation whose goto is itself (a Loop) starts over and calls
/// OnLoop(id), one with another goto plays that animation, and one without goto stays on its last
/// frame, stops animating and calls OnFinish(id).
/// </summary>
public class Sprite : Image
{
    public class Animation
    {
        public float Delay;
        public MTexture[] Frames;
        /// <summary>The animation played after the last frame (the animation's own id for a loop), or null.</summary>
        public string Goto;
    }

    public Action<string> OnFinish;
    public Action<string> OnLoop;
    public Action<string> OnLastFrame;

    public float Rate = 1f;
    public bool UseRawDeltaTime;

    private readonly Dictionary<string, Animation> animations = new Dictionary<string, Animation>(StringComparer.Ordinal);
    private Animation currentAnimation;
    private float animationTimer;
    private int playCount;

    public Sprite() : base(null, true)
    {
    }

    /// <summary>The animation playing (or last played), "" before the first Play.</summary>
    public string CurrentAnimationID { get; private set; } = "";

    public string LastAnimationID { get; private set; } = "";

    public int CurrentAnimationFrame { get; private set; }


    public bool Animating { get; private set; }

    public IReadOnlyDictionary<string, Animation> Animations => animations;

    public void AddAnimation(string id, float delay, string goTo, MTexture[] frames)
    {
        if (frames == null || frames.Length == 0)
            throw new ArgumentException($"animation '{id}' has no frames", nameof(frames));
        animations[id] = new Animation { Delay = delay, Frames = frames, Goto = goTo };
    }

    public bool Has(string id) => id != null && animations.ContainsKey(id);

    public void Play(string id, bool restart = false, bool randomizeFrame = false)
    {
        if (id == null || !animations.TryGetValue(id, out Animation animation))
            throw new ArgumentException($"sprite has no animation '{id}'", nameof(id));
        if (CurrentAnimationID == id && !restart && currentAnimation != null)
            return;
        playCount++;
        LastAnimationID = CurrentAnimationID;
        CurrentAnimationID = id;
        currentAnimation = animation;
        Animating = animation.Delay > 0f;
        if (randomizeFrame)
        {
            CurrentAnimationFrame = Calc.Random.Next(animation.Frames.Length);
            animationTimer = (float)Calc.Random.NextDouble() * animation.Delay;
        }
        else
        {
            CurrentAnimationFrame = 0;
            animationTimer = 0f;
        }
        Texture = animation.Frames[CurrentAnimationFrame];
    }

    public override void Update()
    {
        if (!Animating || currentAnimation == null)
            return;
        animationTimer += (UseRawDeltaTime ? Engine.RawDeltaTime : Engine.DeltaTime) * Rate;
        // The small tolerance keeps float sums exact enough that a 0.1s delay lasts six 1/60s frames.
        while (Animating && currentAnimation.Delay > 0f && animationTimer >= currentAnimation.Delay - 1e-4f)
        {
            animationTimer -= currentAnimation.Delay;
            if (CurrentAnimationFrame + 1 < currentAnimation.Frames.Length)
            {
                CurrentAnimationFrame++;
                Texture = currentAnimation.Frames[CurrentAnimationFrame];
                continue;
            }

            string id = CurrentAnimationID;
            int before = playCount;
            OnLastFrame?.Invoke(id);
            if (playCount != before)
                return;

            Animation animation = currentAnimation;
            if (animation.Goto == id)
            {
                CurrentAnimationFrame = 0;
                Texture = animation.Frames[0];
                OnLoop?.Invoke(id);
                if (playCount != before)
                    return;
            }
            else if (animation.Goto != null)
            {
                Play(animation.Goto, restart: true);
                return;
            }
            else
            {
                Animating = false;
                OnFinish?.Invoke(id);
                return;
            }
        }
    }

    public override float Width => Texture?.Width ?? FirstFrame?.Width ?? 0;

    public override float Height => Texture?.Height ?? FirstFrame?.Height ?? 0;

    private MTexture FirstFrame
    {
        get
        {
            foreach (Animation animation in animations.Values)
                return animation.Frames[0];
            return null;
        }
    }
}
