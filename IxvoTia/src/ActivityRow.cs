/*
 * Activity list rows as records; a Call row reports its call's start timestamp, or 0 when it has
 * none.
 */
namespace IxvoTia
{
	public abstract record ActivityRow
	{
		public static ActivityRow call(CallDelegate call) => new Call(call);

		/// <summary>
		/// Any row that isn't a Call reports 0.
		/// </summary>
		public long timestamp => this is Call row ? row.call.start_timestamp.GetValueOrDefault() : 0L;

		public sealed record Call : ActivityRow
		{
			public readonly CallDelegate call;

			public Call(CallDelegate call)
			{
				this.call = call;
			}
		}
	}
}
