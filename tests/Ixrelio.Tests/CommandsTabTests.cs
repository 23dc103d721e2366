using System.Collections.ObjectModel;
using System.Linq;
using Ixrelio.Common.Model;
using Xunit;

/// <summary>
/// Commands tab (J15–J20): the rule, variable and question/answer lists. The pack and editor view models go through
/// AppBootstrap, so those jobs are driven through the services under them (CommandsTabServiceTests).
/// </summary>
public class CommandsTabTests
{
    [Fact]
    public void StaticVariablesKeepExactlyOneBlankRowForTyping()
    {
        // PacksViewModel creates the tab with new StaticVariablesViewModel() and hands it the
        // selected pack's Variables.
        var variables = new StaticVariablesViewModel();
        var packVariables = new ObservableCollection<StaticVariable> { new StaticVariable("city", "Vilnius") };

        variables.SetVariables(packVariables);
        Assert.Equal(2, packVariables.Count);
        Assert.Equal("", packVariables[1].Key);
        Assert.True(variables.VariableViewModels[0].IsValid);
        Assert.False(variables.VariableViewModels[1].IsRemoveVisible);

        // Removing the only filled row leaves the blank row alone, not two blanks.
        variables.VariableViewModels[0].RemoveCommand.Execute(null);
        Assert.Single(packVariables);
        Assert.Equal("", packVariables[0].Key);

        // A pack without variables gets a list of its own with the blank row, also on the first call.
        variables.SetVariables(null);
        Assert.Single(variables.VariableViewModels);
        var first = new StaticVariablesViewModel();
        first.SetVariables(null);
        Assert.Single(first.VariableViewModels);
    }

    [Fact]
    public void QuestionsAndAnswersFirstLoadedWithoutCollectionsGetEmptyLists()
    {
        // PacksViewModel loads the tab with null collections while no pack is selected.
        var qa = new QuestionAnswerViewModel();
        var loaded = new System.Threading.ManualResetEventSlim();
        qa.PropertyChanged += (sender, e) => { if (e.PropertyName == nameof(qa.AnswersView)) loaded.Set(); };

        qa.LoadCollections(null, null, null);

        Assert.True(loaded.Wait(5000));
        Assert.Empty(qa.QuestionViewModels);
        Assert.Empty(qa.AnswerViewModels);
    }
}
