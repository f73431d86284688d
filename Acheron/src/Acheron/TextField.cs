/*
 * Wraps a single platform text editor, a TextBox or a PasswordBox depending on isSecureTextEntry,
 * inside an AEView and restyles it through resource overrides so it has no background, border,
 * padding or minimum size of its own. Property setters store their value and then call configure,
 * which pushes the pen's font and colour, the placeholder and the input scope onto whichever
 * editor is current. Turning secure entry on or off builds a new editor and copies the text
 * across. Key and text events feed onReturn and onChange. Capitalization of a newly typed first
 * letter can happen before onChange is called.
 */
using System;
using Microsoft.UI.Input;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Documents;

namespace Acheron;

public class TextField : AEView
{
	public enum KeyboardType
	{
		@default,
		phone,
		number,
		@decimal,
		email,
		url
	}

	public readonly bool multiline;

	public bool returnSends;
	public bool capitalizesWords;

	/// <summary>
	/// Replaced whenever isSecureTextEntry flips, so every event handler is attached inside
	/// makeEditor to each new instance rather than once in the constructor.
	/// </summary>
	private Control editor;
	/// <summary>
	/// Shared by every editor this field builds: makeEditor installs it as the foreground resource
	/// for each visual state, so configure only has to change its Color.
	/// </summary>
	private readonly SolidColorBrush textBrush = new SolidColorBrush(ColorAcheron.black);
	/// <summary>
	/// Placeholder brush starts at 30% alpha and is bound the same way as textBrush, so
	/// placeholderColor can write it directly without calling configure.
	/// </summary>
	private readonly SolidColorBrush placeholderBrush = new SolidColorBrush(ColorAcheron.alpha(ColorAcheron.rgb(0x3C3C43u), 0.3));

	public Action<string> onChange = _ => { };
	public Action onReturn = () => { };
	public Action<bool> onFocus = _ => { };

	/// <summary>
	/// Last text reported through onChange. capitalizeTyped compares against it to tell a single
	/// typed character from a paste or deletion.
	/// </summary>
	string typedText = "";
	/// <summary>
	/// Set when Return sends from a multiline field and consumed by the next BeforeTextChanging.
	/// </summary>
	bool sent;

	public TextField(bool multiline=false)
	{
		// Must be assigned before makeEditor, which reads it for AcceptsReturn, wrapping and both
		// key handlers.
		this.multiline = multiline;
		editor = makeEditor();
		configure();
	}

	public string text
	{
		get => editor is PasswordBox box ? box.Password : ((TextBox)editor).Text;
		set
		{
			if (editor is PasswordBox box) box.Password = value;
			else {
				var textBox = (TextBox)editor;
				// Leaving an identical value alone keeps the caret where the user put it. A real
				// change moves the caret to the end, so setting "abc" leaves SelectionStart at 3.
				if (textBox.Text == value) return;
				textBox.Text = value;
				textBox.SelectionStart = value.Length;
			}
		}
	}

	Pen _pen = new Pen();
	public Pen pen { get => _pen; set { _pen = value; configure(); } }

	string _placeholder;
	public string placeholder { get => _placeholder; set { _placeholder = value; configure(); } }
	public override void recolor(Func<Windows.UI.Color, Windows.UI.Color> resolve)
	{
		// Goes through the pen setter, so configure reruns and textBrush picks up the resolved
		// colour.
		pen = pen.clone(color: resolve(pen.color));
	}

	public Windows.UI.Color placeholderColor { get => placeholderBrush.Color; set => placeholderBrush.Color = value; }

	KeyboardType _keyboardType;
	public KeyboardType keyboardType { get => _keyboardType; set { _keyboardType = value; configure(); } }

	bool _autocorrection = true;
	public bool autocorrection {
		get => _autocorrection;
		set {
			_autocorrection = value;
			configure();
		}
	}

	bool _isSecureTextEntry;
	public bool isSecureTextEntry {
		get => _isSecureTextEntry;
		set {
			if (value == _isSecureTextEntry) return;
			
			_isSecureTextEntry = value;
			// The old editor's text is read before it is removed. The flag is already set, so
			// makeEditor builds the other kind of box. configure must run before the text is
			// copied back so the new box gets the font, placeholder and input scope.
			var currentText = text;
			editor.removeFromSuperview();
			editor = makeEditor();
			configure();
			text = currentText;
		}
	}

	/// <summary>
	/// Any focus state other than Unfocused counts, whether the focus came from a pointer, the
	/// keyboard or code.
	/// </summary>
	public bool isFirstResponder => editor.FocusState != FocusState.Unfocused;

	/// <summary>
	/// IsTabStop follows hit testing so a non-interactive field is skipped by Tab as well as by the
	/// pointer. makeEditor copies the current value into each new editor.
	/// </summary>
	public bool isUserInteractionEnabled { get => IsHitTestVisible; set { IsHitTestVisible = value; editor.IsTabStop = value; } }

	Control makeEditor()
	{
		Control control;
		if (!isSecureTextEntry) {
			var box = new TextBox();
			box.AcceptsReturn = multiline;
			box.TextWrapping = multiline ? TextWrapping.Wrap : TextWrapping.NoWrap;
			control = box;
		} else {
			var box = new PasswordBox();
			box.PasswordRevealMode = PasswordRevealMode.Hidden;
			control = box;
		}
		var background = new SolidColorBrush(ColorAcheron.clear);
		// The empty suffix covers the base resource key, and the other suffixes cover the
		// template's visual states.
		foreach(var state in new [] {"", "PointerOver", "Focused", "Disabled"}) {
			control.Resources["TextControlBackground" + state] = background;
			control.Resources["TextControlBorderBrush" + state] = background;
			control.Resources["TextControlForeground" + state] = textBrush;
			control.Resources["TextControlPlaceholderForeground" + state] = placeholderBrush;
		}
		control.Resources["TextControlElevationBorderBrush"] = background;
		control.Resources["TextControlElevationBorderFocusedBrush"] = background;
		// Zero borders, padding and minimum sizes let the editor fill exactly the frame that
		// layoutSubviews gives it.
		control.Resources["TextControlBorderThemeThickness"] = new Thickness(0);
		control.Resources["TextControlBorderThemeThicknessFocused"] = new Thickness(0);
		control.Resources["TextControlThemePadding"] = new Thickness(0);
		control.Resources["TextControlThemeMinHeight"] = 0d;
		control.Resources["TextControlThemeMinWidth"] = 0d;
		control.Background = background;
		control.BorderThickness = new Thickness(0);
		control.IsTabStop = IsHitTestVisible;
		control.MinHeight = 0;
		control.MinWidth = 0;
		TextMenu.attach(control);
		control.GotFocus += (_, _) => onFocus(true);
		control.LostFocus += (_, _) => onFocus(false);
		// Single-line fields treat Return as submit, even when it was already handled.
		control.AddHandler(UIElement.KeyDownEvent, new KeyEventHandler((_, e) => {
			// Multiline fields leave Return alone here. They send only through PreviewKeyDown, and
			// only when returnSends is set.
			if (e.Key != Windows.System.VirtualKey.Enter || multiline) return;
			e.Handled = true;
			onReturn();
		}), true);
		// PreviewKeyDown precedes the TextBox's own handling, so Return can
		// submit before it would insert a newline. Shift+Return still inserts one.
		control.PreviewKeyDown += (_, e) => {
			if (!multiline || !returnSends || e.Key != Windows.System.VirtualKey.Enter) return;
			if (InputKeyboardSource.GetKeyStateForCurrentThread(Windows.System.VirtualKey.Shift).HasFlag(Windows.UI.Core.CoreVirtualKeyStates.Down)) return;
			e.Handled = true;
			onReturn();
			sent = true;
		};
		if (control is TextBox textBox) {
			// Uno's Skia TextBox still inserts the Return after a handled PreviewKeyDown (its
			// PostKeyDown ignores Handled), so the one text change right after a send is refused.
			textBox.BeforeTextChanging += (_, e) => { e.Cancel = sent; sent = false; };
			textBox.TextChanged += (_, _) => {
				// Rewriting Text in capitalizeTyped raises TextChanged again. That pass sees an
				// uppercase letter, returns false and reports the corrected text, so the lowercase
				// version is never passed to onChange.
				if (capitalizeTyped(textBox)) return;
				typedText = textBox.Text;
				onChange(textBox.Text);
			};
			// Deferred to Loaded because the template's children only exist in the visual tree
			// after the box loads.
			textBox.Loaded += (_, _) => hideClearButton(textBox);
		}
		if (control is PasswordBox passwordBox)
			passwordBox.PasswordChanged += (_, _) => onChange(passwordBox.Password);
		this.addSubview(control);
		return control;
	}

	void configure()
	{
		editor.FontFamily = pen.font.family;
		// Font size is clamped to at least 1.
		editor.FontSize = Math.Max(1, pen.font.size);
		editor.FontWeight = pen.font.weight;
		editor.FontStyle = pen.font.style;
		// CharacterSpacing is in thousandths of an em, so a kern of 0.5 at font size 20 gives
		// round(0.5 / 20 * 1000) = 25.
		editor.CharacterSpacing = pen.kern is double kern ? (int)Math.Round(kern / pen.font.size * 1000) : 0;
		textBrush.Color = pen.color;
		if (editor is PasswordBox passwordBox)
			passwordBox.PlaceholderText = placeholder ?? "";
		if (editor is TextBox textBox) {
			textBox.PlaceholderText = placeholder ?? "";
			textBox.TextReadingOrder = TextReadingOrder.DetectFromContent;
			textBox.TextAlignment = pen.textAlignment;
			textBox.IsSpellCheckEnabled = autocorrection;
			textBox.IsTextPredictionEnabled = autocorrection;
			// number and decimal share the Number scope, and @default plus any other value fall to
			// Default.
			textBox.InputScope = keyboardType switch {
				KeyboardType.phone => new InputScope { Names = { new InputScopeName(InputScopeNameValue.TelephoneNumber) } },
				KeyboardType.number or KeyboardType.@decimal  => new InputScope { Names = { new InputScopeName(InputScopeNameValue.Number) } },
				KeyboardType.email => new InputScope { Names = { new InputScopeName(InputScopeNameValue.EmailSmtpAddress) } },
				KeyboardType.url => new InputScope { Names = { new InputScopeName(InputScopeNameValue.Url) } },
				_ => new InputScope { Names = { new InputScopeName(InputScopeNameValue.Default) } }
			};
		}
		// Font changes alter the line height that layoutSubviews uses for vertical centring.
		setNeedsLayout();
	}

	// Capitalizes the first letter of a word the moment it's typed.
	bool capitalizeTyped(TextBox textBox)
	{
		var text = textBox.Text;
		var selection = textBox.SelectionStart;
		// Acts only when exactly one character was added and the caret sits right after it, for
		// example typedText "hi " and text "hi t" with SelectionStart 4.
		if (!capitalizesWords || text.Length != typedText.Length + 1 || selection < 1 || selection > text.Length) return false;
		// Removing that character must give back the previous text, so an edit elsewhere of the
		// same length does not qualify.
		if (text.Remove(selection - 1, 1) != typedText) return false;
		var characterIndex = selection - 1;
		var character = text[characterIndex];
		// Only a lowercase letter at the start or after whitespace qualifies. In "hi t" index 3
		// follows a space, so the text becomes "hi T" and the caret returns to 4.
		if (!char.IsLower(character) || (characterIndex > 0 && !char.IsWhiteSpace(text[characterIndex - 1]))) return false;
		textBox.Text = text.Remove(characterIndex, 1).Insert(characterIndex, char.ToUpper(character).ToString());
		textBox.SelectionStart = selection;
		return true;
	}

	/// <summary>
	/// Depth-first walk of the template. A match is squeezed to zero width rather than removed, and
	/// its own children are not visited.
	/// </summary>
	static void hideClearButton(DependencyObject parent)
	{
		for (int index = 0; index < VisualTreeHelper.GetChildrenCount(parent); index++) {
			var child = VisualTreeHelper.GetChild(parent, index);
			if (child is FrameworkElement element && element.Name == "DeleteButton") {
				element.MinWidth = 0;
				element.MaxWidth = 0;
				element.Margin = new Thickness(0);
			} else hideClearButton(child);
		}
	}

	public void becomeFirstResponder()
	{
		// Captures the current editor, so a deferred focus still targets the box that existed at
		// call time.
		var target = editor;
		void focus()
		{
			target.Focus(FocusState.Programmatic);
			if (target is TextBox textBox) textBox.SelectionStart = textBox.Text.Length;
		}
		// Focusing before load would not take, so the request waits for Loaded once and the
		// handler unsubscribes itself.
		if (target.IsLoaded) focus();
		else {
			RoutedEventHandler loaded = null;
			loaded = (_, _) => { target.Loaded -= loaded; focus(); };
			target.Loaded += loaded;
		}
	}

	public void selectAll()
	{
		if (editor is TextBox textBox) textBox.SelectAll();
		else if (editor is PasswordBox passwordBox) passwordBox.SelectAll();
	}

	public void resignFirstResponder()
	{
		// Moves focus to the window's root content. The root is made a tab stop only for the call
		// so it can take focus, then cleared again.
		if (!isFirstResponder || this.XamlRoot?.Content is not UIElement root) return;
		root.IsTabStop = true;
		root.Focus(FocusState.Programmatic);
		root.IsTabStop = false;
	}

	public override void layoutSubviews()
	{
		// With zero template padding, the top padding below is the only inset. For example, a
		// height of 44 and an "Ag" line of 20 gives 12.
		editor.topLeft(0, 0, width, height);
		// Padding centers the editor's single line. Multiline fields keep their
		// text at the top.
		editor.Padding = new Thickness(0, multiline ? 0 : (height - pen.size("Ag").Height) / 2, 0, 0);
	}
}
