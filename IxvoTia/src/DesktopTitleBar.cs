/*
 * Builds the window title bar from a tinted logo, a title label, two panel toggles wired to the
 * dashboard, and a More button that opens a command menu with keyboard shortcuts. Colors come from
 * Theme and are applied again whenever the theme changes. layoutSubviews then places the left
 * items from the bar's leading inset and the right items from its trailing inset.
 */
using Acheron;
using Microsoft.UI.Xaml.Input;
using Windows.Foundation;
using Windows.UI;

namespace IxvoTia;

public class DesktopTitleBar : AETitleBar
{
    private readonly DashboardViewController dashboard;
    private readonly ImageView logo;
    private readonly Label titleLabel;
    private readonly Button assistantsButton;
    private readonly Button detailsButton;
    private readonly Button moreButton;

    public DesktopTitleBar(DashboardViewController dashboard)
    {
        this.dashboard = dashboard;
        logo = new ImageView(Image.named("LogoOnly")?.withRenderingMode(true)) { contentMode = ImageView.ContentMode.scaleAspectFit };
        titleLabel = new Label(null, "Mitra");
        assistantsButton = new Button("\uE90C", "Assistants".localized, dashboard.toggleAssistantsPanel);
        detailsButton = new Button("\uE90D", "Today".localized, dashboard.toggleInspectorPanel);
        moreButton = new Button("\uE712", "More".localized, presentMenu);
        addSubview(logo);
        addSubview(titleLabel);
        addSubview(assistantsButton);
        addSubview(detailsButton);
        addSubview(moreButton);
        colorSubviews();
        // Coloring runs once here and again on each theme change, so the bar follows theme
        // switches without being rebuilt.
        ActualThemeChanged += (_, _) => colorSubviews();
    }

    public bool showsPanelButtons
    {
        // Write-only. It hides or shows both panel toggles together and leaves the logo, title and
        // More button as they are.
        set
        {
            assistantsButton.isHidden = !value;
            detailsButton.isHidden = !value;
        }
    }

    private void colorSubviews()
    {
        backgroundColor = Theme.backPopup;
        logo.tintColor = Theme.textTitle;
        assistantsButton.tintColor = Theme.textTitle;
        detailsButton.tintColor = Theme.textTitle;
        moreButton.tintColor = Theme.textTitle;
        captionColor = Theme.textTitle;
        // The title label's pen, which carries its color, is built in layoutSubviews, so a layout
        // pass is requested for the label to pick up the new theme.
        setNeedsLayout();
    }

    private void presentMenu()
    {
        new Menu()
            .add("New Assistant".localized, () =>
            {
                dashboard.activate(ShellSection.chat);
                dashboard.chatViewController?.chatListVC.createAssistant();
            }, shortcut: "Ctrl+N")
            .add("Export Transcript…".localized, MacTranscriptExport.exportCurrentThread, shortcut: "Ctrl+Shift+E")
            .addSeparator()
            .add("Chat".localized, () => dashboard.activate(ShellSection.chat), shortcut: "Ctrl+1")
            .add("Home".localized, () => dashboard.activate(ShellSection.home), shortcut: "Ctrl+2")
            .add("Calls".localized, () => dashboard.activate(ShellSection.activity), shortcut: "Ctrl+3")
            .add("Show Assistants".localized, dashboard.searchAssistants, shortcut: "Ctrl+L")
            .addSeparator()
            .add("Settings".localized + "…", () => dashboard.activate(ShellSection.settings), shortcut: "Ctrl+,")
            .present(moreButton);
    }

    public override void layoutSubviews()
    {
        titleLabel.pen = new Pen(FontDaltalia.regular(12 * Units.S), Theme.textTitle);
        // Left cluster, in scaled units measured from leadingInset: the logo spans 16 to 32, the
        // title 40 to 96 and the Assistants toggle 100 to 140, leaving gaps of 8 and 4.
        logo.left(leadingInset + Units.s(16), 0, Units.s(16), Units.s(16));
        titleLabel.left(leadingInset + Units.s(40), 0, Units.s(56), Units.s(20));
        assistantsButton.left(leadingInset + Units.s(100), 0, Units.s(40), Units.s(32));
        // Right cluster, measured in from trailingInset: More sits 8 to 48 units from the edge and
        // Today 52 to 92, with a 4-unit gap between them.
        moreButton.right(-trailingInset - Units.s(8), 0, Units.s(40), Units.s(32));
        detailsButton.right(-trailingInset - Units.s(52), 0, Units.s(40), Units.s(32));
    }
}
