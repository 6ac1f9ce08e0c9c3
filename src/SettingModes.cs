/*
 * Declares the setting enums for highlight mode, handling of the original panel, and order value
 * mode.
 */
namespace StorageVision
{
    public enum HighlightMode
    {
        LookedAt,
        OrderTarget,
        Both
    }

    public enum OriginalPanelMode
    {
        MoveToCenter,
        Hide,
        Keep
    }

    public enum OrderValueMode
    {
        Payout,
        Market,
        ShelfPrice,
        All
    }
}
