/*
 * Answers a spoken phrase from a question-and-answer graph held in the command index. Run checks
 * that speech is idle and communication is enabled. FindQuestion then picks a question that
 * matches the lowercased phrase, and TryAnswer picks an enabled answer connected to it, then one
 * slash-separated variant of that answer's first action's first parameter. Respond delivers the
 * text either as command status or as speech. The question and answer last chosen stay in fields
 * between calls, so the next phrase first looks among questions that the previous answer links to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixrelio.Common;
using Jaldenex;

internal class AnswerResponder : ITaskRunner
{
    private INotifier notifier;
    private SessionStatisticsReporter statistics;
    private CommandIndex commandIndex;
    private SpeechQueue speechQueue;
    private ExecutionContext context;
    private UserExperienceSettings experience;

    /// <summary>
    /// Conversation state kept across Run calls; FindQuestion reads the answer's connections to
    /// continue a dialogue, and TryAnswer overwrites both.
    /// </summary>
    private Ixrelio.Common.Model.Question currentQuestion;
    private Ixrelio.Common.Model.Answer currentAnswer;

    /// <summary>
    /// Must be called before Run, which uses every stored reference; AppBootstrap calls it from its
    /// static constructor.
    /// </summary>
    public void Initialize(SessionStatisticsReporter statisticsReporter, CommandIndex index, SpeechQueue queue, UserExperienceSettings experienceSettings, ExecutionContext executionContext, INotifier notificationTarget)
    {
        statistics = statisticsReporter;
        speechQueue = queue;
        notifier = notificationTarget;
        experience = experienceSettings;
        context = executionContext;
        commandIndex = index;
    }

    public Ixrelio.Common.Model.Question CurrentQuestion
    {
        get { return currentQuestion; }
        private set { currentQuestion = value; }
    }

    public Ixrelio.Common.Model.Answer CurrentAnswer
    {
        get { return currentAnswer; }
        private set { currentAnswer = value; }
    }

    /// <summary>
    /// Returns true only when a reply was delivered; every refusal, missing match or thrown
    /// exception yields false, and exceptions are logged to the phrase rather than rethrown.
    /// </summary>
    public bool Run(PendingPhrase phrase, IntentRequest request, bool force = false, List<Ixrelio.Common.Model.StaticVariable> variables = null)
    {
        try
        {
            string text = phrase.Text;

            if (speechQueue.HasActiveSpeech || !experience.UseCommunication)
            {
                phrase.CommandInfo.Log("Communication is disabled in settings", Ixrelio.Common.Enums.NotificationType.Error, LogLevel.Normal);

                return false;
            }

            Ixrelio.Common.Model.Question question = FindQuestion(text);

            // An answered phrase stops the runners after this one, so dictation does not type it.
            if (!TryAnswer(question, phrase))
                return false;

            statistics.IncrementCommunications();
            return true;
        }
        catch (Exception exception)
        {
            phrase.CommandInfo.Log(exception, LogLevel.Normal);
            return false;
        }
    }

    private Ixrelio.Common.Model.Question FindQuestion(string key)
    {
        key = key.ToLower();

        // Connected questions win over root questions: if the last answer links to question IDs A
        // and B, and the key matches enabled question A and enabled root question C, A is chosen;
        // if neither A nor B matches, the lookup falls through to enabled root questions such as
        // C.
        if (CurrentAnswer?.Connections != null)
        {
            Guid[] connectionIds = CurrentAnswer.Connections.GetGuids();

            Ixrelio.Common.Model.Question connected = commandIndex.GetQuestionsByKey(key)?.Where(question => question.IsEnabled && connectionIds.Any(id => id == question.ID)).PickRandom();

            if (connected != null)
                return connected;
        }

        return commandIndex.GetQuestionsByKey(key)?.Where(question => question.IsEnabled && question.IsRoot).PickRandom();
    }

    private bool TryAnswer(Ixrelio.Common.Model.Question question, PendingPhrase phrase)
    {
        if (question == null)
            return false;

        // CurrentQuestion is set before an answer is found, so it changes even when this method
        // then returns false.
        CurrentQuestion = question;

        Guid[] answerIds = CurrentQuestion.Connections.GetGuids();

        Ixrelio.Common.Model.Answer answer = commandIndex.GetAnswersById(answerIds).Where(candidate => candidate.IsEnabled).PickRandom();

        if (answer == null)
            return false;

        CurrentAnswer = answer;

        // Variants are split on SlashSplit and blank ones are dropped before the random pick; an
        // answer without an action or parameter at index 0 throws here, which Run's handler logs
        // and turns into false.
        string reply = CurrentAnswer.ActionsArray[0].Parameters[0].Split(Ixrelio.Common.IxrelioConst.SlashSplit).Where(part => !string.IsNullOrWhiteSpace(part)).PickRandom();

        if (reply == null)
            return false;

        reply = context.Resolve(reply);

        return Respond(reply, phrase);
    }

    private bool Respond(string text, PendingPhrase phrase)
    {
        if (string.IsNullOrWhiteSpace(text))
            return false;

        // A command awaiting a response gets the text through CommandProcessor.Status instead of
        // speech. Otherwise this call blocks until synthesis and playback finish.
        if (phrase.CommandInfo.WaitsResponseFromAlice)
            AppBootstrap.CommandProcessor.Status = text;
        else
            speechQueue.SynthesizeAndPlayAsync(text).Wait();

        notifier.Notify(text, Ixrelio.Common.Enums.NotificationType.Info, 3d, null, false);

        phrase.CommandInfo.SetCommandStatus(Ixrelio.Secure.CommandStatus.TalkDone);

        phrase.CommandInfo.Log(ResourceExtensions.GetResource("_BotAnswered") + ": " + text, Ixrelio.Common.Enums.NotificationType.Info, LogLevel.Normal);

        return true;
    }
}
