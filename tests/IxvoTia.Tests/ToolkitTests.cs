using Acheron;
using Xunit;

namespace IxvoTia.Tests;

/// <summary>The toolkit rules the program's jobs rest on: the boot graph, formatting, JSON and lookups.</summary>
public class ToolkitTests
{
	[Fact]
	public void PondSkipsWhatDependsOnAFailedPebble()
	{
		var pond = new Pond();
		var start = pond.pebble("Start", done => done(true));
		var login = pond.pebble("Is Logged In?", done => done(false));
		var load = pond.pebble("Load", done => done(true));
		start.ready = () => true;
		login.ready = () => start.succeeded;
		load.ready = () => login.succeeded;
		// Login fails, so load's ready never holds and it ends skipped.
		Assert.True(pond.test([start], [login]));
		Assert.True(load.skipped);
		// The check fails once load, which was skipped, is expected among the successes.
		Assert.False(pond.test([start, load], [login]));
	}

	[Fact]
	public void FormatReadsPrintfSpecifiers()
	{
		// Positional arguments: "%2$@ %1$@" with "a", "b" gives "b a". "%03d" pads 7 to "007",
		// "%.2f" turns 3.5 into "3.50", and "%%" is a literal percent sign.
		Assert.Equal("b a", StringAcheron.format("%2$@ %1$@", "a", "b"));
		Assert.Equal("007 / 3.50 / 100%", "%03d / %.2f / %d%%".format(7, 3.5, 100));
		// A position past the given arguments is left as written.
		Assert.Equal("%3$@", StringAcheron.format("%3$@", "only"));
	}

	[Fact]
	public void JsonRoundTripsNestedValues()
	{
		var parsed = JSON.parse("""{"a":[1,2.5,"x",null,true],"b":{"c":"d"}}""") as Dictionary<string, object>;
		Assert.NotNull(parsed);
		var list = Assert.IsType<List<object>>(parsed["a"]);
		Assert.Equal(5, list.Count);
		Assert.Equal("d", ((Dictionary<string, object>)parsed["b"])["c"]);
		// Stringify must give the same text after a parse round trip.
		Assert.Equal(JSON.stringify(parsed), JSON.stringify(JSON.parse(JSON.stringify(parsed))));
	}

	[Fact]
	public void UserDefaultsReadBackWhatWasWrittenAfterARestart()
	{
		var name = "toolkit-test-" + Guid.NewGuid().ToString("N");
		var store = new UserDefaults(name);
		store.set(2.5, "ratio");
		store.set(7, "count");
		store.set(new List<object> { "a", "b" }, "names");
		store.set("gone", "temporary");
		// Setting null removes the key.
		store.set(null, "temporary");
		// A second store of the same name stands for the next launch reading from disk.
		var reread = new UserDefaults(name);
		Assert.Equal(2.5, reread.@double("ratio"));
		Assert.Equal(7, reread.integer("count"));
		Assert.Equal(["a", "b"], reread.stringArray("names"));
		Assert.False(reread.contains("temporary"));
		// Removes the randomly named store, so runs leave nothing behind.
		reread.removeAll();
	}

	[Fact]
	public void LocalizedFallsBackToTheKey()
	{
		Assert.Equal("No Such Key 1234", "No Such Key 1234".localized);
		Assert.Equal("No Such Key 1234", StringAcheron.localized("No Such Key 1234"));
	}
}
