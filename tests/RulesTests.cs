/*
 * Checks how Rules turns settings and a player's record into a drop multiplier, and how it scales
 * counts, filters attackers and validates catch-up requests. Read parses settings lines and fails
 * the test on any parse error. Player builds a record for Ann with a given catch-up tier and
 * killed bosses. The expected numbers follow the TierTable rows: RoundLog and Copper are Elder
 * items, Guck is a Bonemass item, Obsidian is a Moder item, and Raspberry is credited to no tier.
 */
using BeenThere;
using Xunit;

public class RulesTests
{
    /// <summary>
    /// WorldStateTests reuses this helper to build its settings.
    /// </summary>
    internal static Settings Read(params string[] lines)
    {
        var s = Settings.FromLines(lines, out var error);
        Assert.Null(error);
        return s;
    }

    static PlayerRecord Player(string catchUp, params string[] kills)
    {
        // Null and "" are kept apart: the tests treat a null CatchUp as unset, which falls back to
        // the server's DefaultCatchUp, and "" as opted out.
        var p = new PlayerRecord("Ann") { CatchUp = catchUp };
        p.Kills.UnionWith(kills);
        return p;
    }

    [Fact]
    public void TierRateGoesToPlayersWhoseKillsHoldTheItemsTier()
    {
        var s = Read("TierRate=3");
        var elder = Player(null, "Elder");
        // With Elder killed, RoundLog, an Elder item matched in any case, gets the rate 3, while a
        // player who killed only Eikthyr gets 1.
        Assert.Equal(3f, Rules.Multiplier(s, elder, "roundlog"));
        Assert.Equal(1f, Rules.Multiplier(s, Player(null, "Eikthyr"), "RoundLog"));
        // Copper is in Exclusions.Metals, so the tier rate leaves it at 1 unless TierRateMetals is
        // true.
        Assert.Equal(1f, Rules.Multiplier(s, elder, "Copper"));
        Assert.Equal(3f, Rules.Multiplier(Read("TierRate=3", "TierRateMetals=true"), elder, "Copper"));
        // Creature drops get the tier rate too, unless CreatureDrops=false brings TrollHide down
        // to 1.
        Assert.Equal(3f, Rules.Multiplier(s, elder, "TrollHide", creature: true));
        Assert.Equal(1f, Rules.Multiplier(Read("TierRate=3", "CreatureDrops=false"), elder, "TrollHide", creature: true));
    }

    [Fact]
    public void CatchUpRatesStackableItemsAtOrBelowTheCatchUpTier()
    {
        var s = Read("CatchUpRate=4", "Excluded=Stone, Resin");
        var bonemass = Player("bonemass");
        // A Bonemass catch-up rates items of Bonemass and lower tiers: Guck (Bonemass) and
        // RoundLog (Elder) get 4, and Obsidian (Moder) stays at 1.
        Assert.Equal(4f, Rules.Multiplier(s, bonemass, "Guck"));
        Assert.Equal(4f, Rules.Multiplier(s, bonemass, "RoundLog"));
        Assert.Equal(1f, Rules.Multiplier(s, bonemass, "Obsidian"));
        // Resin is on the Excluded list, written as a comma list with spaces, and a non-stackable
        // Flint is also left at 1.
        Assert.Equal(1f, Rules.Multiplier(s, bonemass, "Resin"));
        Assert.Equal(1f, Rules.Multiplier(s, bonemass, "Flint", stackable: false));
    }

    [Fact]
    public void CatchUpFallsBackToTheServerDefaultAndHonoursOptingOut()
    {
        var s = Read("DefaultCatchUp=Elder");
        // With no CatchUp set, the server's DefaultCatchUp of Elder applies and RoundLog gets 2
        // under the default rates; a player who opted out gets 1.
        Assert.Equal(2f, Rules.Multiplier(s, Player(null), "RoundLog"));
        Assert.Equal(1f, Rules.Multiplier(s, Player(""), "RoundLog"));
    }

    [Fact]
    public void ScopeEverywhereRatesUntieredItemsBySourceTier()
    {
        var elder = Player("Elder");
        // The last argument is a source tier. Raspberry has no tier of its own, so it gets 1 under
        // the default scope. With Scope=Everywhere it is rated by its source: Eikthyr is at or
        // below the Elder catch-up, giving 2, while Moder is above it, giving 1.
        Assert.Equal(1f, Rules.Multiplier(Read(), elder, "Raspberry", "Eikthyr"));
        Assert.Equal(2f, Rules.Multiplier(Read("Scope=Everywhere"), elder, "Raspberry", "Eikthyr"));
        Assert.Equal(1f, Rules.Multiplier(Read("Scope=Everywhere"), elder, "Raspberry", "Moder"));
        // A DeerHide creature drop with CreatureDrops=false stays at 1 under the default scope but
        // is caught up to 2 with Scope=everywhere, whose value is read in any case.
        Assert.Equal(1f, Rules.Multiplier(Read("CreatureDrops=false"), elder, "DeerHide", creature: true));
        Assert.Equal(2f, Rules.Multiplier(Read("CreatureDrops=false", "Scope=everywhere"), elder, "DeerHide", creature: true));
    }

    [Fact]
    public void DropsWithNoAttackerFollowTheServersMode()
    {
        // Only Elder's boss key is set, so in WorldKey mode RoundLog (Elder) gets 2 and Guck
        // (Bonemass) gets 1.
        System.Func<string, bool> keys = k => k == "defeated_gdking";
        var worldKey = Read("NoAttacker=WorldKey");
        Assert.Equal(2f, Rules.MultiplierNoAttacker(worldKey, "RoundLog", keys, null));
        Assert.Equal(1f, Rules.MultiplierNoAttacker(worldKey, "Guck", keys, null));
        // ZoneOwner mode rates drops by the zone owner's record and gives 1 when there is no
        // owner; the default mode gives 1 even with an Elder owner.
        var zoneOwner = Read("NoAttacker=ZoneOwner");
        Assert.Equal(2f, Rules.MultiplierNoAttacker(zoneOwner, "RoundLog", keys, Player(null, "Elder")));
        Assert.Equal(1f, Rules.MultiplierNoAttacker(zoneOwner, "RoundLog", keys, null));
        Assert.Equal(1f, Rules.MultiplierNoAttacker(Read(), "RoundLog", keys, Player(null, "Elder")));
    }

    [Fact]
    public void ScaleAddsTheFractionWhenTheRollIsUnderIt()
    {
        // Scale gives the whole part of count times rate, plus one when the roll is under the
        // fraction. For example, 5 × 1.5 = 7.5, so a roll of 0.4 (under 0.5) gives 8 and a roll of
        // 0.6 gives 7. A rate of 1 leaves no fraction, so 5 stays 5.
        Assert.Equal(5, Rules.Scale(5, 1f, () => 0f));
        Assert.Equal(8, Rules.Scale(5, 1.5f, () => 0.4f));
        Assert.Equal(7, Rules.Scale(5, 1.5f, () => 0.6f));
    }

    [Fact]
    public void AttackersAreDistinctNonEmptyAndFiltered()
        => Assert.Equal(new[] { "Ann", "Bo" },
            Rules.Attackers(new[] { "Ann", "", null, "Ann", "Cy", "Bo" }, n => n != "Cy"));

    [Fact]
    public void CatchUpRequestsAreValidated()
    {
        // The unknown-tier message lists every tier in table order; Eikthyr is missing from
        // AllowedCatchUp; Yagluth is allowed but lies above MaxCatchUp=Bonemass.
        var s = Read("AllowedCatchUp=Elder, Bonemass, Yagluth", "MaxCatchUp=Bonemass");
        Assert.Equal("unknown tier Troll; tiers are Eikthyr, Elder, Bonemass, Moder, Yagluth, Queen, Fader",
            Rules.ValidateCatchUp(s, "Troll", out _));
        Assert.Contains("not an allowed", Rules.ValidateCatchUp(s, "Eikthyr", out _));
        Assert.Equal("catch-up is capped at Bonemass", Rules.ValidateCatchUp(s, "Yagluth", out _));
        // "none" is accepted and gives "", the opted-out value, as the canonical form; a tier name
        // is trimmed and returned in the table's casing.
        Assert.Null(Rules.ValidateCatchUp(s, "none", out var canonical));
        Assert.Equal("", canonical);
        Assert.Null(Rules.ValidateCatchUp(s, " bonemass ", out canonical));
        Assert.Equal("Bonemass", canonical);
    }
}
