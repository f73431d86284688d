/*
 * Two fixed event names, each string equal to its property name.
 */
namespace IxvoTia;

public static class NotificationAppStoreObserver
{
    public static string subscriptionStateDidChange => "subscriptionStateDidChange";
    public static string productsDidLoad => "productsDidLoad";
}
