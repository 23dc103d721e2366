using Ixrelio.Common.Model;
using Xunit;

public class ComparisonTests
{
    [Fact]
    public void RuleComparisonSelectsChangedRulesAndMarksMissingOnesRemoved()
    {
        var changed = new RuleComparison(new Rule("hello", "hi"), new Rule("hello", "hey"));
        var same = new RuleComparison(new Rule("a", "b"), new Rule("a", "b"));
        var removed = new RuleComparison(new Rule("a", "b"));

        Assert.True(changed.IsReplacementDifferent);
        Assert.False(changed.IsWordDifferent);
        Assert.True(changed.IsSelected);
        Assert.False(same.IsSelected);
        Assert.True(removed.IsRemoved);
        Assert.True(removed.IsSomethingDifferent);
    }
}
