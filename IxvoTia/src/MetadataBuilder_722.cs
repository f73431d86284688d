/*
 * Registers HeardAboutOptionView for binding with one read-write bool property, isChosen, on top
 * of the members MetadataBuilder_001 adds. No activator is registered on either path, so this
 * metadata supplies no way to construct the view.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_722
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(122, typeof (HeardAboutOptionView));
			MetadataBuilder_001.Build(bindableType);
			bindableType.AddProperty("isChosen", typeof (bool), GetisChosen, SetisChosen);

			return bindableType;
		}

		/// <summary>
		/// Boxes the bool for the caller; a non-HeardAboutOptionView instance makes the cast throw
		/// InvalidCastException.
		/// </summary>
		private static object GetisChosen(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((HeardAboutOptionView)instance).isChosen;

		/// <summary>
		/// Null is skipped rather than cast, because unboxing null to bool would throw
		/// NullReferenceException; binding null therefore leaves isChosen as it was.
		/// </summary>
		private static void SetisChosen(object instance, object value, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) { if (value is { }) { ((HeardAboutOptionView)instance).isChosen = (bool)value; } }
	}
}
