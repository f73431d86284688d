/*
 * Shows the brand logo scaled to fit an 88-unit centered square on the main background.
 * themeDidChange reapplies the background and tint, since both are read from Theme only when they
 * are assigned.
 */
using Acheron;

namespace IxvoTia;

public class SplashViewController : AEViewController
{
	public readonly ImageView imageView = new ImageView(Daltalia.brandLogoImage) { contentMode = Acheron.ImageView.ContentMode.scaleAspectFit };

	public override void viewDidLoad()
	{
		base.viewDidLoad();
		
		view.backgroundColor = Theme.backMain;
		
        imageView.tintColor = Theme.textMonochrome;
        view.addSubview(imageView);
	}
	
	public override void themeDidChange()
	{
		view.backgroundColor = Theme.backMain;
        imageView.tintColor = Theme.textMonochrome;
	}

	public override void viewDidLayoutSubviews()
	{
		base.viewDidLayoutSubviews();
        imageView.center(0, 0, Units.s(88), Units.s(88));
	}
}
