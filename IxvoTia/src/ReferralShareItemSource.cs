/*
 * Builds the share-sheet payload for a referral code. It sets a title that uses the sender's first
 * name when one is known, a join link carrying the code, tracking parameters and the UI language,
 * optional logo and card images, and a text message that ends with the link.
 */
using System;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Streams;
using Acheron;

namespace IxvoTia
{
	public class ReferralShareItemSource
	{
		readonly string code;

		public ReferralShareItemSource(string code) => this.code = code;

		public static Uri joinURL(string code) => new Uri($"{Config.joinBaseURLString}/{code}?utm_source=ixvotia&utm_medium=share-link&utm_campaign=referral-program&lang={Localization.language}");

		Uri link => joinURL(code);

		/// <summary>
		/// Takes the first space-separated token of the trimmed user name, so "A B" gives "A". A
		/// null or blank name gives an empty string.
		/// </summary>
		static string senderFirstName => (Observers.userDefaults.userName ?? "").Trim()
			.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";

		string message => StringAcheron.get_localized("Daltalia is your personal AI assistant for phone calls, making and answering calls from your own number. Join with this link to get a free trial:") + " " + link.AbsoluteUri;

		/// <summary>
		/// The title depends on whether a first name was found. The logo and thumbnail are set only
		/// when PNG encoding returns data, while the link and the text are always set.
		/// </summary>
		public void fill(DataRequest request)
		{
			string invite = senderFirstName;
			request.Data.Properties.Title = invite.Length == 0
				? StringAcheron.get_localized("You've been invited to try Daltalia")
				: StringAcheron.format(StringAcheron.get_localized("%@ sent you an invite to Daltalia"), invite);
			request.Data.Properties.ContentSourceWebLink = link;
			var logoPNG = ImagePNG.pngData(Daltalia.appIconImage);
			if (logoPNG != null)
				request.Data.Properties.Square30x30Logo = streamReference(logoPNG);
			var cardPNG = ImagePNG.pngData(ReferralInviteCardRenderer.render(code));
			if (cardPNG != null)
				request.Data.Properties.Thumbnail = streamReference(cardPNG);
			request.Data.SetText(message);
		}

		/// <summary>
		/// Wraps the PNG bytes in an in-memory stream so they can be passed as a share image
		/// reference.
		/// </summary>
		static RandomAccessStreamReference streamReference(byte[] png)
			=> RandomAccessStreamReference.CreateFromStream(new MemoryStream(png).AsRandomAccessStream());
	}
}
