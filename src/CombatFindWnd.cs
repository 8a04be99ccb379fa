/*
 * Waiting screen shown while a PvP match is searched. On show it resets the UNet component after a
 * short delay, starts a search through the login service and arms a 25 second timer. When that
 * timer runs out, the matchmaker is disconnected and the search stopped, and 5 seconds later a
 * second search starts through StartBotMode. When the login service reports a ready game, its
 * handler clears itself and starts the game service. Either button cancels the search and moves
 * back, and a waiting image spins meanwhile.
 */
using System.Collections;
using System.Collections.Generic;
using theGame;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class CombatFindWnd : GuiScreen
{
    public BtnComponent StopFindCombatButton;
    public BtnComponent ExitButton;
    public Image ImageWaitingCombat;

    private float _startBotTimer = -1f;

    protected override void OnStart()
    {
        base.OnStart();

        StopFindCombatButton.OnClickAction = OnClickAction;
        ExitButton.OnClickAction = OnClickAction;
    }

    public override void OnShow()
    {
        base.OnShow();

        StartCoroutine(Connect());
        // A positive value arms the bot timer; -1 means off.
        _startBotTimer = 25f;
    }

    /// <summary>
    /// The reset runs 0.1 seconds after showing, and the search starts 0.1 seconds after the reset.
    /// </summary>
    IEnumerator Connect()
    {
        yield return new WaitForSeconds(0.1f);

        UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();

        if (uNetComponent != null)
        {
            uNetComponent.Reset();
        }

        yield return new WaitForSeconds(0.1f);

        StartOldMode();
    }

    void StartOldMode()
    {
        UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();
        if (uNetComponent != null)
        {
            CmdNet.UNetLoginService loginService = uNetComponent.GetLoginService();
            loginService.OnActionReadyGame = () =>
            {
                Debug.LogWarning("Start game to " + ((uNetComponent.GetUNetManager().NetRole == NetRoles.Host) ? "Host!" : "Client!"));
                // The handler removes itself, so a later ready event does not start the game
                // service again.
                loginService.OnActionReadyGame = null;

                CmdNet.UNetGameService gameService = uNetComponent.GetGameService();
                gameService.StartWorking();
            };

            List<string> pvpLevels = new List<string>();
            // Level names are read from the pvpLevels array of db/pvp.
            pvpLevels.AddRange(ResStorage.GetJson("db/pvp").GetStrArray("pvpLevels", "pvp_test1"));

            // With the PvP tutorial on, the tutorial level is searched; otherwise a random level
            // from the list, passing 2 as the first argument here and 1 in StartBotMode.
            if (DataStorage.User.IsPVPTutorialEnable)
            {
                loginService.StartFindGame(1, string.Empty, "pvp_tutor");
            }
            else
            {
                int indexTypeLevel = UnityEngine.Random.Range(0, pvpLevels.Count);
                loginService.StartFindGame(2, string.Empty, pvpLevels[indexTypeLevel]);
            }
        }
    }

    void StartBotMode()
    {
        UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();
        if (uNetComponent != null)
        {
            CmdNet.UNetLoginService loginService = uNetComponent.GetLoginService();
            loginService.OnActionReadyGame = () =>
            {
                Debug.LogWarning("Start game to " + ((uNetComponent.GetUNetManager().NetRole == NetRoles.Host) ? "Host!" : "Client!"));
                loginService.OnActionReadyGame = null;

                CmdNet.UNetGameService gameService = uNetComponent.GetGameService();
                gameService.StartWorking();
            };

            List<string> pvpLevels = new List<string>();
            pvpLevels.AddRange(ResStorage.GetJson("db/pvp").GetStrArray("pvpLevels", "pvp_test1"));

            if (DataStorage.User.IsPVPTutorialEnable)
            {
                loginService.StartFindGame(1, string.Empty, "pvp_tutor");
            }
            else
            {
                int indexTypeLevel = UnityEngine.Random.Range(0, pvpLevels.Count);
                // The only difference from StartOldMode is the first StartFindGame argument, which
                // is 1 here.
                loginService.StartFindGame(1, string.Empty, pvpLevels[indexTypeLevel]);
            }
        }
    }

    void OnClickAction()
    {
        Matchmaker.Instance.Disconnect();

        UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();
        if (uNetComponent != null)
        {
            CmdNet.UNetLoginService loginService = uNetComponent.GetLoginService();
            loginService.StopFindGame();
        }

        Manager.MoveScreenBack();
    }

    void Update()
    {
        Rotation();

        Matchmaker.Instance.DoUpdate();
        // Values above -0.5 mean the timer is armed; setting it to -1 afterwards makes the switch
        // to bot mode happen once per show.
        if (_startBotTimer > -0.5f)
        {
            _startBotTimer -= Time.deltaTime;

            if (_startBotTimer < 0)
            {
                Matchmaker.Instance.Disconnect();

                UNetComponent uNetComponent = TheGame.GetComponent<UNetComponent>();
                if (uNetComponent != null)
                {
                    CmdNet.UNetLoginService loginService = uNetComponent.GetLoginService();
                    loginService.StopFindGame();
                }

                StartCoroutine(RunBotMode());
                _startBotTimer = -1f;
            }
        }
    }

    IEnumerator RunBotMode()
    {
        yield return new WaitForSeconds(5);

        StartBotMode();
    }

    void Rotation()
    {
        if (ImageWaitingCombat == null) return;

        // The image turns at 10 degrees per second by lowering its z angle, about 0.17 degrees per
        // frame at 60 frames per second.
        float angle = Time.deltaTime * 10.0f;
        Vector3 vec = ImageWaitingCombat.transform.eulerAngles;
        vec.z += angle * -1f;
        ImageWaitingCombat.transform.eulerAngles = vec;
    }
}
