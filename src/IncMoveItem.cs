using UnityEngine.UI;

/// <summary>
/// The extra-moves stone on the board, showing how many moves it gives (e.g. "+5").
/// </summary>
public class IncMoveItem : ExtMonoBeh
{
    private Text _count;

    private void Awake()
    {
        _count = GetComponentInChildren<Text>(true);
    }

    public void Setup(int moves)
    {
        _count.text = "+" + moves;
    }
}
