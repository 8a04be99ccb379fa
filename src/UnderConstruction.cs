/*
 * Behaviour of a building still under construction: it plays a build loop sound and, once its time
 * is up, zeroes and validates the avatar timer, saves, and rebuilds the view as the finished
 * building.
 */
using UnityEngine;

internal class UnderConstruction : FarmSelectable
{
    private bool _deleteUnderContstruction;

    void Start()
    {
        this.SetupSound();
    }

    public void SetupSound()
    {
        Debug.Log(this.Avatar.Model.Id);
        SoundExtention.PlaySound(transform, string.Empty, "build_loop");
    }

    void Update()
    {
        // The flag makes completion run only once even if Update is called again before this
        // component is removed.
        if (_deleteUnderContstruction)
            return;
        if (LeftTime() <= 0)
        {
            this.Avatar.Timer = 0;
            this.Avatar.ValidationTimer();
            DataStorage.User.SaveGame(true);
            _deleteUnderContstruction = true;
            this.Delete();
        }
    }

    void Delete()
    {
        var source = this.GetComponent<AudioSource>();
        if(null != source && source.isPlaying)
        {
            source.Stop();
            source.loop = false;
        }

        // With the timer now 0, Clear and Setup build the finished look and its type behaviour in
        // place of this one, and OnPush plays the tap reaction.
        this.View.Clear();
        this.View.Setup(this.Avatar);
        this.View.OnPush();
    }

    public override int LeftTime()
    {
        if(Avatar.Timer > 0)
            return (int)(Avatar.Timer - Helper.TimeStamp);
        return 0;
    }

    public override void SkipTime()
    {
        Avatar.Timer = 0;
    }

    public override string GetName()
    {
        return Avatar.Model.Localized.Name;
    }
}
