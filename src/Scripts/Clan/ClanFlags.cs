using CmdNet;
using UnityEngine;
using UnityEngine.UI;

namespace Farm
{
    /// <summary>
    /// Runs in edit mode, so the component's callbacks also execute in the editor. Set loads six
    /// flag layers from ResStorage by the model's sprite names, colors them from the model, sizes
    /// each to its sprite and nudges the frame by its number. Refresh pulls the current model, and
    /// Get returns the last one shown; the serialized Color fields feed only SetColor.
    /// </summary>
    [ExecuteInEditMode]
    public class ClanFlags : MonoBehaviour
    {
        public Image ImageMask;
        public Image ImageBackground;
        public Image ImagePatern;
        public Image ImageLogo;
        public Image ImageEmblem;
        public Image ImageFrame;

        public Color ColorBackground;
        public Color ColorPatern;
        public Color ColorLogo;
        public Color ColorFrame;


        public BtnComponent SelectButton;

        private ClanFlagModel _clanFlagModel;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        void SetColor()
        {
            ImageBackground.color = ColorBackground;
            ImagePatern.color = ColorPatern;
            // Logo and emblem always share one color.
            ImageLogo.color = ImageEmblem.color = ColorLogo;
            ImageFrame.color = ColorFrame;
        }

        public void Refresh()
        {
            _clanFlagModel = CmdNet.ClanFlagModel.Get();
            Set(_clanFlagModel);
        }

        public void Set(ClanFlagModel clanFlagModel)
        {
            // A null model leaves the images and the stored model unchanged.
            if (clanFlagModel == null)
                return;


            ImageMask.sprite = ResStorage.GetSprite(clanFlagModel.spriteMask);
            ImageBackground.sprite = ResStorage.GetSprite(clanFlagModel.spriteBackground);
            ImagePatern.sprite = ResStorage.GetSprite(clanFlagModel.spritePatern);
            ImageEmblem.sprite = ResStorage.GetSprite(clanFlagModel.spriteEmblem);
            ImageLogo.sprite = ResStorage.GetSprite(clanFlagModel.spriteLogo);
            ImageFrame.sprite = ResStorage.GetSprite(clanFlagModel.spriteFrame);

            ImageBackground.color = (Color) clanFlagModel.colorBackground.Color;
            // Here the frame takes the logo color, unlike SetColor, which gives it ColorFrame.
            ImageLogo.color = ImageEmblem.color = ImageFrame.color = (Color) clanFlagModel.colorLogo.Color;
            ImagePatern.color = (Color) clanFlagModel.colorPatern.Color;

            // Native size is applied after the sprite swap so each image matches its new sprite's
            // pixel size.
            ImageMask.SetNativeSize();
            ImageBackground.SetNativeSize();
            ImagePatern.SetNativeSize();
            ImageEmblem.SetNativeSize();
            ImageLogo.SetNativeSize();
            ImageFrame.SetNativeSize();

            // The frame sprite name is read as a number, with -1 when it does not parse. Frame "4"
            // moves the frame up 6, "2" moves it up 4, "3", "5" and "6" center it, and any other
            // value keeps its current position.
            int frame = Helper.Parse(clanFlagModel.spriteFrame, -1);
            if (frame == 3 || frame == 5 || frame == 6)
            {
                ImageFrame.GetComponent<RectTransform>().localPosition = new Vector3(0, 0, 0);
            }
            if (frame == 2)
            {
                ImageFrame.GetComponent<RectTransform>().localPosition = new Vector3(0, 4, 0);
            }
            if (frame == 4)
            {
                ImageFrame.GetComponent<RectTransform>().localPosition = new Vector3(0, 6, 0);
            }
            // The model is stored only after everything is applied, so Get returns the flag
            // currently shown.
            _clanFlagModel = clanFlagModel;
        }

        public ClanFlagModel Get()
        {
            return _clanFlagModel;
        }
    }
}
