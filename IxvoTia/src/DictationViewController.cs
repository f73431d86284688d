/*
 * Sets up a dictation screen: on load it links its controller back to itself, paints a black
 * background and adds a plain table with 56-unit rows.
 */
using System.Net.Http;
using Acheron;
using Microsoft.UI.Xaml;

namespace IxvoTia
{
    public class DictationViewController : AEViewController
    {
        public readonly DictationController controller = new();
        public readonly AETableView tableView = new AETableView(AETableView.Style.plain);

        public override void viewDidLoad()
        {
            base.viewDidLoad();
            controller.vc = this;
            view.backgroundColor = ColorAcheron.black;
            tableView.rowHeight = Units.s(56);
            view.addSubview(tableView);
        }
    }
}
