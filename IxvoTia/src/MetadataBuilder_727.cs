/*
 * Registers PaywallCompareView for binding with a constructor delegate and no properties of its
 * own. Every bindable member it has comes from MetadataBuilder_001.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_727
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(121, typeof (PaywallCompareView));
			MetadataBuilder_001.Build(bindableType);

			// When another builder passes in its own BindableType, skipping this keeps
			// PaywallCompareView's constructor off that instance.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			return bindableType;
		}

		/// <summary>
		/// Construction is parameterless, matching the activator delegate, which takes no
		/// arguments.
		/// </summary>
		private static object CreateInstance() => new PaywallCompareView();
	}
}
