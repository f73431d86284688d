/*
 * Maps vault entry kinds and vault fields to how they're shown: localized titles, icon asset names
 * and tile colors for each kind, and a label, sensitivity flag, keyboard type and capitalization
 * hint for each field. C# extension blocks make these read as properties on VaultEntryKind and
 * VaultField. Kinds fall back to the secure-note look; fields are matched by their key string.
 */
using Acheron;

namespace IxvoTia;

/// Vault item kind's display titles and icons.
public static class VaultEntryKindPresentation {
	/// <summary>
	/// All three switches list the same eight kinds and send any other value to the secure-note
	/// arm. A new kind needs an arm in each switch, or it shows as a secure note.
	/// </summary>
	extension(VaultEntryKind kind) {
		// Each arm passes its English text through localized when the property is read, so the
		// title is looked up on every access.
		public string title => kind switch {
			VaultEntryKind.login => "Login".localized,
			VaultEntryKind.creditCard => "Credit Card".localized,
			VaultEntryKind.identity => "Identity".localized,
			VaultEntryKind.bankAccount => "Bank Account".localized,
			VaultEntryKind.driversLicense => "Driver’s License".localized,
			VaultEntryKind.passport => "Passport".localized,
			VaultEntryKind.socialSecurityNumber => "Social Security Number".localized,
			VaultEntryKind.apiCredential => "API Credential".localized,
			_ => "Secure Note".localized,
		};

		// Returns an asset name, not an image. VaultItemCell.load hands it to Image.named, so the
		// name must match an image asset exactly.
		public string iconName => kind switch {
			VaultEntryKind.login => "vaultLogin",
			VaultEntryKind.creditCard => "vaultCreditCard",
			VaultEntryKind.identity => "vaultIdentity",
			VaultEntryKind.bankAccount => "vaultBankAccount",
			VaultEntryKind.driversLicense => "vaultDriversLicense",
			VaultEntryKind.passport => "vaultPassport",
			VaultEntryKind.socialSecurityNumber => "vaultSocialSecurityNumber",
			VaultEntryKind.apiCredential => "vaultAPICredential",
			_ => "vaultSecureNote",
		};

		// Each color is a packed hex value passed to ColorAcheron.rgb, one per kind, with the
		// default arm again covering secure notes.
		public Windows.UI.Color tileColor => kind switch {
			VaultEntryKind.login => ColorAcheron.rgb(0x3D7BF4),
			VaultEntryKind.creditCard => ColorAcheron.rgb(0x2FA866),
			VaultEntryKind.identity => ColorAcheron.rgb(0x1FA2C4),
			VaultEntryKind.bankAccount => ColorAcheron.rgb(0x6A5AD8),
			VaultEntryKind.driversLicense => ColorAcheron.rgb(0xEE8A2B),
			VaultEntryKind.passport => ColorAcheron.rgb(0x2F4F9E),
			VaultEntryKind.socialSecurityNumber => ColorAcheron.rgb(0x1E9C8B),
			VaultEntryKind.apiCredential => ColorAcheron.rgb(0x56606E),
			_ => ColorAcheron.rgb(0xE5AE1F),
		};
	}

	/// <summary>
	/// Every member matches vaultField.key exactly and case-sensitively. A null or unlisted key
	/// gets displayLabel's fallback, which is the non-empty label, then the key, then an empty
	/// string. It is also not sensitive, uses the default keyboard and doesn't capitalize words.
	/// "ssn" shows only as "Number", presumably because the kind title already names it.
	/// </summary>
	extension(VaultField vaultField) {
		/// What the vault's edit view shows next to a field, when it differs from the field's own label.
		public string displayLabel => vaultField.key switch {
			"firstName" => "First name".localized,
			"lastName" => "Last name".localized,
			"fullName" => "Full name".localized,
			"email" => "Email".localized,
			"phone" => "Phone".localized,
			"address" => "Address".localized,
			"address2" => "Apt, suite, etc.".localized,
			"city" => "City".localized,
			"region" => "State / Province".localized,
			"postalCode" => "ZIP / Postal code".localized,
			"country" => "Country".localized,
			"birthDate" => "Date of birth".localized,
			"bankName" => "Bank name".localized,
			"accountHolder" => "Account holder".localized,
			"routingNumber" => "Routing number".localized,
			"accountNumber" => "Account number".localized,
			"iban" => "IBAN".localized,
			"swift" => "SWIFT / BIC".localized,
			"licenseNumber" => "License number".localized,
			"issueDate" => "Issue date".localized,
			"expiryDate" => "Expiry date".localized,
			"passportNumber" => "Passport number".localized,
			"nationality" => "Nationality".localized,
			"knownTravelerNumber" => "Known Traveler Number".localized,
			"website" => "Website".localized,
			"username" => "Username".localized,
			"apiKey" => "API key".localized,
			"ssn" => "Number".localized,
			_ => vaultField.label is { Length: > 0 } label ? label : vaultField.key ?? "",
		};

		// True for just these six keys. routingNumber, for instance, is not sensitive even though
		// accountNumber is, and a null key matches none of them.
		public bool isSensitive => vaultField.key is
			"accountNumber" or "iban" or "licenseNumber" or "passportNumber" or "apiKey" or "ssn";

		/// What the field's text entry should offer the system while it's focused.
		public TextField.KeyboardType keyboardType => vaultField.key switch {
			"email" => TextField.KeyboardType.email,
			"phone" => TextField.KeyboardType.phone,
			"routingNumber" or "accountNumber" or "ssn" => TextField.KeyboardType.number,
			"website" => TextField.KeyboardType.url,
			_ => TextField.KeyboardType.@default,
		};

		/// Whether the field's on-screen keyboard should capitalize as you type: names and addresses
		/// and bank names, but not a card number or an account number, which would just look wrong.
		public bool capitalizesWords => vaultField.key is
			"firstName" or "lastName" or "fullName" or "address2" or "bankName" or "address" or "country" or "city" or "region" or "accountHolder" or "nationality";
	}
}
