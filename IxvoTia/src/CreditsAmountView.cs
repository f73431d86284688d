/*
 * Shows a credit amount as one centered line of attributed text inside a rounded box, with an
 * optional smaller line below that estimates the amount as call time. load stores the amount,
 * period and flag, sets the calls text and marks the view for layout. layoutSubviews then rebuilds
 * the amount text for the current width, shrinking it if needed, and places both labels.
 * amountText splits a localized format at a marker character, so the number gets a larger, heavier
 * font than the words around it.
 */
using System;
using Acheron;

namespace IxvoTia
{
/// <summary>
/// Credits amount display: one centered number with "credits", "credits a
/// month" or "credits a year" around it, and optionally the amount as calls.
/// </summary>
public class CreditsAmountView : AEView
{
	public enum Per
	{
		month,
		year,
	}

	double credits;
	Per? per;
	readonly AttributedLabel amountLabel = new AttributedLabel { numberOfLines = 1 };
	readonly Label callsLabel = new Label();
	bool showsCalls = true;

	public CreditsAmountView()
	{
		addSubview(amountLabel);
		addSubview(callsLabel);
		colorSubviews();
	}

	public void load(double credits, Per? per = null, bool showsCalls = true)
	{
		this.credits = credits;
		this.per = per;
		this.showsCalls = showsCalls;
		// The calls estimate is built only when it is shown; otherwise the label gets null text
		// and is hidden.
		callsLabel.text = showsCalls ? StringAcheron.format("About %@ of calls".localized, CallTime.compact(credits)) : null;
		callsLabel.isHidden = !showsCalls;
		setNeedsLayout();
	}

	AttributedString fittedAmountText(double width)
	{
		// Scale the amount down, to no less than 60%, so it stays on one line.
		var natural = amountText(1);
		var naturalWidth = natural.size(double.PositiveInfinity).Width;
		// The text is first measured at full size. If it is too wide, both fonts are scaled by
		// width over natural width: natural 400 and width 300 give 0.75. The factor never goes
		// below 0.6, so natural 400 and width 200 still render at 0.6 and can be wider than width.
		return naturalWidth <= width ? natural : amountText(Math.Max(0.6, width / naturalWidth));
	}

	AttributedString amountText(double fit)
	{
		var format = per switch
		{
			Per.month => "%@ credits a month".localized,
			Per.year => "%@ credits a year".localized,
			_ => "%@ credits".localized,
		};
		var amount = credits.ToString("#,##0.##", Daltalia.appLocale);
		// The marker goes in place of the number so the translation keeps its own word order, and
		// the number can then be styled apart from the rest.
		var label = StringAcheron.format(format, "\uE000");
		var token = label.IndexOf("\uE000", StringComparison.Ordinal);
		var paragraph = new ParagraphStyle { alignment = Alignment.center };
		var rest = new TextAttributes { font = FontDaltalia.regular(17 * Units.S * fit), color = Theme.textSubtle, paragraph = paragraph };
		var text = new AttributedString();
		// If the localized format has no placeholder, only the surrounding words are shown,
		// without the number.
		if (token < 0) text.append(label, rest);
		else
		{
			text.append(label[..token], rest);
			text.append(amount, new TextAttributes { font = FontDaltalia.medium(46 * Units.S * fit), color = Theme.textBold, paragraph = paragraph });
			text.append(label[(token + "\uE000".Length)..], rest);
		}
		return text;
	}

	public void colorSubviews()
	{
		backgroundColor = Theme.backControl;
		setNeedsLayout();
	}

	/// <summary>
	/// Fixed heights that depend only on whether the calls line is shown; width is not used.
	/// </summary>
	public double requiredHeight(double width) => Units.s(showsCalls ? 124 : 100);

	public override void layoutSubviews()
	{
		cornerRadius = Units.s(20);
		var contentWidth = width - Units.s(32);
		amountLabel.attributedText = fittedAmountText(contentWidth);
		amountLabel.top(0, showsCalls ? Units.s(20) : Units.s(24), contentWidth, Units.s(52));
		callsLabel.pen = new Pen(FontDaltalia.regular(15 * Units.S), Theme.textTitle, Alignment.center);
		callsLabel.top(0, amountLabel.bottomEdge + Units.s(4), contentWidth, Units.s(22));
	}
}
}
