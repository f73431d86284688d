/*
 * Keyboard accessory contract: a field, a height, a reload, and sync with another accessory.
 */
namespace IxvoTia;

public interface KeyboardDanceAccessory
{
    KeyboardField danceField { get; }
    double danceHeight { get; }
    void reloadDanceHeight();
    void danceSync(KeyboardDanceAccessory other);
}
