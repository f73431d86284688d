/*
 * Wraps a stored contact record with display helpers and resolves profile images for contacts,
 * phone numbers and calls. A Contact is built either from a stored record or from a name and
 * number; in the second case a new record is created with a fresh id and the current user's id.
 * phoneKey is derived once from the number and is used both for the thumbnail index lookup and for
 * the check against the user's own number. The profileImage overloads return an Image at once. The
 * setProfileImage overloads write into an ImageView instead and can also fetch a signed device
 * photo or a stored image URL. signingPhotos records which device photo path each view is waiting
 * for, so a late callback meant for a reused view is dropped.
 */
using Acheron;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace IxvoTia;

public class Contact : Observed
{
	/// <summary>
	/// Stored record; id, contactKey, imageURL, emails, card, introduction and the overridden
	/// members all read through it.
	/// </summary>
	public ContactStruct raw;

	public string? name;
	public string? phoneNo;
	/// <summary>
	/// Set only in the constructors, from phoneNo.toE164(), so later assignments to phoneNo or name
	/// do not change the thumbnail or user lookups.
	/// </summary>
	public readonly string? phoneKey;
	public string? sourceContactId;
	public string? phoneLabel;
	public int? phoneOrder;

	public string id => iden;
	public string contactKey => raw.id;
	public string? phoneNumber => phoneNo;
	public string displayName
	{
		get
		{
			// A name equal to the number, or starting with '+', is treated as a phone number and
			// formatted; any other name is name-cased.
			if (name == phoneNo || name.StartsWith('+'))
			{
				return Daltalia.formatPhoneNumber(name);
			}
			else
			{
				return name.nameCased;
			}
		}
	}

	public string? displayPhoneLabel =>
		localizedContactPhoneLabel(phoneLabel);

	/// <summary>
	/// All numbers from one device contact share "device:&lt;sourceId&gt;" and group together;
	/// without a source id, each record groups alone under its raw.id.
	/// </summary>
	public string groupingKey => sourceContactId is { } sourceId
		? "device:" + sourceId
		: "contact:" + contactKey;

	public IntroductionPreferenceStruct introduction => raw.body.introduction;

	public Image? thumbnailImage => phoneKey is { } key
		? ContactsObserver.thumbnailsIndex.GetValueOrDefault(key)
		: null;

	public string imageURL => raw.imageUrl;

	/// <summary>
	/// When the record has no emails, a new empty list is returned, so items added to it are not
	/// kept in raw.
	/// </summary>
	public List<string> emails => raw.body.emails ?? new List<string>();

	public ContactCard? card => raw.body.card;

	public Contact(ContactStruct raw)
	{
		this.raw = raw;
		// Null fields in the record become empty strings, so name and phoneNo are non-null after
		// this constructor.
		name = raw.name ?? "";
		phoneNo = raw.phoneNo ?? "";
		phoneKey = phoneNo.toE164();
	}

	public Contact(string name, string phoneNo, string? sourceContactId = null, string? phoneLabel = null, int? phoneOrder = null)
	{
		this.name = name;
		this.phoneNo = phoneNo;
		phoneKey = phoneNo.toE164();
		this.sourceContactId = sourceContactId;
		this.phoneLabel = phoneLabel;
		this.phoneOrder = phoneOrder;
		// The id is a fresh uuid, so two Contacts built from the same name and number get
		// different iden and contactKey values.
		raw = new ContactStruct
		{
			id = StringAcheron.uuid(),
			userId = Observers.user.userId,
			name = name,
			phoneNo = phoneNo,
			imageUrl = null,
			body = new ContactBody { memory = null },
			createdAt = Date.now,
			updatedAt = Date.now
		};
	}

	/// <summary>
	/// Overwrites all three device fields; passing null clears them. phoneKey is left unchanged.
	/// </summary>
	public void load(ContactDeviceMetadata? deviceMetadata)
	{
		sourceContactId = deviceMetadata?.sourceContactId;
		phoneLabel = deviceMetadata?.phoneLabel;
		phoneOrder = deviceMetadata?.phoneOrder;
	}

	public override string iden => raw.id;

	public override Date updatedAt => raw.updatedAt;

	public static string? localizedContactPhoneLabel(string? label)
	{
		var raw = label?.Trim() ?? "";
		// An empty or whitespace-only label maps to the localized "Mobile".
		if (raw.Length == 0) return "Mobile".localized;

		// The null separator splits on any whitespace, so runs of spaces collapse: "Work_Phone"
		// becomes "work phone" and maps to the localized "Work".
		var normalized = string.Join(" ",
			raw.Replace("_", " ")
				.Replace("-", " ")
				.Split((char[])null!, StringSplitOptions.RemoveEmptyEntries));
		normalized = normalized.ToLowerInvariant();

		return normalized switch
		{
			"mobile" or "mobile phone" or "cell" or "cell phone" or "cellular" => "Mobile".localized,
			"iphone" => "iPhone",
			"apple watch" or "watch" => "Apple Watch",
			"main" or "primary" => "Main",
			"home" or "home phone" => "Home".localized,
			"office" or "work" or "work phone" or "business" => "Work".localized,
			"school" => "School",
			"other" => "Other".localized,
			"home fax" => "Home Fax",
			"office fax" or "work fax" => "Work Fax",
			"other fax" => "Other Fax",
			"pager" => "Pager",
			"fixed line" or "landline" or "fixed phone" or "fixed" or "land line" or "fixed telephone" => "Landline".localized,
			"facsimile" or "fax" => "Fax".localized,
			"voip" or "voice over ip" or "internet phone" => "VoIP".localized,
			"phone" or "telephone" => "Phone".localized,
			_ => raw
		};
	}
	/// <summary>
	/// False when phoneKey is null or when the user's number has no E.164 form.
	/// </summary>
	public static bool isTheUser(string? phoneKey) => phoneKey != null && (Observers.user.phoneNumber.toE164()) is { } userKey && phoneKey == userKey;
	/// <summary>
	/// Weak keys: an entry does not keep its view alive, and it disappears once the view is
	/// collected.
	/// </summary>
	static readonly ConditionalWeakTable<ImageView, string> signingPhotos = new();

	public static Image profileImage(Contact contact)
	{
		if (contact.phoneKey is { } key && ContactsObserver.thumbnailsIndex.GetValueOrDefault(key) is { } image)
		{
			return image;
		}
		else if (isTheUser(contact.phoneKey))
		{
			return ProfileImages.userProfileImage();
		}
		else
		{
			return ProfileImages.generateProfileImage(contact.displayName);
		}
	}

	public static Image profileImage(string forPhoneNumber)
	{
		// A number without an E.164 form is used as given. The original string, not the key, seeds
		// the generated image.
		var key = forPhoneNumber.toE164() ?? forPhoneNumber;
		if (Observers.contacts.contact(key) is { } contact)
		{
			return profileImage(contact);
		}
		else if (isTheUser(key))
		{
			return ProfileImages.userProfileImage();
		}
		else
		{
			return ProfileImages.generateProfileImage(forPhoneNumber);
		}
	}

	public static Image profileImage(CallDelegate call)
	{
		// Calls that are not phone calls show the assistant avatar at size 128, or the app icon
		// when there is no owning assistant.
		if (call is Schedule { isPhoneCall: false } schedule)
		{
			if (schedule.owningAssistant is { } assistant)
			{
				return AssistantAvatar.image(assistant.avatar, schedule.assistantName, 128);
			}
			else
			{
				return Daltalia.appIconImage;
			}
		}
		else
		{
			var forPhoneNumber = call.contactNumber?.toE164();

			if (forPhoneNumber != null && Observers.contacts.contact(forPhoneNumber) is { } contact)
			{
				return profileImage(contact);
			}
			else if (isTheUser(forPhoneNumber))
			{
				return ProfileImages.userProfileImage();
			}
			else
			{
				return ProfileImages.generateProfileImage(call.contact_name ?? "Unknown".localized);
			}
		}

	}

	public static void setProfileImage(Contact contact, ImageView on)
	{
		// Dropping any pending entry first stops a signing callback from an earlier call on this
		// view from replacing what this call shows.
		signingPhotos.Remove(on);
		if (contact.phoneKey is { } key && ContactsObserver.thumbnailsIndex.GetValueOrDefault(key) is { } image)
		{
			on.cancelLoadImage();
			on.image = image;
		}
		else if (isTheUser(contact.phoneKey))
		{
			on.cancelLoadImage();
			on.image = ProfileImages.userProfileImage();
		}
		else if (contact.raw.body.devicePhoto is { } devicePath)
		{
			// Show the generated bubble immediately, then swap in the image once we have a
			// signed URL. Stale-check guards against the view being reused mid-fetch.
			var fallback = ProfileImages.generateProfileImage(contact.displayName);
			on.cancelLoadImage();
			on.image = fallback;
			signingPhotos.AddOrUpdate(on, devicePath);
			DaltaliaAPI.signMediaURL(devicePath, signed =>
			{
				DispatchQueue.main.async(() =>
				{
					// The callback applies only if the view's entry still names this path; a later
					// setProfileImage on the view has removed or replaced it.
					if (!signingPhotos.TryGetValue(on, out var current) || current != devicePath) return;
					signingPhotos.Remove(on);
					// If signing yields null, the fallback image set earlier stays on the view.
					if (signed != null)
					{
						on.loadImage(signed.AbsoluteUri, placeholder: fallback);
					}
				});
			});
		}
		else if (contact.imageURL is { } url)
		{
			// Unlike the other branches, this one does not cancel first; loadImage is handed a
			// generated placeholder.
			on.loadImage(url, placeholder: ProfileImages.generateProfileImage(contact.displayName));
		}
		else
		{
			on.cancelLoadImage();
			on.image = ProfileImages.generateProfileImage(contact.displayName);
		}
	}

	public static void setProfileImage(CallDelegate call, ImageView on)
	{
		signingPhotos.Remove(on);
		if (call is Schedule { isPhoneCall: false })
		{
			on.cancelLoadImage();
			on.image = profileImage(call);
		}
		else
		{
			var forPhoneNumber = call.contactNumber?.toE164();
			if (forPhoneNumber != null && Observers.contacts.contact(forPhoneNumber) is { } contact)
			{
				// Delegating to the Contact overload lets a device photo or image URL be used,
				// which profileImage(CallDelegate) does not do.
				setProfileImage(contact, on);
			}
			else if (isTheUser(forPhoneNumber))
			{
				on.cancelLoadImage();
				on.image = ProfileImages.userProfileImage();
			}
			else
			{
				// Like the other branches, this one cancels a pending image load first.
				on.cancelLoadImage();
				on.image = ProfileImages.generateProfileImage(call.contact_name ?? "Unknown".localized);
			}
		}
	}

	public static void setProfileImage(string forPhoneNumber, ImageView on)
	{
		// Like profileImage(string), a number without an E.164 form is looked up as given.
		var key = forPhoneNumber.toE164() ?? forPhoneNumber;
		if (Observers.contacts.contact(key) is { } contact)
		{
			setProfileImage(contact, on);
		}
		else
		{
			signingPhotos.Remove(on);
			on.cancelLoadImage();
			on.image = isTheUser(key) ? ProfileImages.userProfileImage() : ProfileImages.generateProfileImage(forPhoneNumber);
		}
	}
}
