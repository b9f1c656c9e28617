/*
 * Signature for ribbon popup events, which pass only the sender.
 */
namespace mRibbon
{
    public delegate void RibbonPopupEventHandler(object sender);
}
