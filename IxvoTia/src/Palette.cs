/*
 * Supplies default interface colors, a glass style, a video name and an element theme, with most
 * members virtual so a subclass can override them one by one. Several members return another
 * member (backCall, backAssistant and textChatMeta). Through virtual dispatch, overriding the base
 * member carries over to these unless they are overridden too. The two blended backgrounds are not
 * virtual and change only through backPopup and textBold.
 */
using Windows.UI;

using Microsoft.UI.Xaml;
using ElementTheme = Microsoft.UI.Xaml.ElementTheme;

using Acheron;

namespace IxvoTia;

/// Defines the shared Mitra color palette
public class Palette
{
	public virtual Color textAssistant => ColorAcheron.rgb(0x1A0500);
	public virtual Color textUser => Acheron.ColorAcheron.white;
	public virtual Color textSubtle => ColorAcheron.rgb(0x7F6A5F);
	public virtual Color textBold => ColorAcheron.rgb(0x1A0500);
	public virtual Color textTitle => ColorAcheron.rgb(0x1A0500);
	public virtual Color textHeader => ColorAcheron.rgb(0x4D382D);
	public virtual Color textButton => ColorAcheron.rgb(0x4D382D);
	public virtual Color textUpgrade => ColorMitra.mitraBeige;
	public virtual Color textSelect => Acheron.ColorAcheron.white;
	public virtual Color backMain => ColorAcheron.rgb(0xFFF7F2);
	public virtual Color backPopup => ColorAcheron.rgb(0xF6EAE4);
	public virtual Color backSelect => ColorMitra.mitraAccent;
	public virtual Color backControl => ColorAcheron.rgb(0xEEE2DC);
	/// <summary>
	/// backCall and backAssistant return backControl, so a subclass that overrides backControl
	/// changes both.
	/// </summary>
	public virtual Color backCall => backControl;
	public virtual Color backAssistant => backControl;
	public virtual Color textTimestamp => ColorAcheron.rgb(0x7F6A5F);
	public virtual Color textChatMeta => textSubtle;
	public virtual Color separator => ColorAcheron.rgb(0xECDDD5);
	public virtual Color backActive => ColorMitra.mitraAccent;
	public virtual Color textActive => ColorMitra.mitra7F6A5F;
	public virtual Color textActiveSub => ColorMitra.mitra7F6A5F;
	/// <summary>
	/// anchorIcon applies ColorAcheron.alpha with 0.8 to mitra1A0500 rather than using an rgb
	/// value.
	/// </summary>
	public virtual Color anchorIcon => ColorAcheron.alpha( ColorMitra.mitra1A0500, 0.8 );
	public virtual Color textMonochrome => Acheron.ColorAcheron.black;
	public virtual Color linkTint => ColorMitra.mitraPlum;
	public virtual Color checkmarkTint => ColorAcheron.rgb(0x1A0500);
	/// <summary>
	/// audioPlayerBackground blends backPopup with textBold at 0.08, and filePillBackground uses
	/// 0.1. Subclasses can shift them only by overriding those two inputs.
	/// </summary>
	public Color audioPlayerBackground => ColorAcheron.blend(backPopup, textBold, 0.08);
	public Color filePillBackground => ColorAcheron.blend(backPopup, textBold, 0.1);
	public virtual DaltaliaGlassStyle glassStyle => DaltaliaGlassStyle.clear;
	public virtual string videoName => "WaveLight";

	/// <summary>
	/// The base palette reports ElementTheme.Light. A subclass overrides this together with the
	/// colors.
	/// </summary>
	public virtual ElementTheme userInterfaceStyle => ElementTheme.Light;
}
