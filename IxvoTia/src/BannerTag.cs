/*
 * Integer tags for banners, each distinct and ranging from 9995 to 9999.
 */
using System;

namespace IxvoTia;

public static class BannerTag
{
    public const Int32 copiedAssistant = 9998;
    public const Int32 copiedLink = 9995;
    public const Int32 copiedUser = 9997;
    public const Int32 feedbackAssistant = 9999;
    public const Int32 tapbackFailed = 9996;
}
