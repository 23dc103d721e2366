/*
 * Accumulates per-session usage counters and sends them to the server on request.
 */
using Ixrelio.Common.Model;
using System;

internal class SessionStatisticsReporter
{
    private ServerApi serverApi;
    private UserSession userSession;
    private SettingsManager settingsManager;

    private readonly SessionStatistic _sessionStatistic = new SessionStatistic();

    public void Initialize(ServerApi serverApi, UserSession userSession, SettingsManager settingsManager)
    {
        this.serverApi = serverApi;
        this.userSession = userSession;
        this.settingsManager = settingsManager;
    }

    /// <summary>
    /// Sends nothing when no activity was counted or no user is signed in. Otherwise it stamps the
    /// recording mode, 2 for hook-started recording and 1 for the other mode, and the UI culture
    /// before sending.
    /// </summary>
    public void SubmitSession()
    {
        if (!_sessionStatistic.IsEmpty && userSession.User != null)
        {
            _sessionStatistic.CurrentVoiceRecordingMode = settingsManager.Speech.IsCtrlRecordStarter ? 2 : 1;
            _sessionStatistic.Culture = LocalizationManager.CurrentLanguage;

            serverApi.SendStatistics(_sessionStatistic);
        }
    }

    public void IncrementVoiceCommands()
    {
        _sessionStatistic.VoiceCommandsDone++;
    }

    public void IncrementWebsiteCommands()
    {
        _sessionStatistic.WebsiteCommandsDone++;
    }

    public void IncrementCommunications()
    {
        _sessionStatistic.CommunicationsDone++;
    }

    /// <summary>
    /// Adds word counts rather than counting calls; for example, dictations of 5 and 7 words add
    /// 12.
    /// </summary>
    public void AddTextDictated(Int32 wordCount)
    {
        _sessionStatistic.TextDictated += wordCount;
    }
}
