/*
 * Keeps one program-wide static flag, which stays false until some code sets it.
 */
namespace Acheron;

public static class Microphone
{
    public static bool blocked;
}
