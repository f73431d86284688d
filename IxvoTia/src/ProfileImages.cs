using System;
using System.Collections.Generic;
using System.Linq;

using Acheron;

namespace IxvoTia;


public static class ProfileImages
{
	// Caches custom-generated images based on unique initials
	static readonly Dictionary<string, Image> cachedImages = new();

	static Image contactImage;
	static Image syncedImage;
	static string syncedPath;

	/// The user's profile image: a `Contact.image` wins, then the locally cached synced 
	/// photo, and finally the generated initials placeholder.
	public static Image userProfileImage() => contactImage ?? syncedImage ?? generateProfileImage(Observers.user.name);

	/// Watches the user's `devicePhoto` UUID and, when it changes, fetches the signed URL and recaches
	/// the synced photo. `onChange` lets callers refresh any derived views.
	public static void refreshUserProfileImage( Action onChange )
	{
		// Returning early when the UUID is missing or unchanged keeps repeated calls from
		// refetching the same photo; syncedPath is what marks a fetch as started.
		if ( Observers.user.devicePhoto is not string path || path == syncedPath )
			return;

		// Recorded before the asynchronous work begins, so later callbacks can tell whether a
		// newer UUID has replaced this one.
		syncedPath = path;

		DaltaliaAPI.signMediaURL(path, signed => DispatchQueue.main.@async(() =>
		{
			// A newer refresh may have changed syncedPath while signing was in flight; results for
			// a stale path are dropped.
			if ( syncedPath != path )
				return;

			if ( signed == null )
			{
				// Clearing the path on failure lets the next refresh with the same UUID try again
				// instead of being skipped.
				syncedPath = null;
				return;
			}

			ImageLoadingManager.shared.loadImage(signed, priority: ImageLoadingManager.Priority.high, completion: image =>
			{
				// Checked again because loading is a second asynchronous step, during which the
				// UUID may have changed.
				if ( syncedPath != path )
					return;

				if ( image == null )
				{
					syncedPath = null;
					return;
				}

				syncedImage = image;

				// A contact image takes precedence in userProfileImage, so callers are only
				// notified when the synced photo would actually show.
				if ( contactImage == null )
					onChange();
			});
		}));
	}

	// Extracts the first alphanumeric character from a word
	static char? firstLetter(string component) => component.FirstOrDefault(c => char.IsLetterOrDigit(c)) is var c and not default(char) ? c : null;

	// Derives up to two initials from a full name
	static string getInitials(string name)
	{
		var components = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);

		char first;

		if ( components.Length > 0 && firstLetter(components[0]) is var f && f.HasValue )
			first = f.Value;
		else
			return "#";

		// A leading digit gives "#" rather than a numeric initial, e.g. "2Pac Shakur" yields "#".
		if ( char.IsDigit(first) )
			return "#";

		// The second initial comes from the last word, not the second, e.g. "Ana Maria Lopez"
		// gives "AL"; with a single word, second is null and only one letter shows.
		var second = components.Length > 1 ? firstLetter(components[components.Length - 1]) : null;

		return $"{first}{second}".ToUpper(Localization.locale);
	}

	/// Generate an image with text that reads the given initials, drawn over the
	/// anonymous avatar artwork.
	/// This is useful when `Contact.image` is nil
	public static Image generateInitialsImage( string initials )
	{
		var size = new Windows.Foundation.Size(Units.s(56), Units.s(56));

		return ImageRenderer.render(size, context =>
		{		
			var wave = Image.named("Anon");

			if ( wave != null )
				context.draw(wave, new Windows.Foundation.Rect(0, 0, size.Width, size.Height), 1);

			var pen = new Pen(FontDaltalia.medium(20 * Units.S), ColorAcheron.alpha(ColorMitra.mitraBeige, 0.79), Alignment.center);
			var textSize = pen.size(initials);

			context.draw(initials, new Windows.Foundation.Rect(
				(size.Width - textSize.Width) / 2,
				(size.Height - textSize.Height) / 2,
				textSize.Width,
				textSize.Height
			), pen);
		});
	}

	// Returns the cached image of the initials for a name, generating it when needed
	public static Image generateProfileImage( string name )
	{
		var initials = getInitials(name);

		// Keyed by the initials, not the name, so "Ana Lopez" and "Alan Lee" share one "AL" image;
		// the cache is never pruned.
		if ( cachedImages.TryGetValue(initials, out var image) )
			return image;

		var generated = generateInitialsImage(initials);
		cachedImages[initials] = generated;
		return generated;
	}
}
