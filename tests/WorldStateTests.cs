/*
 * Checks WorldState, the per-world record of each player's boss kills and catch-up tier, with its
 * text save format. It also checks Wire, which packs settings and state into one message. Credit
 * comes in two forms: one takes a Tier and settings and reports whose catch-ups it ended, the
 * other takes a tier name, as admin edits do. The edit methods return whether anything changed,
 * and the tests check this by repeating each call.
 */
using BeenThere;
using Xunit;

public class WorldStateTests
{
    [Fact]
    public void BossKillCreditsAndEndsCatchUpsAtOrBelowItsTier()
    {
        var s = new Settings();
        var ws = new WorldState();
        ws.SetCatchUp("Ann", "Bonemass");
        ws.SetCatchUp("Bo", "Moder");
        // Killing Bonemass ends Ann's Bonemass catch-up but not Bo's Moder one, which lies above
        // it. "bad;name" holds ';', the field separator of the save lines, and gets no record.
        Assert.True(ws.Credit(new[] { "Ann", "Bo", "bad;name" }, s.Tiers.ByName("Bonemass"), s, out var disarmed));
        Assert.Equal(new[] { "Ann" }, disarmed);
        // An ended catch-up becomes "", the opted-out value, not null.
        Assert.Equal("", ws.Get("Ann").CatchUp);
        Assert.Equal("Moder", ws.Get("Bo").CatchUp);
        Assert.Contains("Bonemass", ws.Get("Bo").Kills);
        Assert.Null(ws.Get("bad;name"));
    }

    [Fact]
    public void AdminEditsReportWhetherAnythingChanged()
    {
        // The words from index 1 up to the next-to-last are rejoined with spaces as the player
        // name, and the last word is the tier; with a tier word alone the split fails.
        Assert.True(Rules.SplitPlayerAndTier(new[] { "credit", "Ann", "Lee", "elder" }, 1, out var player, out var tier));
        Assert.Equal("Ann Lee", player);
        Assert.False(Rules.SplitPlayerAndTier(new[] { "credit", "elder" }, 1, out _, out _));
        Assert.Equal("Ann Lee", Rules.NameAfter(new[] { "reset", "Ann", "Lee" }, 1));
        var s = new Settings();
        // ValidateTier rejects an unknown tier and returns a known one in the table's casing.
        Assert.StartsWith("unknown tier", Rules.ValidateTier(s, "Troll", out _));
        Assert.Null(Rules.ValidateTier(s, tier, out var canonical));
        Assert.Equal("Elder", canonical);
        var ws = new WorldState();
        // Crediting a tier already held, uncrediting one not held and setting the same catch-up
        // again each return false; Uncredit matches the tier name in any case.
        Assert.True(ws.Credit(new[] { player }, canonical));
        Assert.False(ws.Credit(new[] { player }, canonical));
        Assert.True(ws.Uncredit(player, "elder"));
        Assert.False(ws.Uncredit(player, "elder"));
        Assert.True(ws.SetCatchUp(player, "Moder"));
        Assert.False(ws.SetCatchUp(player, "Moder"));
    }

    [Fact]
    public void SaveFileRoundTrips()
    {
        // The round trip keeps the world name, a name with a space, the kills and an opted-out ""
        // catch-up.
        var ws = new WorldState { World = "Dawn" };
        ws.Credit(new[] { "Ann Lee" }, "Elder");
        ws.SetCatchUp("Ann Lee", "");
        ws.SetCatchUp("Bo", "Moder");
        // GetOrAdd makes a record whose CatchUp stays null, and the save keeps that null apart
        // from "".
        ws.GetOrAdd("Cy");
        var back = WorldState.Parse(ws.Serialize(), out var error);
        Assert.Null(error);
        Assert.Equal("Dawn", back.World);
        Assert.Contains("Elder", back.Get("Ann Lee").Kills);
        Assert.Equal("", back.Get("Ann Lee").CatchUp);
        Assert.Equal("Moder", back.Get("Bo").CatchUp);
        Assert.Null(back.Get("Cy").CatchUp);
    }

    [Theory]
    [InlineData("junk", "unknown line")]
    [InlineData("player=Ann;kills", "field without '='")]
    [InlineData("player=Ann;mood=glum", "unknown field")]
    [InlineData("player=Ann\nplayer=ann", "bad or repeated player")]
    public void ParseRefusesWhatItCannotRead(string text, string error)
    {
        // On any of these, Parse gives null and an error that starts with the reason.
        Assert.Null(WorldState.Parse(text, out var e));
        Assert.StartsWith(error, e);
    }

    [Fact]
    public void WireCarriesSettingsAndRecord()
    {
        var s = RulesTests.Read("TierRate=1.5", "Scope=Everywhere", "Excluded=Stone, Wood");
        var ws = new WorldState();
        ws.Credit(new[] { "Ann" }, "Elder");
        // Pack and Unpack carry both settings and state unchanged. Unpack returns false with an
        // error for text without the [settings] and [state] sections and for a setting it can't
        // read.
        Assert.True(Wire.Unpack(Wire.Pack(s, ws), out var s2, out var ws2, out var error));
        Assert.Equal(s.Lines(), s2.Lines());
        Assert.Equal(ws.Serialize(), ws2.Serialize());
        Assert.False(Wire.Unpack("hello", out _, out _, out error));
        Assert.Equal("not a BeenThere wire message", error);
        Assert.False(Wire.Unpack("[settings]\nTierRate=fast\n[state]\n", out _, out _, out error));
        Assert.Equal("unreadable value: TierRate=fast", error);
    }

    [Theory]
    [InlineData("TierRate", "setting without '='")]
    [InlineData("Colour=red", "unknown setting")]
    [InlineData("Scope=7", "unreadable value")]
    public void SettingsRefuseWhatTheyCannotRead(string line, string error)
    {
        // Comment and blank lines are skipped, so only the last line fails, and the error is the
        // reason, a colon and the line as written.
        Assert.Null(Settings.FromLines(new[] { "# ok", "", line }, out var e));
        Assert.Equal(error + ": " + line, e);
    }
}
