/*
 * Draws a reusable notice card with an icon in a rounded tile, a wrapping title and body, and an
 * optional action button. When an action title is null the button is hidden, and both faceHeight
 * and layout drop its space. When onAction is given, both the button and a tap anywhere on the
 * card call it. faceHeight measures the text at widths taken from cardWidth, while layoutSubviews
 * measures it again at widths taken from the view's own width.
 */
using Acheron;

namespace IxvoTia;

public class NoticeFace : Face {
	public readonly AEView iconBackgroundView;
	public readonly ImageView iconView;
	public readonly Label titleLabel;
	public readonly Label bodyLabel;
	public readonly AEButton actionButton;
	readonly Action? onAction;

	public NoticeFace(string icon, string title, string body, string? action = null, Action? onAction = null) {
		this.iconBackgroundView = new AEView();
		this.iconView = new ImageView() { contentMode = ImageView.ContentMode.scaleAspectFit };
		this.titleLabel = new Label() { numberOfLines = 0 };
		this.bodyLabel = new Label() { numberOfLines = 0 };
		this.actionButton = AEButtonMitra.mitraHomeAction();
		this.onAction = onAction;
		addSubview(iconBackgroundView);
		// Uses the named asset image if one exists, and otherwise falls back to
		// ImageDaltalia.daltalia with the same name.
		iconView.image = (Image.named(icon))?.withRenderingMode(true) ?? ImageDaltalia.daltalia(icon);
		iconBackgroundView.addSubview(iconView);
		titleLabel.text = title;
		addSubview(titleLabel);
		bodyLabel.text = body;
		addSubview(bodyLabel);
		actionButton.isHidden = action == null;
		actionButton.title = action;
		actionButton.addAction(actionTapped);
		addSubview(actionButton);
		// A tap on the whole card is registered only when there is a callback, so cards without
		// one ignore taps.
		if (onAction != null) addAction(actionTapped);
		colorSubviews();
	}

	void actionTapped() => onAction?.Invoke();

	//--------------------------------------------------

	double titleWidth => cardWidth - s(32) - s(16) - s(52) - s(12) - s(44);
	double bodyWidth => cardWidth - s(32) - s(16) - s(52) - s(12) - s(16);

	protected Pen titlePen => new Pen(FontDaltalia.medium(15 * Units.S), Theme.textTitle, Alignment.left);
	protected Pen bodyPen => new Pen(FontDaltalia.regular(13 * Units.S), Theme.textSubtle, Alignment.left);
	protected Pen actionPen => new Pen(FontDaltalia.medium(12 * Units.S), Theme.textUser, Alignment.center);

	public override double faceHeight {
		get {
			var titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", titleWidth, 0).Height);
			var bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth, 0).Height);
			// The text block is never shorter than the icon tile; for example, a title of 18, a
			// gap of 6 and a body of 16 give 40, which is raised to s(52).
			var textHeight = Math.Max(s(52), titleHeight + s(6) + bodyHeight);
			return s(16) + textHeight + (actionButton.isHidden ? 0 : s(12) + s(34)) + s(16);
		}
	}

	public override void colorSubviews() {
		iconBackgroundView.backgroundColor = Theme.backControl;
		iconView.tintColor = Theme.textButton;
		actionButton.fillColor = Theme.backActive;
	}

	public override void layoutSubviews() {
		titleLabel.pen = titlePen;
		bodyLabel.pen = bodyPen;
		actionButton.pen = actionPen;
		iconBackgroundView.topLeft(s(16), s(16), s(52), s(52));
		ViewMitraTheme.applyFixedCorners(iconBackgroundView, s(16));
		iconView.center(0, 0, s(28), s(28));
		var titleX = iconBackgroundView.trailingEdge + s(12);
		var titleWidth = width - iconBackgroundView.trailingEdge - s(44);
		var bodyWidth = width - iconBackgroundView.trailingEdge - s(16);
		var titleHeight = Math.Ceiling(titlePen.size(titleLabel.text ?? "", titleWidth, 0).Height);
		var bodyHeight = Math.Ceiling(bodyPen.size(bodyLabel.text ?? "", bodyWidth, 0).Height);
		titleLabel.topLeft(titleX, s(16), titleWidth, titleHeight);
		// A short body is pushed down so its bottom lines up with the icon's bottom, but never
		// above the title bottom plus 6. For example, an icon bottom of 68 and a body height of 16
		// give 52, while a title bottom of 34 gives 40, so the body starts at 52.
		bodyLabel.topLeft(titleLabel.leadingEdge, Math.Max(titleLabel.bottomEdge + s(6), iconBackgroundView.bottomEdge - bodyHeight), bodyWidth, bodyHeight);
		// The button is the width of its title plus 24 of padding, but no wider than the body
		// column.
		var buttonWidth = Math.Min(bodyWidth, Math.Ceiling(actionPen.size(actionButton.title ?? "").Width) + s(24));
		// The button sits 12 below whichever is lower, the body or the icon, and has zero height
		// when hidden.
		actionButton.topLeft(titleLabel.leadingEdge, Math.Max(bodyLabel.bottomEdge, iconBackgroundView.bottomEdge) + s(12), buttonWidth, actionButton.isHidden ? 0 : s(34));
		actionButton.radius = -1;
	}
}
