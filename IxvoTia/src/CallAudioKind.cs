/*
 * Call audio kinds: hold audio or background audio, with hold as zero.
 */
namespace IxvoTia;

public enum CallAudioKind
{
    hold = 0,
    background = 1,
}
