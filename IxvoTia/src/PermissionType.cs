/*
 * Describes each PermissionType: its display text, its icon and its operating-system authorization
 * state, all read live from Observers. It also stores the user's chosen access levels in
 * UserDefaults under keys built from "perm_" and the enum name, with "_read" or "_write" suffixes
 * for the split levels. Every setter writes its key and then mirrors the stored levels to
 * user-scoped shared keys through syncPermissionToSharedDefaults. effective() combines a chosen
 * level with the OS state, and displayLabel turns those effective levels into the text shown in
 * PermissionCell. renderIcon draws a rounded tile for each type, either a custom drawing or a
 * generic symbol tile.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.UI;
using Acheron;

namespace IxvoTia
{
	public static class PermissionTypeDaltalia
	{
		extension(PermissionType type)
		{
		// This is the enum member name. It forms every storage key and is what from() matches, so
		// renaming a member orphans that member's stored choices.
		public string rawValue => type.ToString();

		// The discard arm covers health and any other value. The same default pattern applies in
		// subtitle, the colours and sfSymbol.
		public string title => type switch
		{
			PermissionType.location => StringAcheron.get_localized("Location"),
			PermissionType.calendar => StringAcheron.get_localized("Calendar"),
			PermissionType.reminders => StringAcheron.get_localized("Reminders"),
			PermissionType.alarms => StringAcheron.get_localized("Alarms"),
			_ => StringAcheron.get_localized("Health")
		};

		public string subtitle => type switch
		{
			PermissionType.location => StringAcheron.get_localized("Daltalia can read your location for local recommendations and context."),
			PermissionType.calendar => StringAcheron.get_localized("Daltalia can create and manage events in your calendar app."),
			PermissionType.reminders => StringAcheron.get_localized("Daltalia can create and manage reminders in your reminders app."),
			PermissionType.alarms => StringAcheron.get_localized("Daltalia can set alarms and timers that ring on your phone."),
			_ => StringAcheron.get_localized("Daltalia can read your health data to answer questions and provide insights.")
		};

		public bool hasReadWrite => type is PermissionType.calendar or PermissionType.reminders;

		public bool isPhoneOnly => type is PermissionType.health or PermissionType.alarms;

		public bool isProGated => false;

		public bool isLocked => false;

		public Color iconBackgroundColor => type switch
		{
			PermissionType.location => ColorAcheron.rgb(0x2B2B30),
			PermissionType.calendar => ColorAcheron.rgb(0xFF3B30),
			PermissionType.reminders => ColorAcheron.rgb(0x0A85FF),
			PermissionType.alarms => ColorAcheron.rgb(0xFF9500),
			_ => ColorAcheron.rgb(0xFF2E54)
		};

		public Color iconSymbolColor => type == PermissionType.location ? ColorAcheron.rgb(0x337AF5) : ColorAcheron.white;

		public Color? iconBorderColor => type == PermissionType.location ? (Color?)ColorAcheron.rgb(0x57575C) : null;

		public string sfSymbol => type switch
		{
			PermissionType.location => "location",
			PermissionType.calendar => "calendar",
			PermissionType.reminders => "checklist",
			PermissionType.alarms => "alarm.fill",
			_ => "heart.fill"
		};

		// Alarms never count as OS-granted. Health follows healthPermitted rather than a status
		// enum.
		public bool osGranted => type switch
		{
			PermissionType.location => Observers.location.locationStatus is LocationObserver.Authorization.authorizedAlways or LocationObserver.Authorization.authorizedWhenInUse,
			PermissionType.calendar => Observers.permissions.calendarStatus == PermissionsObserver.AuthorizationStatus.fullAccess,
			PermissionType.reminders => Observers.permissions.remindersStatus == PermissionsObserver.AuthorizationStatus.fullAccess,
			PermissionType.alarms => false,
			_ => Observers.permissions.healthPermitted
		};

		// Only location, calendar and reminders can be undetermined. Every other type reports
		// false.
		public bool osIndeterminate => type switch
		{
			PermissionType.location => Observers.location.locationStatus == LocationObserver.Authorization.notDetermined,
			PermissionType.calendar => Observers.permissions.calendarStatus == PermissionsObserver.AuthorizationStatus.notDetermined,
			PermissionType.reminders => Observers.permissions.remindersStatus == PermissionsObserver.AuthorizationStatus.notDetermined,
			_ => false
		};

		public bool osDenied => type switch
		{
			PermissionType.location => Observers.location.locationStatus is LocationObserver.Authorization.restricted or LocationObserver.Authorization.denied,
			PermissionType.calendar => Observers.permissions.calendarStatus is PermissionsObserver.AuthorizationStatus.restricted or PermissionsObserver.AuthorizationStatus.denied,
			PermissionType.reminders => Observers.permissions.remindersStatus is PermissionsObserver.AuthorizationStatus.restricted or PermissionsObserver.AuthorizationStatus.denied,
			PermissionType.alarms => false,
			_ => Observers.permissions.isHealthDenied
		};

		public bool osWhenInUseOnly => 
			type == PermissionType.location && Observers.location.locationStatus == LocationObserver.Authorization.authorizedWhenInUse;

		// For calendar and reminders, write-only access also counts as write-granted. The other
		// types fall back to osGranted.
		public bool osWriteGranted => type switch
		{
			PermissionType.calendar => Observers.permissions.calendarStatus is PermissionsObserver.AuthorizationStatus.fullAccess or PermissionsObserver.AuthorizationStatus.writeOnly,
			PermissionType.reminders => Observers.permissions.remindersStatus is PermissionsObserver.AuthorizationStatus.fullAccess or PermissionsObserver.AuthorizationStatus.writeOnly,
			_ => get_osGranted(type)
		};

		// The key is "perm_" plus the raw value, for example "perm_location". A missing or
		// unparsable value yields default(AccessLevel).
		public AccessLevel accessLevel
		{
			get =>
			AccessLevelDaltalia.from(UserDefaults.standard.@string("perm_" + get_rawValue(type)) ?? "") ?? default;

			set
			{
			UserDefaults.standard.@set(AccessLevelDaltalia.get_rawValue(value), "perm_" + get_rawValue(type));
			type.syncPermissionToSharedDefaults();
			}
		}

		public AccessLevel readAccess
		{
			// With nothing stored, this read level follows the OS live: always if granted,
			// otherwise never.
			get =>
			AccessLevelDaltalia.from(UserDefaults.standard.@string("perm_" + get_rawValue(type) + "_read") ?? "")
				?? (get_osGranted(type) ? AccessLevel.always : AccessLevel.never);

			set
			{
			UserDefaults.standard.@set(AccessLevelDaltalia.get_rawValue(value), "perm_" + get_rawValue(type) + "_read");
			type.syncPermissionToSharedDefaults();
			}
		}

		public AccessLevel writeAccess
		{
			// With nothing stored, this write level defaults to askEachTime when the OS allows
			// writing, otherwise never.
			get =>
			AccessLevelDaltalia.from(UserDefaults.standard.@string("perm_" + get_rawValue(type) + "_write") ?? "")
				?? (get_osWriteGranted(type) ? AccessLevel.askEachTime : AccessLevel.never);

			set
			{
			UserDefaults.standard.@set(AccessLevelDaltalia.get_rawValue(value), "perm_" + get_rawValue(type) + "_write");
			type.syncPermissionToSharedDefaults();
			}
		}

		}

		/// <summary>
		/// Location and health mirror their single accessLevel, while calendar and reminders mirror
		/// read and write separately. Alarms write nothing. The mirrored values are the stored or
		/// fallback levels, not the effective ones.
		/// </summary>
		public static void syncPermissionToSharedDefaults(this PermissionType type)
		{
			switch (type)
			{
			case PermissionType.location:
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_accessLevel(type)), "shared_perm_location");
				break;
			case PermissionType.calendar:
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_readAccess(type)), "shared_perm_calendar_read");
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_writeAccess(type)), "shared_perm_calendar_write");
				break;
			case PermissionType.reminders:
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_readAccess(type)), "shared_perm_reminders_read");
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_writeAccess(type)), "shared_perm_reminders_write");
				break;
			case PermissionType.health:
				SharedConstants.setUserScoped(AccessLevelDaltalia.get_rawValue(get_accessLevel(type)), "shared_perm_health");
				break;
			}
		}

		/// <summary>
		/// The checks run in a fixed order. A denial always wins. An undetermined status passes the
		/// choice through untouched, and this check must come before the grant check, because
		/// undetermined is never granted. A when-in-use grant caps always at alwaysForeground; for
		/// example, location chosen as always with a when-in-use grant returns alwaysForeground.
		/// </summary>
		public static AccessLevel effective(this PermissionType type, AccessLevel chosen, bool isWrite = false)
		{
			if (get_osDenied(type)) return AccessLevel.never;
			if (get_osIndeterminate(type)) return chosen;
			bool granted = isWrite ? get_osWriteGranted(type) : get_osGranted(type);
			if (!granted) return AccessLevel.never;
			if (get_osWhenInUseOnly(type) && chosen == AccessLevel.always) return AccessLevel.alwaysForeground;
			return chosen;
		}

		extension(PermissionType type)
		{
		public AccessLevel effectiveReadAccess => type.effective(get_readAccess(type));

		public AccessLevel effectiveWriteAccess => type.effective(get_writeAccess(type), isWrite: true);

		public AccessLevel effectiveAccessLevel => type.effective(get_accessLevel(type));

		// Phone-only types show the phone kind rather than a level. Types without a read/write
		// split show the title of their effective level. Calendar and reminders combine both
		// effective levels: for example, a calendar with write-only OS status has an effective
		// read of never, so it shows "Write only".
		public string displayLabel
		{
		get
		{
			if (get_isPhoneOnly(type)) return Observers.user.phoneIsAndroid ? StringAcheron.get_localized("Phone") : "iPhone";
			if (!get_hasReadWrite(type)) return AccessLevelDaltalia.get_title(get_effectiveAccessLevel(type));
			AccessLevel read = get_effectiveReadAccess(type);
			AccessLevel write = get_effectiveWriteAccess(type);
			if (read == AccessLevel.never && write == AccessLevel.never) return StringAcheron.get_localized("Never");
			if (read != AccessLevel.never && write != AccessLevel.never) return StringAcheron.get_localized("Read & write");
			return read != AccessLevel.never ? StringAcheron.get_localized("Read only") : StringAcheron.get_localized("Write only");
		}
		}
		}

		/// <summary>
		/// Calendar, reminders and health get custom drawings. Location and alarms use the generic
		/// tile with the symbol at 48% of the size, and only location gets a border.
		/// </summary>
		public static Image renderIcon(this PermissionType type, double size) => type switch
		{
			PermissionType.calendar => type.renderCalendarIcon(size),
			PermissionType.reminders => type.renderRemindersIcon(size),
			PermissionType.health => type.renderHealthIcon(size),
			_ => PermissionTiles.tile(size, get_iconBackgroundColor(type), ImageDaltalia.daltalia(get_sfSymbol(type)), get_iconSymbolColor(type), 0.48, get_iconBorderColor(type))
		};

		/// <summary>
		/// The white tile's corner radius is 22% of its size. The red header band fills the top 28%
		/// and is clipped to the rounded tile, so its top corners follow that radius.
		/// </summary>
		private static Image renderCalendarIcon(this PermissionType type, double size) => ImageRenderer.render(
			new Windows.Foundation.Size(size, size),
			context =>
			{
				var tile = new Windows.Foundation.Rect(0, 0, size, size);
				context.fill(tile, ColorAcheron.white, size * 0.22);
				ImageContextTint.clip(context, tile, size * 0.22, () =>
					context.fill(new Windows.Foundation.Rect(0, 0, size, size * 0.28), ColorAcheron.rgb(0xEB4D47), 0));
				// Dots form 5 rows by 6 columns between these bounds. At size 28, the rows run
				// from y 10.08 to 25.2, the columns from x 3.36 to 24.64 in 4.256 steps, and each
				// dot has a radius of about 0.9.
				double top = size * 0.28 + size * 0.08, bottom = size - size * 0.10;
				double left = size * 0.12, right = size - size * 0.12;
				double dot = size * 0.032;
				for (int r = 0; r < 5; r++)
				{
					for (int c = 0; c < 6; c++)
					{
						double x = left + (right - left) * c / 5;
						double y = top + (bottom - top) * r / 4;
						// One dot, at row 3 and column 4, is drawn 1.5 times larger in the header
						// colour.
						bool isHighlight = r == 3 && c == 4;
						double d = isHighlight ? dot * 1.5 : dot;
						context.fillEllipse(new Windows.Foundation.Rect(x - d, y - d, d * 2, d * 2), isHighlight ? ColorAcheron.rgb(0xEB4D47) : ColorAcheron.rgb(0x9E9EA3));
					}
				}
			});

		private static Image renderHealthIcon(this PermissionType type, double size) => ImageRenderer.render(
			new Windows.Foundation.Size(size, size),
			context =>
			{
				context.fill(new Windows.Foundation.Rect(0, 0, size, size), ColorAcheron.white, size * 0.22);
				var heart = ImageDaltalia.daltalia("heart.fill");
				// If the heart symbol cannot be loaded, only the white tile is returned.
				if (heart == null) return;
				double heartSize = size * 0.45;
				// The heart is 45% of the size, centred and then shifted up and right by 14%. At
				// size 28 it sits at (11.62, 3.78) and is 12.6 wide.
				var heartRect = new Windows.Foundation.Rect(
					(size - heartSize) / 2 + size * 0.14, (size - heartSize) / 2 - size * 0.14,
					heartSize, heartSize);
				ImageContextTint.draw(context, heart, heartRect, ColorAcheron.rgb(0xED6B85), ColorAcheron.rgb(0xD9244D));
			});

		private static Image renderRemindersIcon(this PermissionType type, double size) => ImageRenderer.render(
			new Windows.Foundation.Size(size, size),
			context =>
			{
				context.fill(new Windows.Foundation.Rect(0, 0, size, size), ColorAcheron.white, size * 0.22);
				var dot = new[] { ColorAcheron.rgb(0x4085F5), ColorAcheron.rgb(0xF5941F), ColorAcheron.rgb(0xEB4D47) };
				double r = size * 0.05;
				double circleX = size * 0.22;
				double lineStart = circleX + r + size * 0.08;
				double lineEnd = size * 0.82;
				double bar = size * 0.04;
				// With 26% margins top and bottom, the step is 24% of the size, so the rows fall
				// at 26%, 50% and 74%. Each bar starts 8% past its dot, at 35% of the size, and
				// ends at 82%.
				double step = (size - size * 0.26 * 2) / 2;
				for (int i = 0; i < 3; i++)
				{
					double y = size * 0.26 + step * i;
					context.fillEllipse(new Windows.Foundation.Rect(circleX - r, y - r, r * 2, r * 2), dot[i]);
					context.fill(new Windows.Foundation.Rect(lineStart, y - bar / 2, lineEnd - lineStart, bar), ColorAcheron.rgb(0xC7C7CC), bar / 2);
				}
			});

		public static PermissionType? from(string rawValue) =>
			System.Enum.GetValues<PermissionType>().Cast<PermissionType?>().FirstOrDefault(t => get_rawValue(t!.Value) == rawValue);

		public static IReadOnlyList<PermissionType> allCases => System.Enum.GetValues<PermissionType>();
	}

	static class PermissionTiles
	{
		public static Image tile(double size, Color background, Image? glyph, Color tint, double scale, Color? border = null)
			=> ImageRenderer.render(new Windows.Foundation.Size(size, size), context =>
			{
				var rect = new Windows.Foundation.Rect(0, 0, size, size);
				context.fill(rect, background, size * 0.22);
				// The border is stroked 1 unit wide on a rectangle inset by half a unit, with the
				// corner radius reduced by 0.5, so it stays inside the filled rounded tile.
				if (border is Color b) context.stroke(new Windows.Foundation.Rect(0.5, 0.5, size - 1, size - 1), b, 1, size * 0.22 - 0.5);
				// A null glyph leaves a plain tile. Otherwise the glyph is centred at scale times
				// the size.
				if (glyph == null) return;
				double glyphSize = size * scale;
				ImageContextTint.draw(context, glyph, new Windows.Foundation.Rect((size - glyphSize) / 2, (size - glyphSize) / 2, glyphSize, glyphSize), tint);
			});
	}
}
