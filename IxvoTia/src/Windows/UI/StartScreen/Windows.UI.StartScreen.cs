/*
 * Jump list system groups: none, frequent or recent, with none as zero.
 */
namespace Windows.UI.StartScreen
{
    public enum JumpListSystemGroupKind
    {
        None = 0,
        Frequent = 1,
        Recent = 2
    }
}
