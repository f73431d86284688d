/*
 * Registers LiveTranscriptTableView with Uno's data-binding metadata. A BindableType is created,
 * or a caller's instance is reused, and MetadataBuilder_016 adds its members to it first. This
 * builder then adds a constructor delegate, but only for a fresh registration, and three read-only
 * properties. Build() starts a fresh registration, while Build(parent) lets another builder pass
 * in its own instance so these members land on that instance.
 */
using System.Diagnostics.CodeAnalysis;
using Uno.UI.DataBinding;
namespace IxvoTia
{
	internal static class MetadataBuilder_718
	{
		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build() => Build(null);

		[UnconditionalSuppressMessage("Trimming", "IL2026", Justification = "`typeof(Exception)` emits IL2026 because of `Exception.TargetSite`, which is not used.")]
		[UnconditionalSuppressMessage("Trimming", "IL2111", Justification = "`typeof(Type)` emits IL2111 because of `Type.TypeInitializer`, which is not used.")]
		internal static IBindableType Build(BindableType parent)
		{
			var bindableType = parent ?? new BindableType(132, typeof (LiveTranscriptTableView));
			// Runs before this type's own members are added, so both sets of members end up on the
			// object returned below.
			MetadataBuilder_016.Build(bindableType);

			// An instance passed in by another builder does not get LiveTranscriptTableView's
			// constructor, so that builder can register its own.
			if (parent is null)
			{
				bindableType.AddActivator(CreateInstance);
			}

			// A null setter leaves isEmpty readable but not writable through this entry, and the
			// same holds for rowsHeight and isAtBottom.
			bindableType.AddProperty("isEmpty", typeof (bool), GetisEmpty, null);

			bindableType.AddProperty("rowsHeight", typeof (double), GetrowsHeight, null);

			bindableType.AddProperty("isAtBottom", typeof (bool), GetisAtBottom, null);

			return bindableType;
		}

		private static object CreateInstance() => new LiveTranscriptTableView();

		private static object GetisEmpty(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((LiveTranscriptTableView)instance).isEmpty;

		private static object GetrowsHeight(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((LiveTranscriptTableView)instance).rowsHeight;

		/// <summary>
		/// Boxes the bool on each read and ignores precedence; an instance of another type makes
		/// the cast throw InvalidCastException.
		/// </summary>
		private static object GetisAtBottom(object instance, global::Microsoft.UI.Xaml.DependencyPropertyValuePrecedences? precedence) => ((LiveTranscriptTableView)instance).isAtBottom;
	}
}
