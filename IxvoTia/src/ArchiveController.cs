/*
 * Holds only a nullable back reference, vc, to its ArchiveViewController.
 */
namespace IxvoTia;

using Acheron;

#nullable enable

public
class ArchiveController
{
    public ArchiveViewController? vc;

    public
    ArchiveController()
    {
    }
}
