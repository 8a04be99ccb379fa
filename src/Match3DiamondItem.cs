/*
 * Diamond counter on the match-3 screen. On Start it reads the user's diamond resource, registers
 * its image as the "diamond" effect target, and registers itself as the "diamond_bar" GUI
 * component. Add raises the shown count and shows the root object for two seconds.
 */
using UnityEngine;
using theGame;
using UnityEngine.UI;
using Gui;
using utils;

public class Match3DiamondItem : ExtMonoBeh, GuiComponent
{
    private int _diamond; 
    public Image ImageDiamond;
    public Text DiamondValueText;
    public GameObject RootDiamond;

  
    private bool _addNewExp = false;
    private float _timeDisableAll = 0f;

    private bool IsTimerToShow;
    private float TimerToHide;

    void Start()
    {
        _diamond = DataStorage.User.GetRes("diamond").Val;
        ManagerGameElementsForEffect eff = theGame. TheGame.GetComponent<ManagerGameElementsForEffect>();
        GameElementInformation expEl = new GameElementInformation() { ImagePtr = ImageDiamond };
       
        eff.Add("diamond", expEl);
        GuiScene sc = TheGame.GetComponent<GuiScene>();
        sc.AddGuiComponent("diamond_bar", this);


        SetData();
     
    }

    void Update()
    {
        // Runs every frame, so the shown count follows the stored count whenever the stored count
        // drops.
        Check();
        if (IsTimerToShow)
        {
            
            TimerToHide -= Time.deltaTime;
            if (TimerToHide < 0f)
            {
                IsTimerToShow = false;
                TimerToHide = 0f;
                RootDiamond.SetActive(false);
            }

        }
       
    }

    /// <summary>
    /// With 10 shown, Add(5) shows 15, and the root hides about two seconds later.
    /// </summary>
    public void Add(int count )
    {
        _diamond += count;
        SetData();
        IsTimerToShow = true;
        TimerToHide = 2f;
        RootDiamond.SetActive(true);
    }


    public void Init(int count)
    {
     
    }

    /// <summary>
    /// Only lowers the shown value. An amount added through Add stays visible above the stored
    /// amount until Refresh rereads it.
    /// </summary>
    private void Check()
    {
        int exp1 = DataStorage.User.GetRes("diamond").Val;
        if (exp1 < _diamond) _diamond = exp1;
        SetData();
    }

    private void SetData()
    {
        DiamondValueText.text = _diamond.ToString();
    }


    public void Refresh()
    {
        _diamond = DataStorage.User.GetRes("diamond").Val; 
        SetData();
    }

    public void ShowWindow()
    {
    }

   
}
