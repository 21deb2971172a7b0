/*
 * Numbers the close, left and right buttons of a two-button popup, starting from one.
 */
namespace MasterLink.Entities.Enums;

public enum PopupTwiceButtons
{
    CloseButton = 1,
    LeftButton,
    RightButton
}
