/*
 * A dictation button showing a microphone icon; its single tap handler runs every action
 * registered through addAction, in the order they were added.
 */
using System;
using System.Collections.Generic;
using Acheron;

namespace IxvoTia;

public class AltButton : AEView
{
    public readonly ImageView imageView;
    readonly List<Action> actions;

    public AltButton()
    {
        imageView = new ImageView(ImageDaltalia.daltalia("mic.fill"))
        {
            contentMode = ImageView.ContentMode.scaleAspectFit
        };
        actions = [];

        this.addSubview(imageView);
        Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(this, "Dictate".localized);

        // One handler is attached once, and later-added actions are picked up because it reads the
        // list at tap time.
        ViewAcheron.addAction(this, () =>
        {
            foreach (var action in actions) action();
        });
    }

    public void addAction(Action action)
    {
        actions.Add(action);
    }

    public override void layoutSubviews()
    {
        imageView.tintColor = Theme.textButton;
        imageView.center(0, 0, 16.0.s(), 18.0.s());
    }
}
