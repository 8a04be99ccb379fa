/*
 * Plays frame-by-frame sprite animations on a UI Image. Sprites are looked up in ResStorage by a
 * name built from the colour (TypeUsin), the animation type and the frame number. Update advances
 * one frame each time more than 0.04 s have passed. When the next frame's sprite is missing, the
 * frame wraps to 0 and the next queued animation type, if any, takes over. SetAnimationFrame
 * applies a position offset and a scale for each colour and animation before assigning the sprite.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class M3AnimationSprite : MonoBehaviour
{
    public enum eTypeUsin
    {
        Green = 0,
        Yellow = 1,
        Brown = 2,
        Red = 3,
        Blue = 4
    };
    public enum eTypeAnimation
    {
        Awake = 0,
        AwakeSp = 1,
        Sleep = 2,
        None = 3
    };

    public eTypeUsin TypeUsin;
    public eTypeAnimation TypeAnimation;
    public Image MainImage;
    private int _frame;
    private float _time;

    public float offsetX;
    public float offsetY;

    private eTypeAnimation _saveTypeAnimation = eTypeAnimation.None;

    /// <summary>
    /// Filled only by GetMaxFrameForAnimation.
    /// </summary>
    private Dictionary<eTypeAnimation, int> _maxFrameForAnimation = new Dictionary<eTypeAnimation, int>();
    private Queue<eTypeAnimation> _queueAnimations = new Queue<eTypeAnimation>();

    /// <summary>
    /// Queues 100 entries that alternate AwakeSp and Awake after the starting Awake, so those two
    /// cycles take turns for 50 rounds and then Awake repeats.
    /// </summary>
    private void Start()
    {
        SetTypeAnimation(eTypeAnimation.Awake);

        for (int i = 0; i < 50; i++)
        {
            SetTypeAnimation(eTypeAnimation.AwakeSp, true);
            SetTypeAnimation(eTypeAnimation.Awake, true);
        }
    }

    private void Update()
    {
        _time += Time.deltaTime;

        // About 25 frames per second. Resetting _time to 0 drops any overshoot, so slow frames
        // stretch the animation rather than skipping frames.
        if (_time > 0.04f)
        {
            _time = 0;
            SetNextAnimationFrame();
        }
    }
    /// <summary>
    /// Only has an effect when a SortingGroup is on this object; otherwise the call does nothing.
    /// </summary>
    public void SetOrderInLayer(int order)
    {
        if (GetComponent<UnityEngine.Rendering.SortingGroup>()!=null)
        {
            GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = order;
        }
    }
    public void SetTypeSprite(int typeUsin)
    {
        TypeUsin = (eTypeUsin)typeUsin;
        SetTypeAnimation(eTypeAnimation.Awake);
    }
    /// <summary>
    /// Queuing also sets _frame to -1 and clears the timer, so the animation that is playing
    /// restarts from frame 0 on the next tick.
    /// </summary>
    public void SetTypeAnimation(eTypeAnimation typeAnimation, bool inQueue = false)
    {
        _frame = -1;
        _time = 0;

        if (inQueue)
        {
            _queueAnimations.Enqueue(typeAnimation);
            return;
        }

        TypeAnimation = typeAnimation;

        SetNextAnimationFrame();
    }
    public void SetNextAnimationFrame()
    {
        // A missing sprite is the only end-of-animation signal; the frame count of each animation
        // comes from the resources alone.
        _frame++;

        Sprite _sprite = ResStorage.GetSprite(GetNameFrame());

        if (_sprite == null)
        {
            _frame = 0;
            _sprite = ResStorage.GetSprite(GetNameFrame());

            // The frame-0 sprite was loaded under the old type before the dequeue, so the new
            // animation starts visibly at frame 1 on the next tick.
            if (_queueAnimations.Count > 0)
            {
                TypeAnimation = _queueAnimations.Dequeue();
            }
        }

        SetAnimationFrame(_sprite);
    }
    /// <summary>
    /// The offset is assigned to localPosition directly, not added to it, so every frame sets the
    /// whole position again.
    /// </summary>
    public void SetAnimationFrame(Sprite sprite)
    {
        Vector3 offset = Vector3.zero;
        Vector3 scale = Vector3.one;

        // During AwakeSp, Green uses the inspector fields offsetX and offsetY, while the other
        // colours use fixed offsets.
        if (TypeAnimation == eTypeAnimation.AwakeSp)
        {
            switch (TypeUsin)
            {
                case eTypeUsin.Green:
                    offset = new Vector3(offsetX, offsetY, 0);
                    break;
                case eTypeUsin.Red:
                    offset = new Vector3(2, -3, 0);
                    break;
                case eTypeUsin.Yellow:
                    offset = new Vector3(0, 0, 0);
                    break;
                case eTypeUsin.Blue:
                    offset = new Vector3(3, -4, 0);
                    break;
                case eTypeUsin.Brown:
                    offset = new Vector3(-4, -4, 0);
                    break;
            }
        }
        else if (TypeAnimation == eTypeAnimation.Sleep)
        {
            switch (TypeUsin)
            {
                case eTypeUsin.Red:
                    offset = new Vector3(2, -5, 1);
                    break;
                case eTypeUsin.Blue:
                    offset = new Vector3(0, -2, 1);
                    break;
            }
        }

        // Red and Blue are drawn at 0.45; all other colours are drawn at 0.55.
        switch (TypeUsin)
        {
            case eTypeUsin.Green:
                scale = new Vector3(0.55f, 0.55f, 1);
                break;
            case eTypeUsin.Red:
                scale = new Vector3(0.45f, 0.45f, 1);
                break;
            case eTypeUsin.Blue:
                scale = new Vector3(0.45f, 0.45f, 1);
                break;
            default:
                scale = new Vector3(0.55f, 0.55f, 1);
                break;
        }

        transform.localPosition = offset;
        transform.localScale = scale;
        MainImage.sprite = sprite;
        // SetNativeSize resizes the Image to each sprite's own size, so frames of different sizes
        // are not stretched.
        MainImage.SetNativeSize();
    }
    /// <summary>
    /// For example, Red with Sleep at frame 3 gives "usFire-sleep_3".
    /// </summary>
    public string GetNameFrame()
    {
        return GetSpriteNameUsin() + "-" + GetAnimationName() + "_" + _frame;
    }

    /// <summary>
    /// For each of the three animation types, this probes sprite names from frame 5 upward and
    /// stores the first frame number with no sprite. It leaves TypeAnimation at Sleep and _frame at
    /// the probed value, which changes the animation that is playing.
    /// </summary>
    public void GetMaxFrameForAnimation()
    {
        if (!_maxFrameForAnimation.ContainsKey(eTypeAnimation.Awake))
        {
            _maxFrameForAnimation.Add(eTypeAnimation.Awake, 0);
        }
        if (!_maxFrameForAnimation.ContainsKey(eTypeAnimation.AwakeSp))
        {
            _maxFrameForAnimation.Add(eTypeAnimation.AwakeSp, 0);
        }
        if (!_maxFrameForAnimation.ContainsKey(eTypeAnimation.Sleep))
        {
            _maxFrameForAnimation.Add(eTypeAnimation.Sleep, 0);
        }

        for (int i = 0; i < 3; i++)
        {
            TypeAnimation = (eTypeAnimation)i;

            for (int j = 5; j < int.MaxValue; j++)
            {
                _frame = j;

                if (ResStorage.GetSprite(GetNameFrame()) == null)
                {
                    _maxFrameForAnimation[TypeAnimation] = j;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The sprite-name prefix for each colour.
    /// </summary>
    public string GetSpriteNameUsin()
    {
        string typeUsin = string.Empty;
        switch (TypeUsin)
        {
            case eTypeUsin.Green:
                typeUsin = "usGreen";
                break;
            case eTypeUsin.Red:
                typeUsin = "usFire";
                break;
            case eTypeUsin.Yellow:
                typeUsin = "usGold";
                break;
            case eTypeUsin.Blue:
                typeUsin = "usWater";
                break;
            case eTypeUsin.Brown:
                typeUsin = "usStone";
                break;
        }
        return typeUsin;
    }
    public string GetAnimationName()
    {
        string typeAnimation = string.Empty;
        switch (TypeAnimation)
        {
            case eTypeAnimation.Awake:
                typeAnimation = "awake";
                break;
            case eTypeAnimation.AwakeSp:
                typeAnimation = "awakeSp";
                break;
            case eTypeAnimation.Sleep:
                typeAnimation = "sleep";
                break;
        }
        return typeAnimation;
    }
}
