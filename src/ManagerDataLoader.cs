/*
 * Runs the loading screen and fills a progress image as each stage completes. If DataStorage is
 * not yet loaded, LoadData waits for a loading mode, loads static data, the user, the store and
 * art, and then logs in or ends locally. If it is already loaded, LoadScene goes straight to the
 * scene load. After login, AutorizationComplete, LoadUserData and LoadUserDecoration run in turn
 * and end in EndLoadData. Fetch errors fall back to the same end through LoadLocalSave, while a
 * login error or an outdated client shows a window and stops. EndLoadScene starts the async load,
 * whose progress Update maps onto 90–100%.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using utils;
using CmdNet;

public class ManagerDataLoader : MonoBehaviour
{

    public Image ImageLoadingSlider;
    public Text TextTips;
    public GameObject ChooseLoadingMode;

    /// <summary>
    /// Set when a local save was loaded, so after login the server data fetch is skipped.
    /// </summary>
    bool _loadingGame = false;
    AsyncOperation _async = null;

    /// <summary>
    /// -1 means no mode chosen yet; LoadData polls until a button method or Start sets 0, 1 or 2.
    /// </summary>
    int _loadingMode = -1;

    void Start()
    {
        // The mode chooser is shown only in non-publishing builds before data is loaded.
        ChooseLoadingMode.SetActive(!theGame.Startup.PublishingBuild && !DataStorage.Loaded);

        // Publishing builds and the "m3_editor" target skip the chooser by fixing mode 0.
        if (theGame.Startup.PublishingBuild || theGame.Startup.LoadLevelAfterAuth == "m3_editor")
        {
            _loadingMode = 0;
        }

        TextTips.text = string.Empty;
        if (!DataStorage.Loaded)
        {
            StartCoroutine(LoadData());
            theGame.SenderAnalyticComponent.Send("system", "Start", "Game", true);
        }
        else
        {
            StartCoroutine(LoadScene());
        }

        theGame.SenderAnalyticComponent.Send("system", "first", "active game", false);
    }

    public void LoadDeviceUser()
    {
        _loadingMode = 0;
    }


    public void LoadHilevelUser()
    {
        _loadingMode = 1;
    }

    public void LoadLowlevelUser()
    {
        _loadingMode = 2;
    }

    IEnumerator LoadData()
    {
        SetPercentToSlider(0);

        // Polls every 0.05 s until a mode is set.
        while (_loadingMode < 0)
        {
            yield return new WaitForSeconds(0.05f);
        }
        ChooseLoadingMode.SetActive(false);

        SetPercentToSlider(10);
        yield return new WaitForSeconds(0.01f);
        DataStorage.LoadStatic();
        // Load runs only once LoadStatic reports a LoadingState above 0.
        yield return new WaitUntil(() => DataStorage.LoadingState > 0);

        DataStorage.Load();

        // Random.Range with ints excludes the maximum, so this yields 1 to 20.
        TextTips.text = Lang.Get("tip" + (Random.Range(0,20) + 1));
        SetPercentToSlider(20);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 20% game", false);
        yield return new WaitForSeconds(0.01f);
        DataStorage.CreateUser();

        // Any mode other than 0 makes the user read-only.
        DataStorage.User.ReadOnly = _loadingMode > 0;

        DataLoader.InitInaps();
        SetPercentToSlider(30);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 30% game", false);
        yield return new WaitForSeconds(0.01f);

        DataLoader.Instance.LoadArt();
        SetPercentToSlider(40);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 40% game", false);
        yield return new WaitForSeconds(0.01f);

        // The local save is tried only in mode 0, and LoadLocalSave runs only if CheckLoadSave
        // passes.
        if (_loadingMode == 0 && DataStorage.CheckLoadSave() && DataStorage.LoadLocalSave())
        {
            _loadingGame = true;
        }

        // Without authentication, loading ends directly on local data.
        if (theGame.Startup.AuthIsNeeded)
        {
            Net.ResetUrls();
            new CmdNet.CmdLogin().Run(_loadingMode, AutorizationComplete, AutorizationError);
        }
        else
        {
            Debug.Log("Local Load Save");
            EndLoadData();
        }
    }

    IEnumerator LoadScene()
    {
        SetPercentToSlider(10);
        yield return new WaitForSeconds(0.1f);
        EndLoadScene();
    }


    void Update()
    {
        if (_async != null)
        {
            // Example: progress 0.5 gives 90 + 5 = 95%.
            SetPercentToSlider(90 + Mathf.RoundToInt(_async.progress * 10));
        }
    }

    void AutorizationComplete(string data)
    {
        SetPercentToSlider(50);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 50% game, and Autorization Complete", false);

        UserLoginModel model = JsonUtility.FromJson<UserLoginModel>(data);

        Debug.Log("userId := " + model.userId);
        DataStorage.User.UserId = model.userId;

        // The server sends this flag as text, so it is compared with the string "true".
        if (model.newUser == "true")
        {
            DataStorage.User.NewGame();
        }

        // The return stops the loading chain here; the bar stays at 50%.
        if (model.latestClientVersion > DataStorage.User.LatesVersionClient)
        {
            OldVersionClientWnd.CreateWindow(TextTips.gameObject.transform.parent);
            return;
        }

        if (theGame.TheGame.GetComponent<theGame.RatingManager>() != null)
        {
            theGame.TheGame.GetComponent<theGame.RatingManager>().StartWork();
        }

        if (_loadingGame)
        {
            EndLoadData();
        }
        else
        {
            new CmdNet.CmdGetUserData().Run(LoadUserData, ErrorLoadData);
        }
    }

    void AutorizationError(System.Collections.Generic.List<int> data)
    {
        LostConnectionWnd.CreateWindow(TextTips.gameObject.transform.parent, "i_autorization_error", true);
    }

    void LoadUserData(string data)
    {
        SetPercentToSlider(60);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 60% game, and load user data", false);

        Debug.Log("Loading ");
        // A result of -1 skips the decoration request and ends loading at once.
        if (DataStorage.User.SetUserDataModel(data) == -1)
        {
            EndLoadData();
            return;
        }
        new CmdNet.CmdGetUserDecoration().Run(LoadUserDecoration, ErrorLoadData);
    }

    void LoadUserDecoration(string data)
    {
        SetPercentToSlider(70);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 70% game, and load user decoration", false);
        // An empty decoration response takes the same local fallback as a request error.
        if (string.IsNullOrEmpty(data))
        {
            LoadLocalSave();
            return;
        }

        DataStorage.User.SetDecorationModel(data);
        EndLoadData();
    }

    void ErrorLoadData(System.Collections.Generic.List<int> errors)
    {
        foreach (int err in errors)
        {
            Debug.Log("error code := " + err);
        }
        LoadLocalSave();
    }

    void LoadLocalSave()
    {
        Debug.Log("Local Load Save");
        EndLoadData();
    }

    void EndLoadScene()
    {
        theGame.TimeSendAnalytic.Send(AnaliticsCategory.system, AnaliticModelStartGame.Get());

        SetPercentToSlider(90);
        theGame.SenderAnalyticComponent.Send("system", "first", "load 90% game, and go tutorial comix", false);
        if (DataStorage.User.TutorPos.Phase == TutorPhase.none)
        {
            theGame.Startup.TutorPhase = TutorPhase.Complete;
        }
        // The scene load starts only for the editor target or outside the main tutorial; otherwise
        // _async stays null and the bar rests at 90%.
        if (theGame.Startup.LoadLevelAfterAuth == "m3_editor" || !Tutorial.Instance.IsMainTutorial)
        {
            _async = SceneManager.LoadSceneAsync(theGame.Startup.LoadLevelAfterAuth);
        }


    }

    void EndLoadData()
    {
        // If verification fails, the user is reset with NewGame. Setting Loaded means a later
        // Start takes the LoadScene path.
        DataStorage.ValidationInformation();
        if (!DataStorage.User.VereficationLoadingData())
        {
            DataStorage.User.NewGame();
        }
        DataStorage.Loaded = true;
        EndLoadScene();
    }


    void SetPercentToSlider(int percent)
    {
        // Maps 0–100 onto fillAmount 0–1, e.g. 40 becomes 0.4.
        ImageLoadingSlider.fillAmount = percent / 100f;
    }
}
