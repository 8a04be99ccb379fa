/*
 * Reward window for a player's rating place. Refresh fills in the reward name, icon and text,
 * clears the promo code field and stacks the scroll elements. The send button passes the typed
 * code to a command, and the send panel shows only when the field holds at least five characters.
 */
using UnityEngine;
using UnityEngine.UI;
using CmdNet;
using theGame;

public class RatingWindowsReward : MonoBehaviour
{
    [SerializeField]
    private ScrollRect _scrollRectContent;
    [SerializeField]
    private RectTransform _constentSize;
    [SerializeField]
    private RectTransform[] _elementToScroll;

    [SerializeField]
    private GameObject _buttonSendPromoCode;
    [SerializeField]
    private InputField _inputFieldPromoCode;
    [SerializeField]
    private BtnComponent _btnSendPromocode;
    [SerializeField]
    private BtnComponent _btnWWWSite;

    [SerializeField]
    private Text _nameReward;
    [SerializeField]
    private Text _textForReward;
    [SerializeField]
    private Image _iconReward;

    [SerializeField]
    private float _spaceToElement = 20;

    private void Awake()
    {
        _btnSendPromocode.OnClickAction = ()=> 
        {
            new CmdSendUserRatingKey(_inputFieldPromoCode.text).DoIt();
        };

        _btnWWWSite.OnClickAction = () =>
        {
            var url = "http://ya.ru/";
            Application.OpenURL(url);
        };

        // Runs for each typed character; returning '\0' drops it.
        _inputFieldPromoCode.onValidateInput = OnValidateInput;
    }

    private char OnValidateInput(string text, int charIndex, char addedChar)
    {
        int numberCount = 0;
        int noneNumberCount = 0;
        
        var textTotal = text + addedChar;
        for (int i = 0; i < textTotal.Length; i++)
        {
            var symbol = textTotal[i];
            if (IsNumber(symbol))
                numberCount ++;
            else
                noneNumberCount ++;
        }

        // At most four digits and one other character are accepted, so five characters is the
        // longest code. For example, "1234A" passes and shows the button, while a fifth digit is
        // rejected.
        if (noneNumberCount > 1 ||numberCount >4)
        {
            addedChar = '\0';
        }
        else if (textTotal.Length >= 5)
        {
            _buttonSendPromoCode.SetActive(true);
        }
        else
        {
            _buttonSendPromoCode.SetActive(false);
        }
        

        return addedChar;
    }

    bool IsNumber(char symbol)
    {
        int result = 0;

        // True when the one-character string parses as an int.
        if (int.TryParse(symbol.ToString(),out result))
        {
            return true;
        }
        return false;
    }

    void Update()
    {
        if (_elementToScroll.Length > 0)
        {
            // Layout is redone each frame, but only once the first element has a positive height.
            if (_elementToScroll[0].sizeDelta.y > 0)
            {
                RefreshPositionElementAndSizeContentSize();
            }
        }

        // Checked every frame so the button follows the field's current length.
        if (_inputFieldPromoCode.text.Length >= 5)
        {
            _buttonSendPromoCode.SetActive(true);
        }
        else
        {
            _buttonSendPromoCode.SetActive(false);
        }
    }
	
    public void Refresh(string nameReward,int positionPlayer,string iconReward = "")
    {
        _scrollRectContent.verticalNormalizedPosition = 1.0f;
        _inputFieldPromoCode.text = string.Empty;
        _buttonSendPromoCode.SetActive(false);
        _textForReward.text = utils.Lang.Get("i_prize_info1", positionPlayer, utils.Lang.Get(nameReward));

        _nameReward.text = utils.Lang.Get(nameReward);
        _iconReward.sprite = ResStorage.GetSprite(iconReward);
        _iconReward.SetNativeSize();

        RefreshPositionElementAndSizeContentSize();
    }


    public void RefreshPositionElementAndSizeContentSize()
    {
        float pixelsCount = 0;

        for (int i = 0; i < _elementToScroll.Length; i++)
        {
            // Inactive elements take no space.
            if (_elementToScroll[i].gameObject.activeSelf == false)
            {
                continue;
            }
            _elementToScroll[i].localPosition = new Vector3(_elementToScroll[i].localPosition.x, -pixelsCount, 0);
            // Heights of 100 and 50 with a gap of 20 place the second element at -120 and make the
            // content 190 high, trailing gap included.
            pixelsCount += _elementToScroll[i].sizeDelta.y + _spaceToElement;
        }

        _constentSize.sizeDelta = new Vector2(_constentSize.sizeDelta.x, pixelsCount);
    }
}
