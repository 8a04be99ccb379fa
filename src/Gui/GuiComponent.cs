namespace Gui
{
    /// <summary>
    /// A counter widget on the HUD (gold, diamonds, experience ...) that GuiScene reaches by name.
    /// </summary>
    public interface GuiComponent
    {
        void Add(int count);

        void Init(int count);

        void Refresh();

        void ShowWindow();
    }
}
