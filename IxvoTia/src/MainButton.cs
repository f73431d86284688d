/*
 * A button showing a centered Send image; a click runs every action given to addAction, in the
 * order added.
 */
using System;
using System.Collections.Generic;
using Microsoft.UI.Xaml.Automation;
using Microsoft.UI.Xaml.Controls;
using Acheron;

namespace IxvoTia;

public class MainButton: AEView
{
    public readonly ImageView imageView;
    readonly List<Action> actions;
    public bool isEnabled {
        get => enabledValue;
        set
        {
            enabledValue = value;
            // Only hit testing changes, so a disabled button ignores clicks but looks the same.
            IsHitTestVisible = value;
        }
    }
    bool enabledValue;

    public MainButton()
    {
        imageView = new ImageView(Acheron.Image.named("Send")) { contentMode = ImageView.ContentMode.scaleAspectFill };
        actions = [];
        enabledValue = true;
        addSubview(imageView);
        AutomationProperties.SetName(this, "Send".localized);
        // One handler runs the list, so actions added later still run without a new registration.
        ViewAcheron.addAction(this, () => {
            foreach (var a in actions) {
                a();
            }
        });
    }

    public void addAction(Action action)
    {
        actions.Add(action);
    }

    public override void layoutSubviews()
    {
        imageView.center(0, 0, 26.s(), 26.s());
    }
}
