/*
 * Hosts a RadioControl built from the given options, centered and 32.s() narrower than the cell,
 * and forwards selection changes to the controller once one is set.
 */
namespace IxvoTia;

public class VoiceTabCell : VoiceCell
{
    public VoiceLanguageController? controller;
    public readonly RadioControl radioControl;

    public VoiceTabCell(IReadOnlyList<string> options)
    {
        radioControl = new RadioControl(options);

        this.backgroundColor = ColorAcheron.clear;
        this.addSubview(radioControl);

        radioControl.onSelectionChanged = option => controller?.onOptionChanged(option);
    }

    public override void layoutSubviews()
    {
        base.layoutSubviews();
        radioControl.center(0, 0, this.width - 32.s(), 34.s());
    }
}
