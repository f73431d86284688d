/*
 * Registers AppearanceIconCell for binding. Its members come from MetadataBuilder_647 rather than
 * MetadataBuilder_001, and a constructor delegate is added for a fresh registration. It adds no
 * properties of its own.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_729
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(124, typeof (AppearanceIconCell));
			// The instance from the line above is passed on, so MetadataBuilder_647 adds its
			// members to this same object.
			MetadataBuilder_647.Build(bindableType);

			// A caller that supplies its own instance does not get AppearanceIconCell's
			// constructor added to it.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			return bindableType;
		}

		/// <summary>
		/// This is the delegate that the activator registration above hands to the binding layer.
		/// </summary>
		private static object CreateInstance() => new AppearanceIconCell();
	}
}
