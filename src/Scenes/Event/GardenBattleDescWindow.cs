namespace Scenes.Event
{
    /// <summary>
    /// Describes the garden battle event; it behaves like any event description window.
    /// </summary>
    public class GardenBattleDescWindow : EventDescWindow
    {
    }
}
