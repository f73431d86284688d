/*
 * Holds a reference back to its dictation screen, set on load.
 */
using System.Net.Http;

namespace IxvoTia
{
    public class DictationController
    {
        public DictationViewController vc;
    }
}
