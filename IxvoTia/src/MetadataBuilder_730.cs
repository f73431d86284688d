/*
 * Registers AppearanceSampleCell for binding. It takes every member from MetadataBuilder_647 and
 * adds only a constructor delegate, and only when no parent is passed.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_730
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(124, typeof (AppearanceSampleCell));
			// Sharing the instance with MetadataBuilder_647 makes this registration expose
			// whatever members that builder adds, and nothing further.
			MetadataBuilder_647.Build(bindableType);

			// Guarded on a null parent so that a caller passing in its own BindableType keeps
			// control of which constructor is registered.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			return bindableType;
		}

		/// <summary>
		/// The constructor takes no arguments, matching the parameterless activator delegate.
		/// </summary>
		private static object CreateInstance() => new AppearanceSampleCell();
	}
}
