/*
 * Keeps a crafting building's animation and effects in step with the user's crafts. Refresh and
 * Update look up the first UserCraft for this building's avatar id whose timer is still in the
 * future. While one exists, the building loops the work animation and effect; otherwise it idles.
 * Sound helpers map the model id to click or looping sounds, and RefreshSounds starts or stops the
 * loop depending on whether a craft is running.
 */
using System.Linq;
using UnityEngine;


internal class Craft : FarmSelectable
{
    private UserCraft _curWork;

    protected override void OnAwake()
    {
        base.OnAwake();
        // Refresh can use View here because FarmSelectable.Awake sets it before calling OnAwake.
        Refresh();
    }

    public bool HasWork => !(_curWork is null);

    private void Update()
    {
        // When the tracked craft ends, the building looks for another of its crafts that is still
        // running and switches to idle only if none is found. A later craft keeps the work
        // animation running without replaying it.
        if (_curWork != null && _curWork.Timer <= Helper.TimeStamp)
        {
            _curWork = DataStorage.User.Crafts.FirstOrDefault(x =>
                x.Avatar == View.Avatar.Id && x.Timer > Helper.TimeStamp);
            if (_curWork == null)
            {
                View.PlayAnim("idle", true);
                View.PlayFx("work", false);
            }
        }
    }

    public override void Refresh()
    {
        base.Refresh();
        _curWork = DataStorage.User.Crafts.FirstOrDefault(x =>
            x.Avatar == View.Avatar.Id && x.Timer > Helper.TimeStamp);
        if (_curWork != null)
        {
            View.PlayAnim("work", true);
            View.PlayFx("work", true);
        }
        else
        {
            View.PlayAnim("idle", true);
            View.PlayFx("work", false);
        }
    }

    public void RefreshSounds()
    {
        if (_curWork != null)
        {
            var source = gameObject.GetComponent<AudioSource>();
            // The loop starts only if an AudioSource exists and is silent.
            if (source != null && !source.isPlaying) PlayCraftSound();
        }
        else
        {
            StopCraftSound();
        }
    }

    public void StopCraftSound()
    {
        var source = gameObject.GetComponent<AudioSource>();
        // Only looping playback is stopped, so a click sound that is playing keeps going.
        if (source != null && source.isPlaying && source.loop) source.Stop();
    }

    public void PlayCraftSound()
    {
        ConstructLoop(Model.Id);
    }

    public void PlayCraftSoundClick()
    {
        ConstructClick(Model.Id);
    }

    private void ConstructClick(string Id)
    {
        // Ids not listed here play no sound.
        switch (Id)
        {
            case "feedHouse":
                transform.PlaySound(string.Empty, "feeder_click");
                break;
            case "ginsengHouse":
                transform.PlaySound(string.Empty, "ginseng_click");
                break;
            case "teaHouse":
                transform.PlaySound(string.Empty, "tea_click");
                break;
            case "herbalistHouse":
                transform.PlaySound(string.Empty, "doctor_click");
                break;
            case "honeyHouse":
                transform.PlaySound(string.Empty, "honey_click");
                break;
            case "oilHouse":
                transform.PlaySound(string.Empty, "oil_click");
                break;
        }
    }

    private void ConstructLoop(string Id)
    {
        var source = GetComponent<AudioSource>();
        // Any sound already playing, including a click sound, stops the loop from starting.
        if (source != null && source.isPlaying) return;
        switch (Id)
        {
            case "feedHouse":
                transform.PlaySound(string.Empty, "feeder_loop");
                break;
            case "ginsengHouse":
                transform.PlaySound(string.Empty, "ginseng_loop");
                break;
            case "teaHouse":
                transform.PlaySound(string.Empty, "tea_loop");
                break;
            case "herbalistHouse":
                transform.PlaySound(string.Empty, "doctor_loop");
                break;
            case "honeyHouse":
                transform.PlaySound(string.Empty, "honey_loop");
                break;
            case "oilHouse":
                transform.PlaySound(string.Empty, "oil_loop");
                break;
        }
    }
}
