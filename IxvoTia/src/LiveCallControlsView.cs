/*
 * A panel of six call control buttons whose visibility, captions and layout change with the call
 * context. Voip shows three buttons in one row (More, Mute, End), and in this context the Add slot
 * opens a menu of upload and add-person actions. Modal shows all six buttons in two rows of three.
 * Taps are forwarded to an optional controller. Status strings decide which buttons are enabled,
 * and updateState swaps the icons, captions and tints of the mute, join and audio toggles.
 * Changing context reruns updateVisibility, and requiredHeight tells the host how tall the panel
 * will lay itself out.
 */
using System;
using Acheron;

namespace IxvoTia
{
    public class LiveCallControlsView : AEView
    {
        /// <summary>
        /// May be unset. Every tap and menu action goes through ?., so taps do nothing until a
        /// controller is assigned, and controller flags read as false.
        /// </summary>
        public LiveCallController controller;
        public readonly LiveCallControlButton audioButton;
        public readonly LiveCallControlButton joinButton;
        public readonly LiveCallControlButton muteButton;
        public readonly LiveCallControlButton addButton;
        public readonly LiveCallControlButton endButton;
        public readonly LiveCallControlButton keypadButton;
        /// <summary>
        /// Non-null only after updateVisibility has run the Voip case; the Modal case clears it so
        /// the Add tap calls onAddTapped.
        /// </summary>
        Menu moreMenu;

        LiveCallContext _context = LiveCallContext.voip;
        public LiveCallContext context
        {
            get => _context;
            set
            {
                // Every assignment reruns updateVisibility, even when the value is unchanged,
                // which also rebuilds the More menu in Voip.
                _context = value;
                updateVisibility();
            }
        }

        public LiveCallControlsView() : base()
        {
            // Buttons

            audioButton = new LiveCallControlButton("Audio".localized, "pwSpeaker", false);
            joinButton = new LiveCallControlButton("Join".localized, "Incoming", false);
            muteButton = new LiveCallControlButton("Mute".localized, "Mic", false);
            addButton = new LiveCallControlButton("Add".localized, "AddPerson", false);
            endButton = new LiveCallControlButton("End".localized, "Phone", true);
            keypadButton = new LiveCallControlButton("Keypad".localized, "Keypad", false);
            // End is built as the destructive variant and also gets a translucent prominent tint
            // on top of its fixed background.
            endButton.setProminentStyle(ColorMitra.mitra820000.alpha(0.8));

            addSubview(audioButton);
            addSubview(joinButton);
            addSubview(muteButton);
            addSubview(addButton);
            addSubview(endButton);
            addSubview(keypadButton);

            audioButton.button.addAction(() => { controller?.onAudioTapped(); });
            joinButton.button.addAction(() => { controller?.onJoinTapped(); });
            muteButton.button.addAction(() => { controller?.onMuteTapped(); });
            addButton.button.addAction(() => {
                // With a menu present the slot acts as More and shows the menu anchored to the
                // button; otherwise it calls the add action directly.
                if (moreMenu is Menu menu)
                    menu.present(addButton.button);
                else controller?.onAddTapped();
            });
            endButton.button.addAction(() => { controller?.onEndTapped(); });
            keypadButton.button.addAction(() => { controller?.onKeypadTapped(); });
            // Applies the initial context so hidden flags, captions and the menu match it before
            // the first layout.
            updateVisibility();
        }

        public void colorSubviews()
        {
            audioButton.colorSubviews();
            joinButton.colorSubviews();
            muteButton.colorSubviews();
            addButton.colorSubviews();
            keypadButton.colorSubviews();
            // The End button gets its fixed tint set directly rather than through colorSubviews;
            // updateVisibility then reapplies caption colors and, in Voip, rebuilds the menu.
            endButton.setProminentStyle(ColorMitra.mitra820000.alpha(0.8));
            updateVisibility();
        }

        void updateVisibility()
        {
            // Only these two contexts are handled; any other value leaves visibility and captions
            // unchanged.
            switch (context)
            {
                case LiveCallContext.Voip:
                    audioButton.setLabelColor(ColorAcheron.white);
                    keypadButton.setLabelColor(ColorAcheron.white);
                    muteButton.setLabelColor(ColorAcheron.white);
                    audioButton.isHidden = true;
                    joinButton.isHidden = true;
                    addButton.isHidden = false;
                    keypadButton.isHidden = true;
                    muteButton.isHidden = false;
                    endButton.isHidden = false;

                    // Add slot becomes More
                    addButton.updateImage("Ellipses");
                    addButton.label.text = "More".localized;
                    Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(addButton.button, addButton.label.text);
                    // The menu is built from the controller's upload flags at this moment, so
                    // callers must invoke rebuildMoreMenu again when those flags change.
                    rebuildMoreMenu();
                    break;

                case LiveCallContext.Modal:
                    audioButton.setLabelColor(Theme.textTitle);
                    keypadButton.setLabelColor(Theme.textTitle);
                    muteButton.setLabelColor(Theme.textTitle);
                    audioButton.isHidden = false;
                    joinButton.isHidden = false;
                    muteButton.isHidden = false;
                    addButton.isHidden = false;
                    endButton.isHidden = false;
                    keypadButton.isHidden = false;
                    addButton.updateImage("AddPerson");
                    addButton.label.text = "Add".localized;
                    Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(addButton.button, addButton.label.text);
                    moreMenu = null;
                    break;
            }
        }

        public void rebuildMoreMenu()
        {
            // Does nothing outside Voip. Each item whose upload is running gets an "Uploading"
            // title and true as the final argument; the Person item always passes false.
            if (context is not LiveCallContext.Voip) return;
            var isUploadingFiles = controller?.isUploadingFiles ?? false;
            var isUploadingPhotos = controller?.isUploadingPhotos ?? false;
            var isUploadingCamera = controller?.isUploadingCamera ?? false;
            moreMenu = new Menu()
                .add(isUploadingCamera ? "Uploading Photo...".localized : "Camera".localized, () => controller?.onCameraTapped(), "\uE722", false, isUploadingCamera)
                .add(isUploadingPhotos ? "Uploading Photo(s)...".localized : "Photos".localized, () => controller?.onPhotosTapped(), "\uE91B", false, isUploadingPhotos)
                .add(isUploadingFiles ? "Uploading File(s)...".localized : "Files".localized, () => controller?.onFilesTapped(), "\uE8B7", false, isUploadingFiles)
                .add("Person".localized, () => controller?.onAddTapped(), "\uE8FA", false, false);
        }

        /// <summary>
        /// Sets only availability, so a button that is in flight stays disabled even when enabled
        /// is true.
        /// </summary>
        public void setButtonsEnabled(bool enabled)
        {
            foreach (var view in new LiveCallControlButton[] { audioButton, joinButton, muteButton, addButton, endButton, keypadButton })
            {
                view.setEnabled(enabled);
            }
        }

        public void setModalButtons(string callStatus)
        {
            // Matching ignores case, and null becomes an empty string, which disables every
            // button. For example, "Ringing" gives active true and ongoing false, so only End is
            // enabled.
            var status = callStatus?.ToLowerInvariant() ?? "";
            var active = status == "pending" || status == "ringing" || status == "ongoing";
            var ongoing = status == "ongoing";
            var isSelfCall = controller?.isSelfCall ?? false;
            var isJoined = controller?.isJoined ?? false;
            // Audio is enabled only on an ongoing call not yet joined, and Join only on an ongoing
            // call that is not a self call.
            audioButton.setEnabled(ongoing && !isJoined);
            joinButton.setEnabled(ongoing && !isSelfCall);
            muteButton.setEnabled(ongoing);
            addButton.setEnabled(ongoing);
            keypadButton.setEnabled(ongoing);
            endButton.setEnabled(active);
        }

        /// <summary>
        /// Touches only the three buttons visible in Voip and leaves the hidden ones as they are.
        /// </summary>
        public void setVoipButtons(string callStatus)
        {
            var status = callStatus?.ToLowerInvariant() ?? "";
            var ongoing = status == "ongoing";
            var active = status == "pending" || status == "ringing" || status == "ongoing";
            muteButton.setEnabled(ongoing);
            addButton.setEnabled(ongoing);
            endButton.setEnabled(active);
        }

        public void updateState(bool isMuted, bool isJoined, bool isListening = false)
        {
            muteButton.updateImage(isMuted ? "Mute" : "Mic");
            // The caption wording depends on context, while the icon swap above is the same in
            // both.
            muteButton.label.text = context is LiveCallContext.Voip
                ? (isMuted ? "Unmute".localized : "Mute".localized)
                : (isMuted ? "Unmute Mitra".localized : "Mute Mitra".localized);
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(muteButton.button, muteButton.label.text);

            joinButton.updateImage(isJoined ? "Leave" : "Incoming");
            joinButton.label.text = isJoined ? "Leave".localized : "Join".localized;
            Microsoft.UI.Xaml.Automation.AutomationProperties.SetName(joinButton.button, joinButton.label.text);

            // A prominent tint marks each toggle that is active; resetStyle returns it to the
            // default glass otherwise.
            if (isMuted)
            {
                muteButton.setProminentStyle(ColorMitra.mitraSwipeArchive);
            }
            else
            {
                muteButton.resetStyle();
            }

            if (isJoined)
            {
                joinButton.setProminentStyle(ColorMitra.mitraSwipeArchive);
            }
            else
            {
                joinButton.resetStyle();
            }

            if (isListening)
            {
                audioButton.setProminentStyle(ColorMitra.mitraSwipeArchive);
            }
            else
            {
                audioButton.resetStyle();
            }
        }

        static double buttonHeight => Units.s(80);

        public override void layoutSubviews()
        {
            var margin = Units.s(24);
            // Column width: the width minus two gaps, split three ways. For example, width 300
            // with a 24-unit gap gives (300 − 48) / 3 = 84.
            var x = (width - margin * 2) / 3.0;
            switch (context)
            {
                case LiveCallContext.Voip:
                    addButton.topLeft(0, 0, x, buttonHeight);
                    // Mute sits one gap to the right of the first column, and End is pinned to the
                    // right edge, which fills the third column.
                    muteButton.topLeft(addButton.trailingEdge + margin, 0, x, buttonHeight);
                    endButton.topRight(0, 0, x, buttonHeight);
                    break;

                case LiveCallContext.Modal:
                    // The second row starts one button height plus a 16-unit gap below the top,
                    // the same gap requiredHeight adds.
                    var row2y = buttonHeight + Units.s(16);
                    audioButton.topLeft(0, 0, x, buttonHeight);
                    keypadButton.topLeft(audioButton.trailingEdge + margin, 0, x, buttonHeight);
                    muteButton.topRight(0, 0, x, buttonHeight);
                    joinButton.topLeft(0, row2y, x, buttonHeight);
                    endButton.topLeft(joinButton.trailingEdge + margin, row2y, x, buttonHeight);
                    addButton.topRight(0, row2y, x, buttonHeight);
                    break;
            }
        }

        /// <summary>
        /// Voip needs one row; every other context needs two rows plus the 16-unit gap, matching
        /// layoutSubviews.
        /// </summary>
        public double requiredHeight => context switch
        {
            LiveCallContext.Voip => buttonHeight,
            _ => buttonHeight * 2 + Units.s(16)
        };
    }
}
