/*
 * Lets the player pick a clan flag and rename the clan. Each flag choice button copies its flag
 * onto the main flag. The refresh button reseeds Unity's random generator and refreshes every flag
 * choice. Renaming takes two steps: the rename button checks the rename cost through NotEnoughWnd
 * and reveals the input field, then the accept button pays the cost and shows the typed name.
 * RefreshUserData puts the view back to showing the name instead of the input field.
 */
using UnityEngine;
using UnityEngine.UI;
using theGame;
using Farm;

namespace Farm
{
    public class ClanRenameWnd : GuiScreen
    {
        public GameObject RootInputField;
        public GameObject RootNameClan;

        public ClanFlags MainFlag;
        public BtnComponent ButtonRefreshFlags;
        public BtnComponent ButtonRename;
        public BtnComponent ButtonAcceptRename;

        public Text NameClan;
        public Text PriceRefreshFlags;
        public Text PriceRenameClan;

        public InputField RenameNameClan;

        public ClanFlags[] ClanFlages;

        public void Start()
        {
            OnStart();
        }

        protected override void OnStart()
        {
            base.OnStart();

            foreach (ClanFlags flag in ClanFlages)
            {
                flag.SelectButton.OnClickActionGameObject = OnClickFlagSelectionButton;
            }

            ButtonRefreshFlags.OnClickAction = () =>
            {
                // The generator is seeded from the frame time and then reseeded with a value drawn
                // from that seed, so the flags are refreshed from one of the seeds 0 to 99.
                Random.InitState((int)(Time.deltaTime * 10000000f));
                Random.InitState(Random.Range(0, 100));
                foreach (ClanFlags flag in ClanFlages)
                {
                    flag.Refresh();
                }
            };

            ButtonRename.OnClickAction = () =>
            {
                // ShowForPrice returns false when the player already has the rename cost, and
                // BuyRename then runs at once; otherwise BuyRename is left to the first callback
                // passed here, and the second callback hides this window.
                var hasNot = NotEnoughWnd.ShowForPrice(DataStorage.Constants.RenameCost.GetDbRes(), () =>
                {
                    BuyRename();
                }, () => { OnHideWindow(); });

                if (hasNot == false)
                {
                    BuyRename();
                }
            };

            ButtonAcceptRename.OnClickAction = () =>
            {
                // Names of zero or one character are ignored, and nothing is paid for them.
                if (RenameNameClan.text.Length <= 1) return;

                DataStorage.User.PayRes(DataStorage.Constants.RenameCost.GetDbRes());

                NameClan.text = RenameNameClan.text;

                RefreshUserData();
            };

            RefreshUserData();
		}

        public override void OnShow()
        {
            base.OnShow();
            RefreshUserData();
        }

        private void OnHideWindow()
        {
            OnHide();
        }

        void OnClickFlagSelectionButton(GameObject go)
        {
            // The clicked object is a choice's select button; its parent carries the ClanFlags
            // whose value is copied to MainFlag.
            MainFlag.Set(go.transform.parent.GetComponent<ClanFlags>().Get());
        }

        void BuyRename()
        {
            RootInputField.SetActive(true);
            RootNameClan.SetActive(false);

            RenameNameClan.text = string.Empty;
            // The field is cleared first, and the prompt is then written straight into the
            // displayed text component.
            RenameNameClan.textComponent.text = utils.Lang.Get("i_insert_name");

            RenameNameClan.ActivateInputField();
        }

        void RefreshUserData()
        {
            // Leaves rename mode: the input is emptied and the name view is shown again, which is
            // also how the screen looks on start and on each show.
            RenameNameClan.text = string.Empty;
            RenameNameClan.textComponent.text = utils.Lang.Get("i_insert_name");

            RootInputField.SetActive(false);
            RootNameClan.SetActive(true);
        }

        void Update()
        {
        }
    }
}
